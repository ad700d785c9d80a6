/*
 * Builds line geometry for portal frames in Dynamo. It can create one 2D gable frame from a width
 * and heights or a roof angle, copy that frame along the normal of its plane, and add members
 * between consecutive frames: purlins, side rails or eaves beams, and X or V braces. Purlins and
 * rails follow one path: parameters are fixed on the first curve, ElementPoints samples every
 * curve at those parameters, and LinesBetweenFrames joins matching points of neighbouring frames.
 * Copy's Columns and Beams outputs are nested as [frame][curve], the shape those members take as
 * input. The static surface field is written by Copy and read in Copy's exception filter. Most
 * failures are logged as Dynamo warnings and returned as null outputs.
 */
using Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Runtime;
using Dynamo.Graph.Nodes;
using DynamoServices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace StructuralDesign.Model
{
    public static class Frame
    {
        /// <summary>
        /// Holds the loft of the first two curves from the latest Copy call, so that Copy's
        /// exception filter can check whether a loft was made.
        /// </summary>
        private static Surface surface;

        /// <summary>
        /// Generates braces (X form) between columns and rafters of 2D frame for given zones of building.
        /// </summary>
        /// <param name="points">Points from which braces will be generated. list[zones]>list[frames]>list[brace_in_frames]> two end points.</param>
        /// <param name="zones">List of zone indexes to be analyzed.</param>
        [NodeCategory("Create")]
        public static List<List<List<Line>>> XBracings(List<List<List<Point>>> points, List<int> zones)
        {
            // For each zone index z, point groups points[z-1] and points[z] are paired. List i of
            // the first group is walked along consecutive points against list i of the second, and
            // each bay gets two diagonals that cross between them. Example: zone {1}, with lists
            // A0,A1,A2 and B0,B1,B2, gives the bays [A0–B1, A1–B0] and [A1–B2, A2–B1].
            try
            {
                // At least two outer entries are needed so that some zone index has a predecessor.
                // A null points or zones throws here and ends in the general warning below.
                bool check1 = points.GetType() == typeof(List<List<List<Point>>>)  && points.Count >= 2;
                bool check2 = zones.Count > 0;

                List<List<List<Line>>> result = new List<List<List<Line>>>();

                if (check1 && check2)
                {
                    foreach (int index in zones)
                    {
                        List<List<Point>> lineList1, lineList2;
                        try
                        {
                            // Zone 0 gives index -1, and an index at or beyond points.Count also
                            // fails, so a single bad zone makes the whole call return null rather
                            // than a partial result.
                            lineList1 = points[index - 1];
                            lineList2 = points[index];

                        }
                        catch (System.ArgumentOutOfRangeException)
                        {
                            LogWarningMessageEvents.OnLogWarningMessage("Invalid definition of zones or points.");
                            return null;
                        }

                        List<List<Line>> frameBracings = new List<List<Line>>();

                        // The bay count follows lineList1. If a list in lineList2 is shorter, the
                        // indexing below throws. The catch above only wraps the two lookups, so
                        // the outer handler logs the general warning instead.
                        for (int i = 0; i < lineList1.Count; i++)
                        {
                            for (int j = 0; j < lineList1[i].Count - 1; j++)
                            {
                                var start1 = lineList1[i][j];
                                var end1 = lineList1[i][j + 1];
                                var start2 = lineList2[i][j];
                                var end2 = lineList2[i][j + 1];
                                Line brace1 = Line.ByStartPointEndPoint(start1, end2);
                                Line brace2 = Line.ByStartPointEndPoint(end1, start2);
                                List<Line> twoBraces = new List<Line> { brace1, brace2 };
                                frameBracings.Add(twoBraces);
                            }
                        }
                        // Output has one entry per zone, in the order given in zones, so a
                        // repeated index gives a repeated entry.
                        result.Add(frameBracings);
                    }

                    return result;
                }

                // Fewer than two point groups or an empty zones list returns null without a
                // warning.
                return null;
            }
            catch (Exception)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Something went wrong. Please check again your input values and their structure (points, zones) if you think they are valid then contact with @jdoe to get support.");
                return null;
            }

        }

        /// <summary>
        /// Generates braces (V form) between columns and rafters of 2D frame for given zones of building.
        /// </summary>
        /// <param name="points">Points from which braces will be generated. list[zones]>list[frames]>list[brace_in_frames]> two end points.</param>
        /// <param name="zones">List of zone indexes to be analyzed.</param>
        [NodeCategory("Create")]
        public static List<List<List<Line>>> VBracings(List<List<List<Point>>> points, List<int> zones)
        {
            // Pairs the groups the same way as XBracings. Both diagonals of a bay run from the
            // j-th points of the two groups to the midpoint of the line joining their (j+1)-th
            // points, so together they form a V. Example: A0=(0,0,0), B0=(0,6,0), A1=(0,0,3),
            // B1=(0,6,3) gives the apex (0,3,3) and the braces A0–apex and B0–apex.
            try
            {
                bool check1 = points.GetType() == typeof(List<List<List<Point>>>) && points.Count >= 2;
                bool check2 = zones.Count > 0;

                List<List<List<Line>>> result = new List<List<List<Line>>>();

                if (check1 && check2)
                {
                    foreach (int index in zones)
                    {
                        List<List<Point>> lineList1, lineList2;
                        try
                        {
                            lineList1 = points[index - 1];
                            lineList2 = points[index];

                        }
                        catch (System.ArgumentOutOfRangeException)
                        {
                            LogWarningMessageEvents.OnLogWarningMessage("Invalid definition of zones or points.");
                            return null;
                        }

                        List<List<Line>> frameBracings = new List<List<Line>>();

                        for (int i = 0; i < lineList1.Count; i++)
                        {
                            for (int j = 0; j < lineList1[i].Count - 1; j++)
                            {
                                var start1 = lineList1[i][j];
                                var start2 = lineList2[i][j];
                                // This helper line only serves to locate the apex; parameter 0.5
                                // on a line is its midpoint.
                                var line = Line.ByStartPointEndPoint(lineList1[i][j + 1], lineList2[i][j + 1]);                                
                                var middle = line.PointAtParameter(0.5);
                                Line brace1 = Line.ByStartPointEndPoint(start1, middle);
                                Line brace2 = Line.ByStartPointEndPoint(start2, middle);                           
                                List<Line> twoBraces = new List<Line> { brace1, brace2 };
                                frameBracings.Add(twoBraces);
                            }
                        }
                        result.Add(frameBracings);
                    }

                    return result;
                }

                return null;
            }
            catch (Exception)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Something went wrong. Please check again your input values and their structure (points, zones) if you think they are valid then contact with @jdoe to get support.");
                return null;
            }

        }

        /// <summary>
        /// Generates eaves beams in 3D space. If height parameter is zero then the eaves beam will be projected onto next zone as a simple rectangle.
        /// </summary>
        /// <param name="columns">Columns from current and previous zones. List[index=zone]>list[index=frame]>list[two_curves]. Curves should be oriented from bottom to top.</param>
        /// <param name="heights">List of heights in given zone from which eaves beam should be generated. If two heights are same then the eaves beam will be projected onto next zone as a simple rectangle.</param>
        /// <returns type="Line">Retuns list of lines which can be considered as internal line of eaves beam.</returns>
        [NodeCategory("Create")]
        [MultiReturn(new[] { "Beams", "Points" })]
        public static Dictionary<string, object> SideRailsEavesBeams(List<List<Curve>> columns, List<double> heights)
        {
            // Heights become curve parameters on columns[0][0] only, and every column is then
            // sampled at those same parameter values. On columns of other lengths, the points
            // therefore fall at matching parameters rather than at equal distances from the start.
            try
            {
                // Two frames are the minimum for a member to span between.
                bool check = columns.GetType() == typeof(List<List<Curve>>) && columns.Count >= 2;
                if (check)
                {
                    List<double> pointParams = PointParams(columns[0][0], heights);
                    var elementPoints = ElementPoints(columns, pointParams);
                    // Beams come back as [lines1, lines2], built from the first and second column
                    // of each frame, with one list per gap between consecutive frames.
                    var result =  LinesBetweenFrames(elementPoints);
                    var points = ElementPoints(columns, pointParams);
                    for (int i = 0; i < points.Count; i++)
                    {
                        for (int j = 0; j < points[i].Count; j++)
                        {
                            // Each column's start point is put first, so a column's Points list
                            // runs from its start point (the base, for columns oriented bottom to
                            // top) through the height points.
                            points[i][j].Insert(0, columns[i][j].StartPoint);
                        }
                    }
                    return new Dictionary<string, object>
                    {
                        { "Beams", result },
                        { "Points", points }
                    };
                }
                else
                {
                    return new Dictionary<string, object>
                    {
                        { "Beams", null },
                        { "Points", null }
                    };
                }
            }
            catch (Exception)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Something went wrong. Contact with @jdoe");
                return new Dictionary<string, object>
                        {
                            { "Beams", null },
                            { "Points", null }
                        };
            }
        }

        /// <summary>
        /// Maps each height to the parameter of the point lying that arc length from the curve's
        /// start. The order of heights is kept, and a duplicate height gives a duplicate parameter.
        /// </summary>
        private static List<double> PointParams(Curve curve, List<double> heights)
        {
            List<double> result = new List<double>();
            foreach (var height in heights)
            {
                var point = curve.PointAtSegmentLength(height);
                var param = curve.ParameterAtPoint(point);
                result.Add(param);
            }
            return result;
        }

        /// <summary>
        /// Calculates purlins points between rafters.
        /// </summary>
        /// <param name="rafters">Rafters from which purlins will be generated.List[index=zone]>list[index=frame]>list[two_curves].</param>
        /// <param name="number">Number of purlins</param>
        /// <param name="dp1">Distance between point pRA1 and the first purlin</param>
        /// <param name="dp2">Distance between point pRA1 and the last purlin</param>
        [NodeCategory("Create")]
        [MultiReturn(new[] { "Purlins", "Points" })]
        public static Dictionary<string, object> Purlins(List<List<Curve>> rafters, int number = 5, double dp1 = 0, double dp2 = 0)
        {
            // Purlin positions are fixed on rafters[0][0]. The first purlin lies dp1 along the
            // rafter from its start and the last lies dp2 back from its end. Between those two
            // parameters, number parameters are spaced evenly and reused on every rafter. Example:
            // with dp1 = dp2 = 0 and number 5, the span from the start parameter to the end
            // parameter is split into four equal steps.
            try
            {
                bool check = rafters.GetType() == typeof(List<List<Curve>>) && rafters.Count >= 2;
                if (check)
                {
                    var rafter = rafters[0][0];
                    Point p1 = rafter.PointAtSegmentLength(dp1);
                    Point p2 = rafter.PointAtSegmentLength(rafter.Length - dp2);
                    double param1 = rafter.ParameterAtPoint(p1);
                    double param2 = rafter.ParameterAtPoint(p2);
                    var pointParameters = RangeList(param1, param2, number);
                    var elementPoints = ElementPoints(rafters, pointParameters);
                    // Purlins has the [lines1, lines2] shape from LinesBetweenFrames, and Points
                    // is nested as [frame][rafter][purlin].
                    return new Dictionary<string, object>
                    {
                        { "Purlins", LinesBetweenFrames(elementPoints) },
                        { "Points", elementPoints }
                    };
                }
                else
                {
                    return new Dictionary<string, object>
                    {
                        { "Purlins", null },
                        { "Points", null }
                    };
                }

            }
            catch (Exception)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Something went wrong. Contact with @jdoe");
                return new Dictionary<string, object>
                        {
                            { "Purlins", null },
                            { "Points", null }
                        };
            }
        }

        /// <summary>
        /// Yields steps evenly spaced values, both ends included: i runs from 0 to steps-1, and
        /// i/(steps-1) goes from 0 to 1. Example: min 0.2, max 0.6 and steps 5 give 0.2, 0.3, 0.4,
        /// 0.5, 0.6. The sequence is lazy and is evaluated again each time ElementPoints enumerates
        /// it.
        /// </summary>
        private static IEnumerable<double> RangeList(double min, double max, int steps)
        {
           return (Enumerable.Range(0, steps).Select(i => min + (max - min) * ((double)i / (steps - 1))));
        }

        /// <summary>
        /// Samples every curve at every parameter and keeps the input nesting, as
        /// result[group][curve][parameter]. Parameters are applied to each curve unchanged, with no
        /// rescaling to that curve's length.
        /// </summary>
        private static List<List<List<Point>>> ElementPoints(List<List<Curve>> elements, IEnumerable<double> pointParameters)
        {
            var result = new List<List<List<Point>>>();

            foreach (var rafters in elements)
            {
                var listOfPoints = new List<List<Point>>();
                foreach (var rafter in rafters)
                {
                    var points = new List<Point>();
                    foreach (var parameter in pointParameters)
                    {
                        var point = rafter.PointAtParameter(parameter);
                        points.Add(point);
                    }

                    listOfPoints.Add(points);
                }
                result.Add(listOfPoints);
            }

            return result;
        }

        /// <summary>
        /// For each pair of consecutive frames, joins point k of curve j in frame i to point k of
        /// curve j in frame i+1. Only curves 0 and 1 of a frame reach the result: their lines go to
        /// lines1 and lines2, one list per gap, and curves beyond the second add nothing. Example:
        /// 3 frames with 2 rafters each and 5 points per rafter give lines1 and lines2, each
        /// holding 2 lists of 5 lines.
        /// </summary>
        private static List<List<List<Line>>> LinesBetweenFrames(List<List<List<Point>>> points)
        {
            var lines1 = new List<List<Line>>();
            var lines2 = new List<List<Line>>();

            for (int i = 0; i < points.Count - 1; i++)
            {
                for (int j = 0; j < points[i].Count; j++)
                {
                    List<Line> line1 = new List<Line>();
                    List<Line> line2 = new List<Line>();
                    for (int k = 0; k < points[i][j].Count; k++)
                    {
                        var start = points[i][j][k];
                        // Frame i+1 needs at least as many curves and points as frame i. Otherwise
                        // this throws, and the caller's catch turns the failure into a warning.
                        var end = points[i + 1][j][k];
                        var line = Line.ByStartPointEndPoint(start, end);

                        if(j == 0) line1.Add(line);
                        else if (j == 1) line2.Add(line);
                    }
                    // Empty lists are skipped, so frames with a single curve leave lines2 empty.
                    if (line1.Count > 0) lines1.Add(line1);
                    if (line2.Count > 0) lines2.Add(line2);
                }
            }
            List<List<List<Line>>> result = new List<List<List<Line>>> { lines1, lines2 };
            return result;
        }

        /// <summary>
        /// Copies, translates and creates a new frame.
        /// </summary>
        /// <param name="frame2DGeometry">2D frame/geometry which should be copied and translated. Curve[Column[], Beam[]]</param>
        /// <param name="withEqualSpacing">If true then equalSpacing is true otherwise varyingSpacing</param>
        /// <param name="numberOfTimes">Number of copies when equalSpacing is true</param>
        /// <param name="spacing">Spacing between subsequent frames when equalSpacing is true</param>
        /// <param name="varyingSpacing">List of spacings between subsequent frames when equalSpacing is false</param>
        /// <param name="flip">Flips vector point by 180 degrees</param>
        [MultiReturn(new[] { "2DFrames", "Columns", "Beams" })]
        public static Dictionary<string, object> Copy(List<List<Curve>> frame2DGeometry, bool withEqualSpacing = true, int numberOfTimes = 5, double spacing = 4.5, [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] List<double> varyingSpacing = null, bool flip = false)
        {
            // Each spacing adds one copy, translated from the previous copy rather than from the
            // input, so distances add up: spacings 6, 5, 4 place copies at 6, 11 and 15 from the
            // input frame. 2DFrames, Columns and Beams each hold the input frame followed by the
            // copies, which is one more entry than there are spacings.
            try
            {
                // An unconnected input arrives as null through Default.SetValue and is replaced by
                // the built-in list. This also happens when withEqualSpacing is true, in which
                // case the list is not read.
                if (varyingSpacing == null) varyingSpacing = new List<double> { 6, 5, 4, 5, 6 };

                List<double> varyingSpacings = new List<double>();
                
                if (withEqualSpacing)
                {
                    for (int i = 0; i < numberOfTimes; i++)
                    {
                        varyingSpacings.Add(spacing);
                    }
                }
                else
                {
                    // The caller's list is used directly; it is only read.
                    varyingSpacings = varyingSpacing;
                }                
                
                // The geometry is flattened only to find its plane. The first two curves are
                // lofted, and the surface normal at (0,0) becomes the translation direction. Items
                // that are not Curves become null in this list.
                System.Collections.IList flatGeometry = DSCore.List.Flatten(frame2DGeometry, -1);
                var curves = new List<Curve>();
                foreach (var item in flatGeometry)
                {
                    curves.Add(item as Curve);
                }
                // With fewer than two curves, surface is null and the next line throws a
                // NullReferenceException. That exception is reported by the second catch, unless
                // the shape test in the first catch filter matches first.
                surface = curves.Count >= 2 ? Surface.ByLoft(curves.Take(2)) : null;
                Vector surfaceNormal = surface.NormalAtParameter(0.0, 0.0);
                // Reversing the normal places the copies on the other side of the frame's plane.
                if(flip) surfaceNormal = surfaceNormal.Reverse();

                // The shape test runs only after the normal has been computed. A frame that does
                // not have exactly two sublists is rejected here, and the exception is reported by
                // the first catch.
                bool isFrame = frame2DGeometry.GetType() == typeof(List<List<Curve>>) && frame2DGeometry.Count == 2;
                if (!isFrame) throw new Exception("Input Frame is invalid");

                List<List<List<Curve>>> frame2DGeometries = new List<List<List<Curve>>>();
                // Columns and Beams start with the input frame's members, so they stay
                // index-aligned with 2DFrames.
                List<List<Curve>> allColumns = new List<List<Curve>>() { frame2DGeometry[0] };
                List<List<Curve>> allBeams = new List<List<Curve>>() { frame2DGeometry[1] };

                frame2DGeometries.Add(frame2DGeometry);

                foreach (var currentSpacing in varyingSpacings)
                {
                    if (isFrame && frame2DGeometry.Count == 2)
                    {

                        List<List<Curve>> tmpGeometry = new List<List<Curve>>();

                        List<Curve> translatedColumn = new List<Curve>();
                        foreach (var tmp in frame2DGeometry[0])
                        {
                            // Translate(direction, distance) moves each member currentSpacing
                            // along the normal's direction.
                            translatedColumn.Add(tmp.Translate(surfaceNormal, currentSpacing) as Curve);
                        }
                        allColumns.Add(translatedColumn);
                        tmpGeometry.Add(translatedColumn);

                        List<Curve> translatedBeam = new List<Curve>();
                        foreach (var tmp in frame2DGeometry[1])
                        {
                            translatedBeam.Add(tmp.Translate(surfaceNormal, currentSpacing) as Curve);
                        }
                        allBeams.Add(translatedBeam);
                        tmpGeometry.Add(translatedBeam);

                        // The next pass translates this copy, which is what makes the spacings
                        // cumulative.
                        frame2DGeometry = tmpGeometry;
                        
                        frame2DGeometries.Add(frame2DGeometry);

                    }
                }

                return new Dictionary<string, object>
                {
                    { "2DFrames", frame2DGeometries },
                    { "Columns", allColumns },
                    { "Beams", allBeams }
                };
            }
            catch (Exception) when (frame2DGeometry.GetType() != typeof(List<List<Curve>>) || frame2DGeometry.Count != 2)
            {
                // Filters are tried in order. Any exception is reported as a structure problem
                // when the input is not exactly two sublists. Otherwise, a NullReferenceException
                // while surface is null gets the plane message. Any other exception leaves Copy
                // unhandled.
                LogWarningMessageEvents.OnLogWarningMessage("Input frame geometry has wrong data structure. It should be Curve[Column[], Beam[]]");
                return new Dictionary<string, object>
                {
                    { "2DFrames", null },
                    { "Columns", null },
                    { "Beams", null }
                };
            }
            catch (NullReferenceException) when (surface == null)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Input frame geometry is not valid. All elements should be laid in one plane. Frame should have at least two elements.");
                return new Dictionary<string, object>
                {
                    { "2DFrames", null },
                    { "Columns", null },
                    { "Beams", null }
                };
            }
        }

        /// <summary>
        /// Creates 2D frame.
        /// </summary>
        /// <param name="insertionPoint">Insertion point of frame in XZ CS.</param>
        /// <param name="vector">Vector in XY direction on which is a frame oriented.</param>
        /// <param name="width">Width of frame in m.</param>
        /// <param name="height">Height of frame in m.</param>
        /// <param name="angle">Angle between left and right height. It means that the right line has the same length as vHeight parameter when angle is zero. Region (0 - 60) degrees. Angle 'cord' is not supported by roofs</param>
        /// <returns type="Geometry, Curve">2D geometry with curves inside.</returns>
        [NodeCategory("Create")]
        [MultiReturn(new[] { "2DFrame", "Columns", "Beams" })]
        public static Dictionary<string, object> ByWidthHeightAngles([DefaultArgument("StructuralDesign.Model.Default.SetValue()")] Point insertionPoint = null, [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] Vector vector = null, double width = 15, double height = 4.5, double angle = 2)
        {
            // Angles are in degrees, since CalculateHeight2 passes them to Vector.Rotate. The rise
            // of a symmetric gable with rafters at that angle becomes height2, and the input
            // height is passed on as height1 to ByWidthHeights. Example: width 15 and angle 2 give
            // a rise of 7.5·tan 2°, about 0.26.
            var ex = new Exception("Wrong angle");
            try
            {
                // An out-of-range angle throws into the catch whose filter tests the same range,
                // which logs the warning and returns null outputs. Exceptions with any other cause
                // do not match that filter.
                if (angle < 0 || angle > 60)
                {
                    throw ex;
                }

                var height2 = CalculateHeight2(width, angle, angle);
                return ByWidthHeights(insertionPoint, vector, width, height, height2);
            }
            catch (Exception) when (angle < 0 || angle > 60)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Angle has to be greater than or equal 0 and less or equal than 60 degrees");
                return new Dictionary<string, object>
                {
                    { "2DFrame", null },
                    { "Columns", null },
                    { "Beams", null }
                };
            }
        }

        /// <summary>
        /// Starts two long lines at the ends of the span, one along +X turned by -angle1 and one
        /// along -X turned by angle2 in the XZ plane, and returns the Z of their intersection. With
        /// equal angles the two lines are mirror images, so they meet at x = width/2 with a Z of
        /// magnitude (width/2)·tan(angle). A length of 100·width keeps them long enough to cross
        /// for angles up to 60°.
        /// </summary>
        private static double CalculateHeight2(double width, double angle1, double angle2)
        {
            Point p = Point.ByCoordinates(0, 0, 0);
            Point p2 = Point.ByCoordinates(width, 0, 0);
            Vector vector = Vector.ByCoordinates(1, 0, 0);
            Vector vectorFromO = vector.Rotate(Plane.XZ(), - angle1);
            Line line1 = Line.ByStartPointDirectionLength(p, vectorFromO, 100 * width);
            Vector vector2 = Vector.ByCoordinates(-1, 0, 0);
            Vector vectorFromp2 = vector2.Rotate(Plane.XZ(), angle2);
            Line line2 = Line.ByStartPointDirectionLength(p2, vectorFromp2, 100 * width);
            Autodesk.DesignScript.Geometry.Geometry[] intersect = line1.Intersect(line2);
            // At angle 0 both lines lie on the X axis and overlap along a segment. The single
            // intersection is then not a Point, the cast gives null, and the result is 0. No
            // intersection at all also returns 0.
            if (intersect.Count() == 1)
            {
                double z = (intersect.First() as Point)?.Z ?? 0;
                return z;
            }
            return 0;
        }

        /// <summary>
        /// Creates 2D frame. 
        /// </summary>
        /// <param name="insertionPoint">Insertion point of frame in XZ CS.</param>
        /// <param name="vector">Vector in XY direction on which is a frame oriented.</param>
        /// <param name="width">Width of frame in m.</param>
        /// <param name="height1">Left height of frame in m.</param>
        /// <param name="height2">Right height of frame in m.</param>
        /// <returns type="Geometry, Curve">2D geometry with curves inside.</returns>
        [NodeCategory("Create")]
        [MultiReturn(new[] { "2DFrame", "Columns", "Beams" })]
        public static Dictionary<string, object> ByWidthHeights([DefaultArgument("StructuralDesign.Model.Default.SetValue()")] Point insertionPoint = null, [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] Vector vector = null, double width = 15, double height1 = 4.5, double height2 = 2)
        {
            try
            {
                // Null inputs, which come from Default.SetValue, become the origin and +X.
                if (insertionPoint == null) insertionPoint = Point.ByCoordinates(0, 0, 0);
                if (vector == null) vector = Vector.ByCoordinates(1, 0, 0);
                // A zero vector only raises a warning here; what happens next is left to the
                // Normalized call.
                if (vector.X == 0 && vector.Y == 0 && vector.Z == 0) LogWarningMessageEvents.OnLogWarningMessage("Zero vector issue");
                Vector vectorNormalized = vector.Normalized();
                Point pIP = insertionPoint;
                // Heights always apply along global Z, while the width runs along the normalized
                // vector, so any Z component in vector raises or lowers the right-hand points.
                Point pHeightLeft = Point.ByCoordinates(pIP.X, pIP.Y, pIP.Z + height1);
                Point pRecovery = (Point)pIP.Translate(vectorNormalized, width);
                Point pHeightRight = (Point)pHeightLeft.Translate(vectorNormalized, width);
                // The apex lies height2 above the left column top and half the width along the
                // vector. The defaults (origin, +X, 15, 4.5, 2) give column tops at (0,0,4.5) and
                // (15,0,4.5) and an apex at (7.5,0,6.5).
                Point pTop = (Point)Point.ByCoordinates(pHeightLeft.X, pHeightLeft.Y, pHeightLeft.Z + height2).Translate(vectorNormalized, width / 2.0);

                List<Line> colLinesLeft;
                // A zero height1 leaves colLinesLeft empty, because each column's two end points
                // would coincide.
                if (height1 != 0)
                {
                    Line topLine = Line.ByStartPointEndPoint(pIP, pHeightLeft);
                    Line topLine1 = Line.ByStartPointEndPoint(pRecovery, pHeightRight);
                    colLinesLeft = new List<Line> { topLine, topLine1 };
                }
                else
                {
                    colLinesLeft = new List<Line>();
                }

                List<Line> colLines;
                // A zero height2 gives a flat roof: one beam straight across the column tops in
                // place of two rafters to the apex.
                if (height2 != 0)
                {
                    Line colLine = Line.ByStartPointEndPoint(pHeightLeft, pTop);
                    Line colLine1 = Line.ByStartPointEndPoint(pHeightRight, pTop);
                    colLines = new List<Line> { colLine, colLine1 };
                }
                else
                {
                    Line colLine = Line.ByStartPointEndPoint(pHeightLeft, pHeightRight);
                    colLines = new List<Line> { colLine };
                }

                // The frame takes the form [columns, beams], the two-sublist shape that Copy
                // requires.
                List<List<Line>> geometry = new List<List<Line>>() { colLinesLeft, colLines };

                return new Dictionary<string, object>
                {
                    { "2DFrame", geometry },
                    { "Columns", colLinesLeft },
                    { "Beams", colLines }
                };

            }
            catch (Exception)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Something went wrong. Contact with @jdoe");
                return new Dictionary<string, object>
                {
                    { "2DFrame", null },
                    { "Columns", null },
                    { "Beams", null }
                };
            }
        }
    }
}
