/*
 * Generates a double-layer space truss over a four-sided outline and returns its top nodes, bottom
 * nodes, top and bottom chord members and diagonals as five named outputs. The outline comes from
 * four curves, from two opposite curves, or from four corner points, and the points entry builds
 * four lines and hands them to the four-curve entry. Each entry divides the sides and fills a grid
 * of top nodes row by row. It draws chords along the rows and along the columns of a transposed
 * copy. It then drops the diagonal crossing of each four-node cell by depth to make a bottom node,
 * and links the cell corners to that node. Any exception inside an entry is caught and answered
 * with the same five keys holding null.
 */
using System;
using System.Collections.Generic;
using Autodesk.DesignScript.Geometry;
using System.Linq;
using Autodesk.DesignScript.Runtime;
using Dynamo.Graph.Nodes;
using DynamoServices;

namespace StructuralDesign.Model.SpatialTrussType1
{
    /// <summary>
    /// Holds no state between calls; of the helpers only AllPointsMatrix changes lists passed in to
    /// it, inserting edge points into the intersection rows.
    /// </summary>
    public static class Truss
    {
        /// <summary>
        /// Expects the four curves to run head to tail around the outline, since corners are read
        /// as each curve's start point and sides 2 and 3 are reversed to run alongside sides 0 and
        /// 1. With the defaults 10 and 8, the top grid has 8 rows of 10 nodes, giving 7 by 9 = 63
        /// cells, 63 bottom nodes and 63 groups of four diagonals.
        /// </summary>
        [NodeCategory("Create")]
        [MultiReturn(new[]{"TopNodes", "BottomNodes", "TopMembers", "BottomMembers", "Diagonals"})]
        public static Dictionary<string, object> SpatialType1ByFourCurves(Curve[] contourCurves, int divisionA = 10, int divisionB = 8, double depth = 1.2)
        {
            try
            {
                // The curve count is checked only after this call; any count other than four then
                // throws into the catch below, so cP is used only with exactly four curves.
                var cP = ContourPointsByCurves(contourCurves);
                var cC = new Curve[4];
                if (contourCurves.Length == 4)
                {
                    cC = contourCurves;
                }
                else
                {
                    LogWarningMessageEvents.OnLogWarningMessage("Invalid contour curves.");
                    throw new Exception();
                }

                // Each side is wrapped alone in a PolyCurve joined at a 0.001 tolerance; the sides
                // stay separate, one per index, in the same order.
                var cC2 = CreateContourPolyCurves(cC);

                //Create a curve points
                var cpointsAll = CreateCurvePointsWithoutEnds(cC2, divisionA - 1, divisionB - 1);
                // Division minus one splits each side into that many segments. With the default
                // divisionA 10, each side gets 8 interior points, so a row has 10 nodes and 9 cells.
                var cpoints = CreateCurvePoints(cC2, cP, divisionA - 1, divisionB - 1);

                //First an last chords
                var curveAB = CreateLines(cpointsAll[0], cpointsAll[2]);
                // Each interior point of side 0 is joined to the point with the same index on
                // reversed side 2, and each on side 1 to the one on reversed side 3, giving 8 and
                // 6 cross lines with the defaults. If a pair of sides gives different point
                // counts, CreateLines returns an empty list.
                var curveCD = CreateLines(cpointsAll[1], cpointsAll[3]);


                //Creating a point matrix
                var matrix = IntersectionMatrix(curveAB, curveCD);    //First Points matrix

                // Adds the outline: side 0 becomes the first row, side 2 the last, and each
                // intersection row gets a side-3 point in front and a side-1 point at the end.
                var allPoints = AllPointsMatrix(cpoints, matrix);    //Second Points matrix

                // Each row of n nodes gives n - 1 members between neighbours, 9 per row with the
                // defaults.
                var chord = CreateChord(allPoints);            //Top chord members

                // This transposes the point matrix by grouping items on their column index, so the
                // second set of chords runs across the first. Rows of unequal length still group,
                // but give columns of different sizes.
                var addChords = CreateChord(allPoints.Select(inner =>
                    inner.Select((item, index) => new { item, index })).SelectMany(i => i).GroupBy(i => i.index, i =>
                    i.item).Select(g => g.ToList()).ToList());

                // Column groups follow the row groups, so TopMembers holds 8 row groups and then
                // 10 column groups with the defaults.
                chord.AddRange(addChords);


                var fourPoints = FourPoints(allPoints);        //Grouping points per every 4

                // Produces one entry per cell, null where the diagonals miss, so its indices line
                // up with fourPoints for Diagonals and for the row cut below.
                var nodes = BottomChordNodes(fourPoints, depth);          //Bottom chord nodes

                var diagonals = Diagonals(fourPoints, nodes);      //Find diagonal members

                // The flat node list comes in FourPoints order (row by row), so cutting it every
                // divisionA - 1 nodes, the cells of each top row, rebuilds the rows.
                var nodesMatrix = OrganizeBottomChordNodes(nodes, divisionA - 1);

                // Bottom chords join neighbouring cell centres, so each bottom row of 9 nodes
                // gives 8 members with the defaults.
                var lastChord = CreateChord(nodesMatrix);

                var addLast = CreateChord(nodesMatrix.Select(inner =>
                    inner.Select((item, index) => new { item, index })).SelectMany(i => i).GroupBy(i => i.index, i =>
                    i.item).Select(g => g.ToList()).ToList());

                lastChord.AddRange(addLast);


                // TopNodes is the row-by-row grid, BottomNodes the flat per-cell list, and the
                // three member outputs are lists of line groups.
                var result = new Dictionary<string, object>
                {
                    {"TopNodes", allPoints},
                    {"BottomNodes", nodes},
                    {"TopMembers", chord},
                    {"BottomMembers", lastChord},
                    {"Diagonals", diagonals}
                };
                return result;
            }
            catch (Exception e)
            {
                // Any failure, including the deliberate throws after a warning, lands here; the
                // same five keys are returned with null values so every named output still exists.
                LogWarningMessageEvents.OnLogWarningMessage("Something went wrong. Contact with @zenvara");

                var results = new Dictionary<string, object>
                {
                    {"TopNodes", null},
                    {"BottomNodes", null},
                    {"TopMembers", null},
                    {"BottomMembers", null},
                    {"Diagonals", null}
                };
                return results;
            }
        }

