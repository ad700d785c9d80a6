using System;
using System.Collections.Generic;
using System.Linq;

using Dynamo.Graph.Nodes;
using DynamoServices;

using Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Runtime;

namespace StructuralDesign.Model.WarrenTruss
{
    public static class Truss
    {
        [NodeCategory("Create")]
        [MultiReturn(new[] { "Chords", "BottomChordNodes", "UpperChordNodes", "Diagonals", "Posts" })]
        public static Dictionary<string, object> Warren(

            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")]Point insertionPoint = null, /*DS[Point]{Point.ByCoordinates(0,0,0);} This input defines the truss location.*/
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")]Vector vector = null, /*DS[Vector]=>>(1,0,0); This direction input is used to compute all the endpoints and to generate the truss.*/
            double length = 12, /*DS[float]=>>12.0; This value represent the length of the top and bottom chords of the truss.*/
            double startHeight = 2, /*DS[float]=>>2.0; This value is the height of the truss at the first point/node.*/
            double endHeight = 2, /*DS[float]=>>2.0; This value is the height of the truss at the last point/node.*/
            int division = 8, /*DS[int]=>>8; This number represents the number of divisions applied between the start point (node) of the top and bottom chords of the truss.*/
            bool posts = true, /*DS[bool]{false|true} This boolean turns the development of posts on and off.*/
            bool firstDiagonalUp = true, /*DS[bool]{false|true} In this option you can specify orientation of the first diagonal.*/
            bool removeTrianglesAtEnds = false, /*DS[bool]{false|true} Thanks to this boolean you can remove the triangles at the ends of the Warren truss.*/
            double d1 = 0.0, /*DS[float]{0.0..50.0} This value represents the dip of the top chord of the truss.*/
            double d2 = 0.0 /*DS[float]{0.0..50.0} This value represents the dip of the bottom chord of the truss.*/
        )
        {

			try
			{
                // Value check hadling
                if (insertionPoint == null) insertionPoint = Point.ByCoordinates(0, 0, 0);
                if (vector == null) vector = Vector.ByCoordinates(1, 0, 0);

                // Runtime warning
                if (vector.X == 0 && vector.Y == 0 && vector.Z == 0) LogWarningMessageEvents.OnLogWarningMessage("Zero vector issue");

                // Direction
                Vector dir = vector.Normalized();

                //Start point
                Point p1_ = insertionPoint;
                //End point
                Point p2_ = (Point)p1_.Translate(dir, length);

                //Base heights for top and bottom chords.
                Point p12_ = Point.ByCoordinates(p1_.X, p1_.Y, p1_.Z + startHeight);
                //End heights for top and bottom chords.
                Point p22_ = Point.ByCoordinates(p2_.X, p2_.Y, p2_.Z + endHeight);

                //Top and bottom chords.
                Line l1_ = Line.ByStartPointEndPoint(p1_, p2_);
                Line l2_ = Line.ByStartPointEndPoint(p12_, p22_);
                //Center points on top and bottom chords for deviduing lines to get dip if there is aplicate one by user. Default is 0.
                Point center_ = l1_.PointAtParameter(.5);
                Point p2 = Point.ByCoordinates(center_.X, center_.Y, center_.Z + d2);

                Point center2_ = l2_.PointAtParameter(.5);
                Point p1 = Point.ByCoordinates(center2_.X, center2_.Y, center2_.Z + d1);

                // Division check handling.
                if (division <= 0)
                {
                    DynamoServices.LogWarningMessageEvents.OnLogWarningMessage("Division number must be greater than zero.");
                    // Thrown only to reach the catch, which returns null outputs under every key.
                    throw new Exception("Division number must be greater than zero.");
                }

                // Bad combination division/dip handling.
                if ((d2 != 0.0 || d1 != 0.0) && division % 2 != 0)
                {
                    DynamoServices.LogWarningMessageEvents.OnLogWarningMessage("If d1 does not equal zero then the division number should be an even number.");
                    throw new Exception("Odd division number");
                };

                // Output lists
                List<List<Line>> chords = new List<List<Line>>();
                List<Line> tempL1 = new List<Line>();
                List<Line> tempL2 = new List<Line>();
                List<Point> ptsA = new List<Point>();
                List<Point> ptsB = new List<Point>();

                // Ranges
                List<double> DivParam = Range(0, 1, division + 1);
                // With an even division, halves are division/2 steps each; e.g. division 8 gives
                // 0, 0.25, 0.5, 0.75, 1 on each half, so both halves together give 9 points like
                // DivParam.
                List<double> DivParam2 = Range(0, 1, (division / 2) + 1);
                // The second half skips its start parameter because it equals the dip point
                // already added as the end of the first half; this keeps ptsA and ptsB at division
                // + 1 points, matching the straight-chord case.
                List<double> DivParam3 = Range(0, 1, (division / 2) + 1, true);
                // One division as a 0..1 parameter step; e.g. division 8 gives 0.125. On a
                // half-line of a dipped chord the same length of chord is two steps, hence the 2.0
                // factor below.
                double modMeasureStep = RangeStep(0, 1, division + 1);

                if (d2 == 0.0)
                {
                    Line l3 = l1_;
                    foreach (double i in DivParam)
                    {
                        ptsA.Add(l3.PointAtParameter(i));
                    }

                    // Extra options
                    // Removing triangles at odd/even division ends

                    if (removeTrianglesAtEnds && !firstDiagonalUp)
                    {
                        Curve rm1;
                        // With the first diagonal down, this chord holds the diagonal apexes, so
                        // the end panels are trimmed off; with an odd division the last panel ends
                        // in a diagonal meeting this chord and is kept.
                        if (division % 2 == 0) rm1 = l3.TrimByParameter(modMeasureStep, 1.0 - modMeasureStep);
                        else rm1 = l3.TrimByParameter(modMeasureStep, 1.0);
                        l3 = Line.ByStartPointEndPoint(rm1.StartPoint, rm1.EndPoint);
                    }
                    else if (removeTrianglesAtEnds & firstDiagonalUp)
                    {
                        if (division % 2 != 0)
                        {
                            // With the first diagonal up and an odd division, the last diagonal
                            // reaches the other chord, leaving the last panel of this chord
                            // without a triangle, so only that end is trimmed.
                            Curve rm1 = l3.TrimByParameter(0.0, 1.0 - modMeasureStep);
                            l3 = Line.ByStartPointEndPoint(rm1.StartPoint, rm1.EndPoint);
                        }
                    }

                    tempL1.Add(l3);
                }
                else
                {
                    Line l31 = Line.ByStartPointEndPoint(p1_, p2);
                    Line l32 = Line.ByStartPointEndPoint(p2, p2_);

                    foreach (double i in DivParam2)
                    {
                        ptsA.Add(l31.PointAtParameter(i));
                    }

                    foreach (double i in DivParam3)
                    {
                        ptsA.Add(l32.PointAtParameter(i));
                    }

                    if (removeTrianglesAtEnds && !firstDiagonalUp)
                    {
                        // Trims two steps from the start of the first half and from the end of the
                        // second half, which equals one panel of the whole chord.
                        Curve rm1 = l31.TrimByParameter(2.0 * modMeasureStep, 1.0);
                        l31 = Line.ByStartPointEndPoint(rm1.StartPoint, rm1.EndPoint);

                        Curve rm2 = l32.TrimByParameter(0.0, 1.0 - 2.0 * modMeasureStep);
                        l32 = Line.ByStartPointEndPoint(rm2.StartPoint, rm2.EndPoint);
                    }

                    tempL1.Add(l31);
                    tempL1.Add(l32);
                }

                if (d1 == 0.0)
                {
                    Line l4 = l2_;
                    foreach (double i in DivParam)
                    {
                        ptsB.Add(l4.PointAtParameter(i));
                    }

                    // Mirror of the l3 rules above: here firstDiagonalUp is the case where this
                    // chord carries the apexes.
                    if (removeTrianglesAtEnds & firstDiagonalUp)
                    {
                        Curve rm1;
                        if (division % 2 == 0) rm1 = l4.TrimByParameter(modMeasureStep, 1.0 - modMeasureStep);
                        else rm1 = l4.TrimByParameter(modMeasureStep, 1.0);
                        l4 = Line.ByStartPointEndPoint(rm1.StartPoint, rm1.EndPoint);
                    }
                    else if (removeTrianglesAtEnds && !firstDiagonalUp)
                    {
                        if (division % 2 != 0)
                        {
                            Curve rm1 = l4.TrimByParameter(0.0, 1.0 - modMeasureStep);
                            l4 = Line.ByStartPointEndPoint(rm1.StartPoint, rm1.EndPoint);
                        }
                    }

                    tempL2.Add(l4);
                }
                else
                {
                    Line l41 = Line.ByStartPointEndPoint(p12_, p1);
                    Line l42 = Line.ByStartPointEndPoint(p1, p22_);

                    foreach (double i in DivParam2)
                    {
                        ptsB.Add(l41.PointAtParameter(i));
                    }

                    foreach (double i in DivParam3)
                    {
                        ptsB.Add(l42.PointAtParameter(i));
                    }

                    if (removeTrianglesAtEnds & firstDiagonalUp)
                    {
                        Curve rm1 = l41.TrimByParameter(2.0 * modMeasureStep, 1.0);
                        l41 = Line.ByStartPointEndPoint(rm1.StartPoint, rm1.EndPoint);

                        Curve rm2 = l42.TrimByParameter(0.0, 1.0 - 2.0 * modMeasureStep);
                        l42 = Line.ByStartPointEndPoint(rm2.StartPoint, rm2.EndPoint);
                    }

                    tempL2.Add(l41);
                    tempL2.Add(l42);
                }

                chords.Add(tempL1);
                chords.Add(tempL2);

                // Build main diagonals
                List<Line> diagonals = new List<Line>();

                if (firstDiagonalUp)
                {
                    // Diagonals zigzag A-B-A in pairs, two panels per pass; ptsA and ptsB must
                    // both hold division + 1 points or the index i + 2 runs out.
                    for (int i = 0; i < division - 1; i += 2)
                    {
                        diagonals.Add(Line.ByStartPointEndPoint(ptsA[i], ptsB[i + 1]));
                        diagonals.Add(Line.ByStartPointEndPoint(ptsB[i + 1], ptsA[i + 2]));
                    }

                    // An odd division leaves one panel after the pairs; a single diagonal closes
                    // it up to the last node.
                    if (division % 2 != 0) diagonals.Add(Line.ByStartPointEndPoint(ptsA[division - 1], ptsB[division]));
                }
                else
                {
                    for (int i = 0; i < division - 1; i += 2)
                    {
                        diagonals.Add(Line.ByStartPointEndPoint(ptsB[i], ptsA[i + 1]));
                        diagonals.Add(Line.ByStartPointEndPoint(ptsA[i + 1], ptsB[i + 2]));
                    }

                    if (division % 2 != 0) diagonals.Add(Line.ByStartPointEndPoint(ptsB[division - 1], ptsA[division]));
                }

                // Posts
                List<Line> posts_ = new List<Line>();

                if (posts)
                {
                    for (int i = 0; i < ptsA.Count; i++)
                    {
                        posts_.Add(Line.ByStartPointEndPoint(ptsA[i], ptsB[i]));
                    }
                }
                else
                {
                    // Without posts only the two end posts are made, so the removal below leaves
                    // an empty list.
                    posts_.Add(Line.ByStartPointEndPoint(ptsA[0], ptsB[0]));
                    posts_.Add(Line.ByStartPointEndPoint(ptsA[division], ptsB[division]));
                }

                if (removeTrianglesAtEnds)
                {
                    // Removing the ends assumes at least two posts; posts always holds at least
                    // two here because division is at least 1.
                    posts_.RemoveAt(0);
                    posts_.RemoveAt(posts_.Count - 1);
                }

                // Point grid
                ptsA.Clear();
                ptsB.Clear();


                // Global valid points for chord lists
                foreach (Line i in tempL1)
                {
                    AddValid(ref ptsA, i.StartPoint);
                    AddValid(ref ptsA, i.EndPoint);
                }

                foreach (Line i in tempL2)
                {
                    AddValid(ref ptsB, i.StartPoint);
                    AddValid(ref ptsB, i.EndPoint);
                };

                // Posts validation  
                if (posts)
                {
                    foreach (Line i in posts_)
                    {
                        AddValid(ref ptsA, i.StartPoint);
                        AddValid(ref ptsB, i.EndPoint);
                    }
                }
                else
                {
                    // Every second diagonal starts a pair, so its endpoints give the nodes where
                    // no posts exist.
                    for (int i = 0; i < diagonals.Count; i += 2)
                    {
                        if (firstDiagonalUp)
                        {
                            AddValid(ref ptsA, diagonals[i].StartPoint);
                            AddValid(ref ptsB, diagonals[i].EndPoint);
                        }
                        else
                        {
                            AddValid(ref ptsB, diagonals[i].StartPoint);
                            AddValid(ref ptsA, diagonals[i].EndPoint);
                        }
                    }
                };

                var dict = new Dictionary<string, object>
                    {
                        { "Chords", chords },
                        { "BottomChordNodes", ptsA },
                        { "UpperChordNodes", ptsB },
                        { "Diagonals", diagonals },
                        { "Posts", posts_}
                    };
 

                return dict;             
            }

            catch (Exception)
            {
               // Any failure, including the deliberate throws above, yields the same key set with
               // null values, so downstream nodes get empty results rather than an exception.
               DynamoServices.LogWarningMessageEvents.OnLogWarningMessage("Something went wrong. Contact with @jsmith");

               return new Dictionary<string, object>
                    {
                        { "Chords", null },
                        { "BottomChordNodes", null },
                        { "UpperChordNodes", null },
                        { "Diagonals", null },
                        { "Posts", null }
                    };
            }      
        }


