/*
 * Checks the geometry nodes for portal frames, Warren trusses, the first spatial truss type and
 * the line vector by comparing rounded coordinates of the points and lines they return. Most nodes
 * return a dictionary of named outputs, so each test casts entries to the nested list shapes the
 * node builds. Copies feeds the purlin, rail and bracing tests, so their expected coordinates
 * depend on its frame positions at Y 0, 6, 11 and 15. Refused inputs come back as null or as
 * dictionaries of nulls, and their messages are compared in call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using StructuralDesign.Model;
using Xunit;
using Warren = StructuralDesign.Model.WarrenTruss.Truss;
using Spatial = StructuralDesign.Model.SpatialTrussType1.Truss;
using LineVector = StructuralDesign.Model.Geom.Vector;

namespace StructuralDesign.Tests
{
    public class ModelGeometryTests : Session
    {
        /// <summary>
        /// Rounds to three decimals and prints each value with default formatting, so 4.76191
        /// becomes "4.762" and a whole number such as 15.0 prints as "15".
        /// </summary>
        private static string Xyz(Point p) => $"{Math.Round(p.X, 3)} {Math.Round(p.Y, 3)} {Math.Round(p.Z, 3)}";

        private static string Ends(Curve c) => Xyz(c.StartPoint) + " > " + Xyz(c.EndPoint);

        /// <summary>
        /// Frame.Copy takes curves while the frame node yields lines, so each inner list is recast.
        /// The outer cast throws unless the object is exactly a List&lt;List&lt;Line&gt;&gt;.
        /// </summary>
        private static List<List<Curve>> Curves(object lists) => ((List<List<Line>>)lists).Select(l => l.Cast<Curve>().ToList()).ToList();

        /// <summary>The default frame copied at 6, 5 and 4 (frames at 0, 6, 11 and 15 along +Y).</summary>
        private static Dictionary<string, object> Copies() =>
            Frame.Copy(Curves(Frame.ByWidthHeightAngles()["2DFrame"]), false, varyingSpacing: new List<double> { 6, 5, 4 });

        [Fact]
        public void FrameHasTwoColumnsAndTwoRaftersMeetingAtTheRidgeOrOneFlatBeam()
        {
            // Width 15, eave height 4.5, roof angle 2 degrees.
            var frame = Frame.ByWidthHeightAngles(width: 15, height: 4.5, angle: 2);
            var columns = (List<Line>)frame["Columns"];
            var beams = (List<Line>)frame["Beams"];
            Assert.Equal(new[] { "0 0 0 > 0 0 4.5", "15 0 0 > 15 0 4.5" }, columns.Select(Ends));
            // Both rafters end at midspan. The ridge Z is 4.5 + 7.5 × tan 2°, which is 4.5 +
            // 0.2619, rounding to 4.762.
            Assert.Equal(new[] { "0 0 4.5 > 7.5 0 4.762", "15 0 4.5 > 7.5 0 4.762" }, beams.Select(Ends));
            Assert.Equal(7.5 * Math.Tan(2 * Math.PI / 180), beams[0].EndPoint.Z - 4.5, 9);

            // A second height of 0 replaces the two rafters with a single flat beam from eave to
            // eave.
            var flat = (List<Line>)Frame.ByWidthHeights(height2: 0)["Beams"];
            Assert.Equal(new[] { "0 0 4.5 > 15 0 4.5" }, flat.Select(Ends));
            Assert.Empty(Warnings);
        }

        [Fact]
        public void CopiesAccumulateSpacingsAlongTheFrameNormal()
        {
            var frames = (List<List<List<Curve>>>)Copies()["2DFrames"];
            // The spacings add up: 0, 0 + 6, 6 + 5 and 11 + 4.
            Assert.Equal(new[] { 0.0, 6, 11, 15 }, frames.Select(f => Math.Round(f[1][0].StartPoint.Y, 9)));

            // With flip the copies run along -Y, so the fourth frame's second column stands at Y
            // -15.
            var flipped = (List<List<Curve>>)Frame.Copy(Curves(Frame.ByWidthHeightAngles()["2DFrame"]), false, varyingSpacing: new List<double> { 6, 5, 4 }, flip: true)["Columns"];
            Assert.Equal(new[] { "15 -15 0 > 15 -15 4.5" }, flipped.Skip(3).Select(c => Ends(c[1])));

            var equal = (List<List<Curve>>)Frame.Copy(Curves(Frame.ByWidthHeightAngles()["2DFrame"]))["Beams"];
            // Without spacing arguments the copies come 4.5 apart, giving six frames from Y 0 to
            // 22.5.
            Assert.Equal(new[] { 0.0, 4.5, 9, 13.5, 18, 22.5 }, equal.Select(b => Math.Round(b[0].StartPoint.Y, 9)));
        }

        [Fact]
        public void PurlinsAndSideRailsJoinPointsOfConsecutiveFrames()
        {
            // Each rafter gets five points (four equal steps along it), laid on the four copied
            // frames.
            var purlins = Frame.Purlins((List<List<Curve>>)Copies()["Beams"], 5);
            var points = (List<List<List<Point>>>)purlins["Points"];
            Assert.Equal(4, points.Count);
            Assert.All(points.SelectMany(f => f), rafter => Assert.Equal(5, rafter.Count));
            // The steps are 7.5 / 4 = 1.875 in X, and Z rises by 1.875 × tan 2° ≈ 0.0655 per step,
            // for example 4.5 to 4.565.
            Assert.Equal(new[] { "0 0 4.5", "1.875 0 4.565", "3.75 0 4.631", "5.625 0 4.696", "7.5 0 4.762" }, points[0][0].Select(Xyz));
            var lines = (List<List<List<Line>>>)purlins["Purlins"];
            // There are two rafter sides, each with three gaps between the four frames; each gap
            // holds one purlin line per rafter point.
            Assert.Equal(new[] { 3, 3 }, lines.Select(side => side.Count));
            // This is the right rafter's eave purlin in the second gap, between the frames at Y 6
            // and 11.
            Assert.Equal("15 6 4.5 > 15 11 4.5", Ends(lines[1][1][0]));

            var rails = Frame.SideRailsEavesBeams((List<List<Curve>>)Copies()["Columns"], new List<double> { 2, 4 });
            var railPoints = (List<List<List<Point>>>)rails["Points"];
            // Column points are indexed by frame and then column. The third frame's right column
            // gets its base plus the rail heights 2 and 4.
            Assert.Equal(new[] { "15 11 0", "15 11 2", "15 11 4" }, railPoints[2][1].Select(Xyz));
            var beams = (List<List<List<Line>>>)rails["Beams"];
            // The left side's third gap (Y 11 to 15) gets eaves beams only at the rail heights,
            // not at the base.
            Assert.Equal(new[] { "0 11 2 > 0 15 2", "0 11 4 > 0 15 4" }, beams[0][2].Select(Ends));
        }

        [Fact]
        public void BracingsCrossOrMeetBetweenPointsOfTwoFrames()
        {
            var points = (List<List<List<Point>>>)Frame.SideRailsEavesBeams((List<List<Curve>>)Copies()["Columns"], new List<double> { 2, 4 })["Points"];
            // Zones are numbered from 1 over the three gaps, so 1 is Y 0 to 6 and 3 is Y 11 to 15.
            var x = Frame.XBracings(points, new List<int> { 1, 3 });
            // Each zone holds four crossing pairs, one for each of the two columns on each of the
            // two levels between the points 0, 2 and 4.
            Assert.Equal(new[] { 4, 4 }, x.Select(zone => zone.Count));
            Assert.Equal(new[] { "0 0 0 > 0 6 2", "0 0 2 > 0 6 0" }, x[0][0].Select(Ends));
            Assert.Equal(new[] { "15 11 2 > 15 15 4", "15 11 4 > 15 15 2" }, x[1][3].Select(Ends));

            // Zone 2 is the gap from Y 6 to 11.
            var v = Frame.VBracings(points, new List<int> { 2 });
            Assert.Equal(4, v[0].Count);
            // Both diagonals on the left column's upper level rise from the height-2 points to
            // meet at the gap's midpoint (Y 8.5) at height 4.
            Assert.Equal(new[] { "0 6 2 > 0 8.5 4", "0 11 2 > 0 8.5 4" }, v[0][1].Select(Ends));
            Assert.Empty(Warnings);
        }

        [Fact]
        public void WarrenTrussHasNodesDiagonalsAndPostsPerDivision()
        {
            // Eight divisions of 12 give a step of 1.5 and a truss height of 2. That makes nine
            // nodes per chord, eight diagonals and a post at every bottom node.
            var truss = Warren.Warren(length: 12, division: 8);
            var bottom = (List<Point>)truss["BottomChordNodes"];
            var top = (List<Point>)truss["UpperChordNodes"];
            var diagonals = (List<Line>)truss["Diagonals"];
            Assert.Equal(new[] { 9, 9, 8, 9 }, new[] { bottom.Count, top.Count, diagonals.Count, ((List<Line>)truss["Posts"]).Count });
            Assert.Equal(new[] { "0 0 0 > 1.5 0 2", "1.5 0 2 > 3 0 0" }, diagonals.Take(2).Select(Ends));

            var noPosts = Warren.Warren(length: 12, division: 8, posts: false);
            // Without posts the bottom keeps only the ends and the diagonal feet every 3, while
            // the top keeps the ends and the apexes at odd multiples of 1.5. Ends are listed
            // before interior nodes.
            Assert.Equal(new[] { "0 0 0", "12 0 0", "3 0 0", "6 0 0", "9 0 0" }, ((List<Point>)noPosts["BottomChordNodes"]).Select(Xyz));
            Assert.Equal(new[] { "0 0 2", "12 0 2", "1.5 0 2", "4.5 0 2", "7.5 0 2", "10.5 0 2" }, ((List<Point>)noPosts["UpperChordNodes"]).Select(Xyz));
            // Two posts remain without interior posts, matching the end nodes listed on both
            // chords.
            Assert.Equal(2, ((List<Line>)noPosts["Posts"]).Count);

            // The dips split each chord into two lines at midspan: d1 lifts the top chord's
            // midpoint from 2 to 2.5 and d2 the bottom chord's midpoint from 0 to 0.25. The node
            // counts stay at nine.
            var dipped = Warren.Warren(length: 12, division: 8, d1: 0.5, d2: 0.25);
            var chords = (List<List<Line>>)dipped["Chords"];
            Assert.Equal(new[] { "0 0 0 > 6 0 0.25", "6 0 0.25 > 12 0 0", "0 0 2 > 6 0 2.5", "6 0 2.5 > 12 0 2" }, chords.SelectMany(c => c).Select(Ends));
            Assert.Equal(new[] { 9, 9 }, new[] { ((List<Point>)dipped["BottomChordNodes"]).Count, ((List<Point>)dipped["UpperChordNodes"]).Count });

            // At 6 divisions of 9 the steps are not exact in binary; each node is listed once.
            var trimmed = Warren.Warren(length: 9, division: 6, firstDiagonalUp: false, removeTrianglesAtEnds: true);
            // With the end triangles removed, the bottom chord runs only from 1.5 to 7.5 while the
            // top chord keeps its full length of 9.
            Assert.Equal(new[] { "1.5 0 0 > 7.5 0 0", "0 0 2 > 9 0 2" }, ((List<List<Line>>)trimmed["Chords"]).Select(c => Ends(c[0])));
            Assert.Equal(5, ((List<Line>)trimmed["Posts"]).Count);
            // The nodes are sorted by X before comparing, because this check is about which nodes
            // exist, not their order.
            Assert.Equal(new[] { "1.5 0 0", "3 0 0", "4.5 0 0", "6 0 0", "7.5 0 0" }, ((List<Point>)trimmed["BottomChordNodes"]).Select(Xyz).OrderBy(p => double.Parse(p.Split(' ')[0])));
            Assert.Equal(7, ((List<Point>)trimmed["UpperChordNodes"]).Count);
            Assert.Empty(Warnings);
        }

        [Fact]
        public void SpatialTrussHangsOneBottomNodeUnderEachTopCell()
        {
            // The top grid has nine rows along X (step 1.25) and eleven points along Y (step 1) at
            // Z 6.
            var truss = Spatial.SpatialType1ByPoints(divisionA: 11, divisionB: 9);
            var top = (List<List<Point>>)truss["TopNodes"];
            Assert.Equal(9, top.Count);
            Assert.All(top, row => Assert.Equal(11, row.Count));
            Assert.Equal(new[] { "1.25 0 6", "1.25 1 6", "1.25 10 6" }, new[] { top[1][0], top[1][1], top[1][10] }.Select(Xyz));
            var bottom = (List<Point>)truss["BottomNodes"];
            // There are 8 × 10 = 80 grid cells, with one bottom node 1.2 lower at each cell
            // centre, for example (0.625, 0.5, 4.8).
            Assert.Equal(80, bottom.Count);
            Assert.Equal(new[] { "0.625 0.5 4.8", "0.625 1.5 4.8" }, bottom.Take(2).Select(Xyz));
            var members = (List<List<Line>>)truss["BottomMembers"];
            // Eight rows of ten bottom nodes give nine members each along Y, then ten columns of
            // eight nodes give seven members each along X.
            Assert.Equal(Enumerable.Repeat(9, 8).Concat(Enumerable.Repeat(7, 10)), members.Select(m => m.Count));
            Assert.Equal("0.625 0.5 4.8 > 1.875 0.5 4.8", Ends(members[8][0]));
            // There are twenty top member lists (9 rows plus 11 columns) and one diagonal list per
            // bottom node.
            Assert.Equal(20, ((List<List<Line>>)truss["TopMembers"]).Count);
            Assert.Equal(80, ((List<List<Line>>)truss["Diagonals"]).Count);

            // Builds a contour edge at the top height of 6.
            Curve Edge(double x1, double y1, double x2, double y2) => Line.ByStartPointEndPoint(Point.ByCoordinates(x1, y1, 6), Point.ByCoordinates(x2, y2, 6));
            // The two-curve node steps divisionB cells across the curves, the four-curve node divisionB - 1.
            var byTwo = Spatial.SpatialType1ByTwoCurves(new[] { Edge(0, 0, 0, 10), Edge(10, 10, 10, 0) }, 11, 8);
            // The second edge runs the opposite way, yet the flattened top nodes match the points
            // version in both position and order.
            Assert.Equal(top.SelectMany(r => r).Select(Xyz), ((List<List<Point>>)byTwo["TopNodes"]).SelectMany(r => r).Select(Xyz));
            Assert.Equal(members.Select(m => m.Count), ((List<List<Line>>)byTwo["BottomMembers"]).Select(m => m.Count));
            Assert.Empty(Warnings);
        }

        [Fact]
        public void VectorOfALineRunsFromStartToEnd()
        {
            var v = LineVector.ByLine(Line.ByStartPointEndPoint(Point.ByCoordinates(1, 2, 3), Point.ByCoordinates(4, 0, 3)));
            // The vector is end minus start: (4 − 1, 0 − 2, 3 − 3).
            Assert.Equal(new[] { 3.0, -2, 0 }, new[] { v.X, v.Y, v.Z });
        }

        [Fact]
        public void FrameNodesRefuseAnAngleOutOfRangeAZeroVectorAndAZonePastThePoints()
        {
            // An angle outside 0 to 60 degrees nulls every output and adds one warning per call.
            Assert.All(Frame.ByWidthHeightAngles(angle: 61).Values, Assert.Null);
            Assert.All(Frame.ByWidthHeightAngles(angle: -1).Values, Assert.Null);
            // A zero vector gives two warnings: its own message followed by the generic failure
            // message.
            Assert.All(Frame.ByWidthHeights(vector: Vector.ByCoordinates(0, 0, 0)).Values, Assert.Null);
            var points = (List<List<List<Point>>>)Frame.Purlins((List<List<Curve>>)Copies()["Beams"])["Points"];
            // Zone 4 lies past the three gaps between four frames, and zone 0 comes before zone 1,
            // so both are refused with the same message.
            Assert.Null(Frame.XBracings(points, new List<int> { 4 }));
            Assert.Null(Frame.VBracings(points, new List<int> { 0 }));
            var angle = "Angle has to be greater than or equal 0 and less or equal than 60 degrees";
            Assert.Equal(new[] { angle, angle, "Zero vector issue", "Something went wrong. Contact with @jdoe",
                "Invalid definition of zones or points.", "Invalid definition of zones or points." }, Warnings);
        }

        [Fact]
        public void WarrenRefusesDivisionZeroAndAnOddDivisionWithADip()
        {
            // Division 0 and an odd division of 7 with a dip are each refused. Each refusal adds
            // its own message followed by the generic one.
            Assert.All(Warren.Warren(division: 0).Values, Assert.Null);
            Assert.All(Warren.Warren(division: 7, d2: 0.5).Values, Assert.Null);
            Assert.Equal(new[] { "Division number must be greater than zero.", "Something went wrong. Contact with @jsmith",
                "If d1 does not equal zero then the division number should be an even number.", "Something went wrong. Contact with @jsmith" }, Warnings);
        }

        [Fact]
        public void SpatialTrussAndVectorRefuseABadContourAndANullLine()
        {
            var three = new[] { Point.ByCoordinates(0, 0, 0), Point.ByCoordinates(1, 0, 0), Point.ByCoordinates(1, 1, 0) };
            // The contour needs exactly four points, so three null every output.
            Assert.All(Spatial.SpatialType1ByPoints(three).Values, Assert.Null);
            // A null line gives a null vector and a warning instead of throwing.
            Assert.Null(LineVector.ByLine(null));
            Assert.Equal(new[] { "A list of points defining boundary should contain 4 elements.", "Something went wrong. Contact with @zenvara",
                "Vector couldn't be created." }, Warnings);
        }
    }
}