        /// <summary>
        /// Reads corners from the outline curves: with two curves it takes both ends of each, with
        /// four it takes each start point, relying on each curve starting where the previous one
        /// ends. Any other count returns null.
        /// </summary>
        private static List<Point> ContourPointsByCurves(Curve[] curves)
        {
            List<Point> contourPoints = null;

            if (curves.Length == 2)
            {
                contourPoints = new List<Point>
                {
                    curves[0].StartPoint,
                    curves[0].EndPoint,
                    curves[1].StartPoint,
                    curves[1].EndPoint,
                };
            }
            else if (curves.Length == 4)
            {
                contourPoints = new List<Point>
                {
                    curves[0].StartPoint,
                    curves[1].StartPoint,
                    curves[2].StartPoint,
                    curves[3].StartPoint
                };
            }
            return contourPoints;
        }

        /// <summary>
        /// Closes four corners into a loop of lines from 0 to 1, 1 to 2, 2 to 3 and 3 back to 0;
        /// indexes 0 to 3 directly, so fewer than four points throws.
        /// </summary>
        private static Curve[] CreateContourCurves(Point[] contourPoints)
        {
            Curve[] contourCurves =
            {
                Line.ByStartPointEndPoint(contourPoints[0], contourPoints[1]),
                Line.ByStartPointEndPoint(contourPoints[1], contourPoints[2]),
                Line.ByStartPointEndPoint(contourPoints[2], contourPoints[3]),
                Line.ByStartPointEndPoint(contourPoints[3], contourPoints[0])
            };
            return contourCurves;
        }

        /// <summary>
        /// Logs a warning and throws unless there are exactly four points; the caller's catch turns
        /// this into null outputs.
        /// </summary>
        private static void ValidateContourPoints(List<Point> contourPoints)
        {
            if (contourPoints.Count != 4)
            {
                LogWarningMessageEvents.OnLogWarningMessage("4 contour points are needed as an input.");
                throw new Exception();
            }
        }