        // Range of parameters
        /// <summary>
        /// This function is created to return division measures. Start and end inclusive unless ignored.
        /// </summary>
        private static List<double> Range(double start, double end, int number, bool ignoreStart = false, bool ignoreEnd = false)
        {
            // number is a point count including both ends; number 1 divides by zero in the step,
            // and number 0 or less returns null.
            if (number > 0)
            {
                double step = (end - start) / (number - 1);
                List<double> range = new List<double> { start };
                for (int i = 1; i < number - 1; i++)
                {
                    // Each value is built from the previous one and rounded to 15 decimals so
                    // accumulated floating error does not push it past end; the end value itself
                    // is always added exactly, not accumulated.
                    range.Add(Math.Round(range.Last() + step, 15));
                }
                if (ignoreStart) range.RemoveAt(0);
                if (!ignoreEnd) range.Add(end);
                return range;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// This function is created to return the step of division measures.
        /// </summary>
        private static double RangeStep(double start, double end, int number)
        {
            // Same step as Range uses for the same count; e.g. start 0, end 1, number 9 gives
            // 0.125.
            double step = (end - start) / (number - 1);
            return Math.Round(step, 15);
        }

        /// <summary>
        /// This function is created to return the unique points.
        /// </summary>
        private static void AddValid(ref List<Point> list, Point point)
        {
            foreach (Point i in list)
            {
                // Points within a small tolerance are the same point, so rounding makes no duplicates.
                if (Math.Abs(i.X - point.X) < 1e-6 && Math.Abs(i.Y - point.Y) < 1e-6 && Math.Abs(i.Z - point.Z) < 1e-6) return;
            }
            list.Add(point);
        }
    }
}