        private static PolyCurve[] CreateContourPolyCurves(Curve[] contourCurves)
        {
            PolyCurve[] contourPolyCurves =
            {
                PolyCurve.ByJoinedCurves(new List<Curve> {contourCurves[0]}, 0.001),
                PolyCurve.ByJoinedCurves(new List<Curve> {contourCurves[1]}, 0.001),
                PolyCurve.ByJoinedCurves(new List<Curve> {contourCurves[2]}, 0.001),
                PolyCurve.ByJoinedCurves(new List<Curve> {contourCurves[3]}, 0.001)
            };
            return contourPolyCurves;
        }

        /// <summary>
        /// Divides each side and adds the corners so every list holds both ends. Sides 2 and 3 are
        /// reversed first, so side 2 runs from corner 3 to corner 2 alongside side 0 (corner 0 to
        /// 1), and side 3 runs from corner 0 to corner 3 alongside side 1 (corner 1 to 2). The same
        /// index on opposite sides then faces across the outline.
        /// </summary>
        private static List<Point>[] CreateCurvePoints(Curve[] contourCurves, List<Point> contourPoints, int divisionA, int divisionB)
        {
            List<Point>[] cPoints = new List<Point>[4];
            cPoints[0] = contourCurves[0].PointsAtEqualSegmentLength(divisionA).ToList();
            cPoints[1] = contourCurves[1].PointsAtEqualSegmentLength(divisionB).ToList();
            cPoints[2] = contourCurves[2].PointsAtEqualSegmentLength(divisionA).ToList();
            cPoints[3] = contourCurves[3].PointsAtEqualSegmentLength(divisionB).ToList();

            cPoints[2].Reverse();
            cPoints[3].Reverse();
            // With the 9 segments a default caller passes, side 0 ends up as corner 0, 8 interior
            // points and corner 1, 10 entries in all.
            cPoints[0].Insert(0, contourPoints[0]);
            cPoints[0].Insert(cPoints[0].Count, contourPoints[1]);
            cPoints[1].Insert(0, contourPoints[1]);
            cPoints[1].Insert(cPoints[1].Count, contourPoints[2]);
            cPoints[2].Insert(0, contourPoints[3]);
            cPoints[2].Insert(cPoints[2].Count, contourPoints[2]);
            cPoints[3].Insert(0, contourPoints[0]);
            cPoints[3].Insert(cPoints[3].Count, contourPoints[3]);

            return cPoints;
        }

        /// <summary>
        /// Same division and reversal as CreateCurvePoints but without the corners, so only
        /// interior points pair up for the cross lines.
        /// </summary>
        private static List<Point>[] CreateCurvePointsWithoutEnds(Curve[] contourCurves, int divisionA,
            int divisionB)
        {
            var cPoints = new List<Point>[4];
            cPoints[0] = contourCurves[0].PointsAtEqualSegmentLength(divisionA).ToList();
            cPoints[1] = contourCurves[1].PointsAtEqualSegmentLength(divisionB).ToList();
            cPoints[2] = contourCurves[2].PointsAtEqualSegmentLength(divisionA).ToList();
            cPoints[3] = contourCurves[3].PointsAtEqualSegmentLength(divisionB).ToList();

            cPoints[2].Reverse();
            cPoints[3].Reverse();

            return cPoints;
        }

        /// <summary>
        /// Pairs points by index into lines; when the counts differ it returns an empty list rather
        /// than a partial one.
        /// </summary>
        private static List<Line> CreateLines(List<Point> startPoints, List<Point> endPoints)
        {
            var lines = new List<Line>();
            if (startPoints.Count == endPoints.Count)
            {
                for (int i = 0; i < startPoints.Count; i++)
                {
                    lines.Add(Line.ByStartPointEndPoint(startPoints[i], endPoints[i]));
                }
            }
            return lines;
        }

        /// <summary>
        /// Pairs points by index into vectors from start to end, each as long as the gap between
        /// its points; unequal counts give an empty list.
        /// </summary>
        private static List<Vector> CreateVectors(List<Point> startPoints, List<Point> endPoints)
        {
            var vectors = new List<Vector>();
            if (startPoints.Count == endPoints.Count)
            {
                for (int i = 0; i < startPoints.Count; i++)
                {
                    vectors.Add(Vector.ByTwoPoints(startPoints[i], endPoints[i]));
                }
            }
            return vectors;
        }

        /// <summary>
        /// Splits each line's length into equal steps: a line of length 10 with divisionB 8 gives a
        /// step of 1.25. The length is a double, so a zero divisionB yields a non-finite step
        /// instead of an exception.
        /// </summary>
        private static List<double> SegmenthLengths(List<Line> lines, int divisionB)
        {
            var result = new List<double>();
            foreach (var line in lines)
            {
                result.Add(line.Length / divisionB);
            }
            return result;
        }

        /// <summary>
        /// Builds rows by moving each base point along its own direction: row i moves point j by i
        /// times distance[j]. Row 0 is the base list object itself and there are numberOfTimes + 1
        /// rows, so steps of 1.25 taken 8 times reach 10, the far side. Only the first
        /// line1Points.Count entries of direction and distance are read.
        /// </summary>
        private static List<List<Point>> PointMatrix(List<Point> line1Points, List<Vector> direction, List<double> distance, int numberOfTimes)
        {
            List<List<Point>> result = new List<List<Point>>
            {
                line1Points
            };

            for (int i = 1; i <= numberOfTimes; i++)
            {
                var pts = new List<Point>();
                for (int j = 0; j < line1Points.Count; j++)
                {
                    // Translate with a vector and a length moves along the vector's direction by
                    // that length, so the vector's own magnitude does not matter here.
                    var pt = line1Points[j].Translate(direction[j], distance[j] * i) as Point;
                    pts.Add(pt);
                }

                result.Add(pts);
            }
            return result;
        }

        /// <summary>
        /// Row i holds the crossings of line i of linesB with each line of linesA, in linesA order.
        /// Only the first intersection is kept and a pair that does not meet gives null, so every
        /// row keeps linesA.Count entries.
        /// </summary>
        private static List<List<Point>> IntersectionMatrix(List<Line> linesA, List<Line> linesB)
        {
            var result = new List<List<Point>>();

            for (int i = 0; i < linesB.Count; i++)
            {
                var points = new List<Point>();
                for (int j = 0; j < linesA.Count; j++)
                {
                    var inters = linesB[i].Intersect(linesA[j]);
                    var pt = inters.Count() > 0 ? inters.First() as Point : null;
                    points.Add(pt);
                }
                result.Add(points);
            }
            return result;
        }

        /// <summary>
        /// Row i of the intersection matrix gets side 3's point i + 1 in front and side 1's point i
        /// + 1 at the end; the + 1 skips the corner at index 0 of both lists. With the defaults
        /// each row becomes 1 + 8 + 1 = 10 points, matching the full side rows.
        /// </summary>
        private static List<List<Point>> AllPointsMatrix(List<Point>[] curvePointsAll, List<List<Point>> pointsMatrix)
        {
            var result = new List<List<Point>> {curvePointsAll[0]};
            for (int i = 0; i < pointsMatrix.Count; i++)
            {
                var c = pointsMatrix[i];
                c.Insert(0, curvePointsAll[3].ToArray()[i + 1]);
                c.Insert(c.Count, curvePointsAll[1].ToArray()[i + 1]);
                result.Add(c);
            }
            result.Add(curvePointsAll[2]);
            return result;
        }

        /// <summary>
        /// A row with fewer than two points yields an empty group, not an error.
        /// </summary>
        private static List<List<Line>> CreateChord(List<List<Point>> nodes)
        {
            var result = new List<List<Line>>();
            for (int i = 0; i < nodes.Count; i++)
            {
                var chords = new List<Line>();
                for (int j = 0; j < nodes[i].Count - 1; j++)
                {
                    chords.Add(Line.ByStartPointEndPoint(nodes[i][j], nodes[i][j + 1]));
                }
                result.Add(chords);
            }
            return result;
        }

        /// <summary>
        /// Walks the cells row by row, listing each as (i, j), (i + 1, j), (i, j + 1), (i + 1, j +
        /// 1), so entries 0 and 3, and entries 1 and 2, are opposite corners. Row i + 1 must be at
        /// least as long as row i.
        /// </summary>
        private static List<List<Point>> FourPoints(List<List<Point>> pointMatrix)
        {
            var result = new List<List<Point>>();
            for (var i = 0; i < pointMatrix.Count - 1; i++)
            {
                for (int j = 0; j < pointMatrix[i].Count - 1; j++)
                {
                    var c = new List<Point> { pointMatrix[i][j], pointMatrix[i + 1][j], pointMatrix[i][j + 1], pointMatrix[i + 1][j + 1] };
                    result.Add(c);
                }
            }
            return result;
        }

        /// <summary>
        /// Takes each cell's centre as the crossing of its two diagonals, corners 0 to 3 and 1 to
        /// 2, and moves it down the global Z axis by depth: a depth of 1.2 under a centre at height
        /// 6 gives a node at 4.8.
        /// </summary>
        private static List<Point> BottomChordNodes(List<List<Point>> fourPoints, double depth)
        {
            var direction = Vector.ByCoordinates(0, 0, -1);
            var result = new List<Point>();

            foreach (var points in fourPoints)
            {
                var line1 = Line.ByStartPointEndPoint(points[0], points[3]);
                var line2 = Line.ByStartPointEndPoint(points[1], points[2]);

                var inters = line1.Intersect(line2);
                // The two temporary diagonals are disposed right after intersecting; only the
                // intersection result is kept.
                line1.Dispose();
                line2.Dispose();
                var pt = inters.Count() > 0 ? inters.First() as Point : null;
                
                    // A cell whose diagonals miss, such as a non-planar cell, still adds a null
                    // node after a warning, keeping one entry per cell.
                    var pt2 = pt != null ? pt.Translate(direction, depth) as Point : null;
                    if (pt2 == null) LogWarningMessageEvents.OnLogWarningMessage("Invalid contour curves. Check your definition.");
                    result.Add(pt2);
                
            }
            return result;
        }

        /// <summary>
        /// Links the four corners of cell i to bottom node i, one group of four lines per cell;
        /// nodes must be index-aligned with fourPoints.
        /// </summary>
        private static List<List<Line>> Diagonals(List<List<Point>> fourPoints, List<Point> nodes)
        {
            var diagonals = new List<List<Line>>();
            for (int i = 0; i < fourPoints.Count; i++)
            {
                var lineGroup = new List<Line>();
                for (int j = 0; j < fourPoints[i].Count; j++)
                {
                    lineGroup.Add(Line.ByStartPointEndPoint(fourPoints[i][j], nodes[i]));
                }
                diagonals.Add(lineGroup);
            }
            return diagonals;
        }

        /// <summary>
        /// Cuts the flat list into rows of divisionA entries, here the number of cells per row, so
        /// 63 nodes give 7 rows of 9. Integer division drops a trailing partial row, and a row
        /// length of zero throws.
        /// </summary>
        private static List<List<Point>> OrganizeBottomChordNodes(List<Point> nodes, int divisionA)
        {
            var result = new List<List<Point>>();
            for (int i = 0; i < nodes.Count / divisionA; i++)
            {
                var row = new List<Point>();
                for (int j = i * divisionA; j < (1 + i) * divisionA; j++)
                {
                    row.Add(nodes[j]);
                }
                result.Add(row);
            }
            return result;
        }

        /// <summary>
        /// Takes two opposite sides and adds straight lines from the end of curve 0 to the start of
        /// curve 1, and from the end of curve 1 to the start of curve 0, so curve 1 is expected to
        /// run back against curve 0. Inner top rows are stepped evenly along straight lines from
        /// side 0 to side 2 rather than intersected, so this entry yields divisionB + 1 rows where
        /// the four-curve entry yields divisionB.
        /// </summary>
        [NodeCategory("Create")]
        [MultiReturn(new[] { "TopNodes", "BottomNodes", "TopMembers", "BottomMembers", "Diagonals" })]
        public static Dictionary<string, object> SpatialType1ByTwoCurves(Curve[] contourCurves,
            int divisionA = 10, int divisionB = 8, double depth = 1.2)
        {
            try
            {
                var cP = ContourPointsByCurves(contourCurves);
                var cC = new Curve[4];
                if (contourCurves.Length == 2)
                {
                    cC[0] = contourCurves[0];
                    cC[1] = Line.ByStartPointEndPoint(cP[1], cP[2]);
                    cC[2] = contourCurves[1];
                    cC[3] = Line.ByStartPointEndPoint(cP[3], cP[0]);
                }
                else
                {
                    LogWarningMessageEvents.OnLogWarningMessage("Invalid contour curves.");
                    throw new Exception();
                }

                ValidateContourPoints(cP);
                var cC2 = CreateContourPolyCurves(cC);

                //Create a curve points
                var cpoints = CreateCurvePoints(cC2, cP, divisionA - 1, divisionB - 1);

                //First an last chords
                var chords = CreateLines(cpoints[0], cpoints[2]);
                // The first divisionA lines join side 0 to side 2 and the rest join side 1 to side
                // 3.
                chords.AddRange(CreateLines(cpoints[1], cpoints[3]));

                //Creating a point matrix
                var dir = CreateVectors(cpoints[0], cpoints[2]);
                // PointMatrix reads only the first divisionA steps, those of the side 0 to side 2
                // lines; each is that line's length over divisionB, so divisionB steps reach side
                // 2.
                var dist = SegmenthLengths(chords, divisionB);
                // With the defaults this gives 9 rows of 10 points and 8 by 9 = 72 cells.
                var matrix = PointMatrix(cpoints[0], dir, dist, divisionB);

                //Top chord members
                var chord = CreateChord(matrix);
                var addChords = CreateChord(matrix.Select(inner =>
                    inner.Select((item, index) => new { item, index })).SelectMany(i => i).GroupBy(i => i.index, i =>
                    i.item).Select(g => g.ToList()).ToList());

                chord.AddRange(addChords);

                //Grouping points per every 4
                var fourPoints = FourPoints(matrix);
                //Bottom chord nodes
                var nodes = BottomChordNodes(fourPoints, depth);
                //Find diagonal members
                var diagonals = Diagonals(fourPoints, nodes);

                // Each top row of divisionA points has divisionA - 1 cells, so with the defaults
                // 72 nodes are cut into 8 rows of 9.
                var nodesMatrix = OrganizeBottomChordNodes(nodes, divisionA - 1);
                //Bottom chord members
                var lastChord = CreateChord(nodesMatrix);
                var addLast = CreateChord(nodesMatrix.Select(inner =>
                    inner.Select((item, index) => new { item, index })).SelectMany(i => i).GroupBy(i => i.index, i =>
                    i.item).Select(g => g.ToList()).ToList());

                lastChord.AddRange(addLast);

                var result = new Dictionary<string, object>
                {
                    {"TopNodes", matrix},
                    {"BottomNodes", nodes},
                    {"TopMembers", chord},
                    {"BottomMembers", lastChord},
                    {"Diagonals", diagonals}
                };
                return result;
            }
            catch (Exception e)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Something went wrong. Contact with @zenvara");

                var results = new Dictionary<string, object>
                {
                    {"TopNodes", null},
                    {"BottomNodes", null},
                    {"TopMembers", null},
                    {"BottomMembers", null},
                    {"Diagonals", null}
                };
                return results;
            }
        }

        /// <summary>
        /// Closes four corner points into a loop of lines and passes it to the four-curve entry;
        /// with no points given, a 10 by 10 square at height 6 is used. The four-curve entry
        /// catches its own errors, so this catch sees only failures up to the hand-off.
        /// </summary>
        [NodeCategory("Create")]
        [MultiReturn(new[] { "TopNodes", "BottomNodes", "TopMembers", "BottomMembers", "Diagonals" })]
        public static Dictionary<string, object> SpatialType1ByPoints([DefaultArgument("StructuralDesign.Model.Default.SetValue()")] Point[] contourPoints = null,
     int divisionA = 10, int divisionB = 8, double depth = 1.2)
        {
            try
            {
                //Validate number of contour points
                if (contourPoints == null)
                {
                    contourPoints = new Point[] { Point.ByCoordinates(0, 0, 6), Point.ByCoordinates(0, 10, 6), Point.ByCoordinates(10, 10, 6), Point.ByCoordinates(10, 0, 6) };
                }
                // Anything but four points warns and throws into the catch below.
                if (contourPoints.Count() != 4)
                {
                    LogWarningMessageEvents.OnLogWarningMessage("A list of points defining boundary should contain 4 elements.");
                    throw new Exception();
                }
                //Create a contour curves
                var cC = CreateContourCurves(contourPoints);

                //return the results
                return SpatialType1ByFourCurves(cC, divisionA, divisionB, depth);
            }
            catch (Exception e)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Something went wrong. Contact with @zenvara");

                var results = new Dictionary<string, object>
                {
                    {"TopNodes", null},
                    {"BottomNodes", null},
                    {"TopMembers", null},
                    {"BottomMembers", null},
                    {"Diagonals", null}
                };
                return results;
            }
        }
    }
}
