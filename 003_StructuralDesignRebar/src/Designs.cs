/*
 * Builds Dynamo curves for reinforcement bars around wall or slab openings and inside rectangular
 * sections. Each node returns a dictionary whose keys match its MultiReturn names. The straight
 * and diagonal methods offset curves inward by cover, stirrup and bar sizes, and return one
 * distribution vector per curve, the reversed plane normal. The U-shape and opening stirrup
 * methods both build their legs with the private UShape helper; the stirrup variant closes the
 * shape with a fourth line. StirrupShapeCurves instead trims a four-edged face down to a centred
 * rectangle of the two requested sides. Every public method calls Protection.CheckVersion before
 * doing anything else.
 */
using Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Runtime;
using Dynamo.Graph.Nodes;
using Revit.GeometryConversion;
using System;
using System.Collections.Generic;
using System.Linq;

namespace StructuralDesign.Rebar
{
    public static class Designs
    {
        /// <summary>
        /// Reads curves[0] to curves[2], plus curves[3] when category is exactly "Windows" (a
        /// case-sensitive compare). Each curve is extended, moved inward in the plane and then
        /// moved across the host. "ArrayLength" holds the distance over which each bar is arrayed
        /// along the reversed normal, and is zero for every curve when twoLayers is false.
        /// </summary>
        [NodeCategory("Create")]
        [MultiReturn(new[] { "Curves", "ArrayLength", "Vector" })]
        public static Dictionary<string, object> OpeningStraightRebarCurves(IList<Curve> curves, Plane openingPlane, double hostWidth, double cover, double rebarExtension, string category, double rebarDiameter, double stirrupDiameter = 0, bool twoLayers = true)
        {
            Protection.CheckVersion();

            Curve curve1, curve2, curve3;
            Curve curve4 = null; //for window
            // Rounding lets a near-whole input still match the diameter tests below; for example
            // 11.6 becomes 12 and selects row 3.
            stirrupDiameter = Math.Round(stirrupDiameter);
            rebarDiameter = Math.Round(rebarDiameter);
            curve1 = curves[0];
            curve2 = curves[1];
            curve3 = curves[2];
            if (category == "Windows") curve4 = curves[3];

            // Windows curves are extended at both ends. For other categories the start of curve1
            // and the end of curve3 keep their original length.
            if (category == "Windows") curve1 = curve1.ExtendStart(rebarExtension);
            curve1 = curve1.ExtendEnd(rebarExtension);

            curve2 = curve2.ExtendStart(rebarExtension);
            curve2 = curve2.ExtendEnd(rebarExtension);

            curve3 = curve3.ExtendStart(rebarExtension);
            if (category == "Windows")
            {
                curve3 = curve3.ExtendEnd(rebarExtension);
                curve4 = curve4.ExtendStart(rebarExtension);
                curve4 = curve4.ExtendEnd(rebarExtension);
            }

            // Rows follow the rebar diameters 6, 8, 10, 12, 16 and 20, and columns follow the
            // stirrup diameters 6, 8, 10 and 12, as mapped by the index chains below. The
            // looked-up pair is added to the inward offset of curve1 and curve3.
            double[,] expInTable = new double[,] {
                { 2.61, 3.8, 4.95, 0 },
                { 2.3, 3.5, 4.67, 5.82 },
                { 2.05, 3.21, 4.38, 5.58 },
                { 1.75, 2.9, 4.08, 5.26 },
                { 1.20, 2.3, 3.48, 4.68 },
                { 0.60, 1.7, 2.88, 4.08 }
            };
           
            double[,] offsetInTable = new double[,]
            {
                {0.4, -0.4, -0.82, 9.3},
                {1.71, 0.51, 0.31, -0.83},
                {0, 1.8, 0.65, -0.25},
                {0, 3.11, 1.93, 0.75},
                {0, 3.11, 4.55, 3.35},
                {0, 3.11, 4.55, 4.65}
            };

            // Any diameter not listed, such as 14, falls back to row 0, the same row as 6.
            var rebarDiameterInTableIndex = 0;
            if (rebarDiameter == 6)
            {
                rebarDiameterInTableIndex = 0;
            }
            else if (rebarDiameter == 8)
            {
                rebarDiameterInTableIndex = 1;
            }
            else if (rebarDiameter == 10)
            {
                rebarDiameterInTableIndex = 2;
            }
            else if (rebarDiameter == 12)
            {
                rebarDiameterInTableIndex = 3;
            }
            else if (rebarDiameter == 16)
            {
                rebarDiameterInTableIndex = 4;
            }
            else if (rebarDiameter == 20)
            {
                rebarDiameterInTableIndex = 5;
            }
            else
            {
                rebarDiameterInTableIndex = 0;
            }
            // An unlisted stirrup size falls back to column 0. A size of 0 also maps there, but
            // the lookup below is skipped in that case.
            var stirrupDiameterInTableIndex = 0;
            if (stirrupDiameter == 6)
            {
                stirrupDiameterInTableIndex = 0;
            }
            else if (stirrupDiameter == 8)
            {
                stirrupDiameterInTableIndex = 1;
            }
            else if (stirrupDiameter == 10)
            {
                stirrupDiameterInTableIndex = 2;
            }
            else if (stirrupDiameter == 12)
            {
                stirrupDiameterInTableIndex = 3;
            }
            else
            {
                stirrupDiameterInTableIndex = 0;
            }
            var exp = 0.0;
            var offset = 0.0;

            // With no stirrup, exp and offset stay 0, so the side curves move by cover alone. As
            // an example, bar 16 with stirrup 8 reads row 4, column 1, giving exp 2.3 and offset
            // 3.11.
            if(stirrupDiameter != 0)
            {
                exp = expInTable[rebarDiameterInTableIndex, stirrupDiameterInTableIndex];
                offset = offsetInTable[rebarDiameterInTableIndex, stirrupDiameterInTableIndex];
            }

            // Side bars move inward along the X axis by cover, stirrup, exp and offset; for a 12
            // bar with a 10 stirrup and cover 25 that is 25 + 10 + 4.08 + 1.93 = 41.01.
            curve1 = (Curve)curve1.Translate(openingPlane.XAxis.Reverse(), cover + stirrupDiameter + exp + offset);

            // curve2 and curve4 move by cover plus stirrup only; the table values apply to curve1
            // and curve3 alone.
            curve2 = (Curve)curve2.Translate(openingPlane.YAxis, cover + stirrupDiameter);
            curve3 = (Curve)curve3.Translate(openingPlane.XAxis, cover + stirrupDiameter + exp + offset);
            if (category == "Windows") curve4 = (Curve)curve4.Translate(openingPlane.YAxis.Reverse(), cover + stirrupDiameter );
            // With two layers, each curve moves toward one face. With hostWidth 200, cover 25,
            // stirrup 10, bar 12 and exp 4.08, the side curves move 100 - 25 - 10 - 18 - 4.08 =
            // 42.92, while curve2 moves 100 - 25 - 10 - 6 = 59. With one layer, only curve2 and
            // curve4 move, by one bar diameter.
            if (twoLayers)
            {
                curve1 = (Curve)curve1.Translate(openingPlane.Normal, hostWidth / 2 - cover - stirrupDiameter - 1.5 * rebarDiameter - exp);
                curve2 = (Curve)curve2.Translate(openingPlane.Normal, hostWidth / 2 - cover - stirrupDiameter - 0.5 * rebarDiameter);
                curve3 = (Curve)curve3.Translate(openingPlane.Normal, hostWidth / 2 - cover - stirrupDiameter - 1.5*rebarDiameter - exp);
                if(category == "Windows") curve4 = (Curve)curve4.Translate(openingPlane.Normal, hostWidth / 2 - cover - stirrupDiameter - 0.5 * rebarDiameter);
            }
            else
            {
                curve2 = (Curve)curve2.Translate(openingPlane.Normal, rebarDiameter);
                if (category == "Windows") curve4 = (Curve)curve4.Translate(openingPlane.Normal, rebarDiameter);
            }
            Curve[] outcurves;
            if (category == "Windows")
            {
                outcurves = new[] { curve1, curve2, curve3, curve4 };
            }
            else
            {
                // For a straight line, trimming at the parameter cover / length removes cover from
                // that end. For example, length 1000 and cover 25 keep curve1 from 0.025 and
                // curve3 up to 0.975.
                outcurves = new[] {curve1.TrimByStartParameter(cover / curve1.Length),curve2,
                curve3.TrimByEndParameter(1 - cover / curve3.Length)};
            }
            
            var arrayLength1 = 0.0;
            var arrayLength2 = 0.0;
            var arrayLength3 = 0.0;
            var arrayLength4 = 0.0;
            // Each array length is twice the normal shift applied above, for example 2 × 42.92 =
            // 85.84. An array along the reversed normal therefore ends at the mirror position near
            // the opposite face.
            if (twoLayers)
            {
                // For hostWidth 200, cover 25, stirrup 10, bar 12, exp 4.08 this gives 200 - 50 -
                // 20 - 36 - 8.16 = 85.84.
                arrayLength1 = hostWidth - 2 * cover - 2 * stirrupDiameter - 3 * rebarDiameter - 2 * exp;
                arrayLength2 = hostWidth - 2 * cover - 2 * stirrupDiameter - 1 * rebarDiameter;
                arrayLength3 = arrayLength1;
                arrayLength4 = arrayLength2;
            }
            double[] arrayLengthList;
            Vector[] vectorList;
            var vector = openingPlane.Normal.Reverse();
            if (category == "Windows")
            {
                arrayLengthList =new double[] { arrayLength1, arrayLength2, arrayLength3,arrayLength4 };
                vectorList = new Vector[] {vector, vector, vector, vector };  
            }
            else
            {
                arrayLengthList = new double[] { arrayLength1, arrayLength2, arrayLength3 };
                vectorList = new Vector[] { vector, vector, vector };
            }
            var dict = new Dictionary<string, object>()
            {
                { "Curves",outcurves},
                { "ArrayLength",arrayLengthList},
                { "Vector",vectorList},
            };
            return dict;
        }
        /// <summary>
        /// Always reads four points and builds one line per point. Each line has the given length,
        /// is centred on its point and runs along a diagonal of the plane axes. "Spacing" is
        /// returned as given, and only Windows receives all four curves.
        /// </summary>
        [NodeCategory("Create")]
        [MultiReturn(new[] { "Curves", "Spacing", "Vector" })]
        public static Dictionary<string,object> OpeningDiagonalRebarCurves(IList<Point> points, Plane openingPlane, double length,double spacing,  double cover, double rebarDiameter, double straightRebarDiameter, string category, bool twoLayers = true)
        {
            Protection.CheckVersion();

            // The endpoints lie length / 2 either side of points[0] along the X minus Y diagonal.
            var p1 = (Point)points[0].Translate(openingPlane.XAxis.Add(openingPlane.YAxis.Reverse()), length / 2);
            var p2 = (Point)points[0].Translate(openingPlane.XAxis.Reverse().Add(openingPlane.YAxis), length / 2);
            Curve curve1 = Line.ByStartPointEndPoint(p1, p2);
            p1.Dispose();
            p2.Dispose();
            // Moving √2·cover along a diagonal shifts the line by cover in both X and Y, clearing
            // both edges; the extra half diameter sets the bar centre. For cover 25 and bar 12 the
            // move is 35.36 + 6 = 41.36.
            curve1 = (Curve)curve1.Translate(openingPlane.XAxis.Reverse().Add(openingPlane.YAxis.Reverse()), Math.Sqrt(2) * cover + rebarDiameter / 2);

            var p3 = (Point)points[1].Translate(openingPlane.XAxis.Reverse().Add(openingPlane.YAxis.Reverse()), length / 2);
            var p4 = (Point)points[1].Translate(openingPlane.XAxis.Add(openingPlane.YAxis), length / 2);
            Curve curve2 = Line.ByStartPointEndPoint(p3, p4);
            p3.Dispose();
            p4.Dispose();
            // Each point's line runs along the diagonal perpendicular to its offset direction, and
            // the offset points outward toward that point's own corner quadrant.
            curve2 = (Curve)curve2.Translate(openingPlane.XAxis.Reverse().Add(openingPlane.YAxis), Math.Sqrt(2) * cover + rebarDiameter / 2);

            var p5= (Point)points[2].Translate(openingPlane.XAxis.Reverse().Add(openingPlane.YAxis), length / 2);
            var p6 = (Point)points[2].Translate(openingPlane.XAxis.Add(openingPlane.YAxis.Reverse()), length / 2);
            Curve curve3 = Line.ByStartPointEndPoint(p5, p6);
            p5.Dispose();
            p6.Dispose();
            curve3 = (Curve)curve3.Translate(openingPlane.XAxis.Add(openingPlane.YAxis), Math.Sqrt(2) * cover + rebarDiameter / 2);

            var p7 = (Point)points[3].Translate(openingPlane.XAxis.Add(openingPlane.YAxis), length / 2);
            var p8 = (Point)points[3].Translate(openingPlane.XAxis.Reverse().Add(openingPlane.YAxis.Reverse()), length / 2);
            Curve curve4 = Line.ByStartPointEndPoint(p7, p8);
            p7.Dispose();
            p8.Dispose();
            curve4 = (Curve)curve4.Translate(openingPlane.XAxis.Add(openingPlane.YAxis.Reverse()), Math.Sqrt(2) * cover + rebarDiameter / 2);

            // Two layers lift all four lines by half the spacing along the normal. A single layer
            // instead moves them against the normal by half the summed diameters, for example (12
            // + 16) / 2 = 14.
            if (twoLayers)
            {
                curve1 = (Curve)curve1.Translate(openingPlane.Normal, spacing / 2);
                curve2 = (Curve)curve2.Translate(openingPlane.Normal, spacing / 2);
                curve3 = (Curve)curve3.Translate(openingPlane.Normal, spacing / 2);
                curve4 = (Curve)curve4.Translate(openingPlane.Normal, spacing / 2);
            }
            else
            {
                curve1 = (Curve)curve1.Translate(openingPlane.Normal.Reverse(), (rebarDiameter+ straightRebarDiameter)/2);
                curve2 = (Curve)curve2.Translate(openingPlane.Normal.Reverse(), (rebarDiameter + straightRebarDiameter)/2);
                curve3 = (Curve)curve3.Translate(openingPlane.Normal.Reverse(), (rebarDiameter + straightRebarDiameter) / 2);
                curve4 = (Curve)curve4.Translate(openingPlane.Normal.Reverse(), (rebarDiameter + straightRebarDiameter) / 2);
            }

            Curve[] outcurves;
            Vector[] vectors;
            var vector = openingPlane.Normal.Reverse();
            // For categories other than Windows, only the diagonals at points[1] and points[2] are
            // returned, with two matching vectors.
            if (category == "Windows")
            {
                outcurves = new Curve[] { curve1, curve2, curve3, curve4 };
                vectors = new Vector[] { vector, vector, vector, vector };
            }
            else
            {
                outcurves = new Curve[] {curve2,curve3};
                vectors = new Vector[] {vector,vector
                };
            }


            var dict = new Dictionary<string, object>()
            {
                { "Curves",outcurves},
                { "Spacing",spacing},
                { "Vector",vectors},
            };
            return dict;
        }
        /// <summary>
        /// The inner width is hostWidth minus both covers, for example 200 - 2·25 = 150. The legs
        /// point along the opening edge direction, end to start, rotated by -90 degrees in
        /// openingPlane. "Vector" is the normal of the plane through the U's corner, its other
        /// corner and its left leg end, so it is perpendicular to the U.
        /// </summary>
        [NodeCategory("Create")]
        [MultiReturn(new[] { "Curves", "Vector" })]
        public static Dictionary<string, object> OpeningUShapeCurves(Plane openingPlane, int segmentA, double hostWidth, double cover, Curve openingCurve)
        {
            Protection.CheckVersion();

            var segmentB = hostWidth - 2*cover;
            var point = openingCurve.StartPoint;
            var vector = Autodesk.DesignScript.Geometry.Vector.ByTwoPoints(openingCurve.EndPoint,openingCurve.StartPoint);
            vector = vector.Rotate(openingPlane, -90);

            IList<Curve> curves = UShape(openingPlane.Normal, vector, segmentA, segmentB, point, cover);
            var plane = Plane.ByOriginXAxisYAxis(curves[1].StartPoint,Autodesk.DesignScript.Geometry.Vector.ByTwoPoints( curves[1].StartPoint, curves[2].StartPoint), Autodesk.DesignScript.Geometry.Vector.ByTwoPoints( curves[1].StartPoint, curves[0].StartPoint));
            var dict = new Dictionary<string, object>()
            {
                { "Curves",curves},
                { "Vector",plane.Normal},
            };
            return dict;
        }
        /// <summary>
        /// The face must have exactly four perimeter curves; otherwise a warning is logged and both
        /// dictionary values are null. The smaller of segmentA and segmentB is applied along the
        /// shorter edge direction and the larger along the longer. "Vector" is the reversed face
        /// normal at parameter (0, 0).
        /// </summary>
        [NodeCategory("Create")]
        [MultiReturn(new[] { "Curves", "Vector" })]
        public static Dictionary<string, object> StirrupShapeCurves(Surface face, int segmentA, int segmentB)
        {
            Protection.CheckVersion();

            IList<Curve> curves = new List<Curve>();
            var dict = new Dictionary<string, object>()
            {
                { "Curves",null},
                { "Vector",null},
            };
            var curvesArray = face.PerimeterCurves();

            Point p1 = null, p2 = null, p3 = null, p4 = null;
            if (curvesArray.Count() == 4)
            {
                var curve1 = curvesArray[0];
                var curve2 = curvesArray[1];
                var curve3 = curvesArray[2];
                var curve4 = curvesArray[3];
                Curve curveTemp1;
                Curve curveTemp2;
                
                // Compares edges 0 and 1 and trims the shorter pair of opposite edges, either 0
                // and 2 or 3 and 1.
                if (curve1.Length < curve2.Length || curve1.Length == curve2.Length)
                {
                    curveTemp1 = curve1;
                    curveTemp2 = curve3;
                }
                else
                {
                    curveTemp1 = curve4;
                    curveTemp2 = curve2;
                }
                
                double segmentBTemp;
                double segmentATemp;
               
                // Orders the two segments so that segmentATemp is the smaller.
                if(segmentA < segmentB || segmentA == segmentB)
                {
                    segmentATemp = segmentA;
                    segmentBTemp = segmentB;
                }
                else
                {
                    segmentATemp = segmentB;
                    segmentBTemp = segmentA;
                }
                
                var curve1Length = Math.Round(curveTemp1.Length, 4);
                // The trim fraction keeps a centred piece of length segmentATemp. For an edge of
                // 300 and a segment of 200, (300 - 200) / 2 / 300 = 0.1667, so the kept parameters
                // run from 0.1667 to 0.8333, which is 200 long.
                var trimLength = (curve1Length-segmentATemp) / 2 / curve1Length;
                var curve1Trimmed = curveTemp1.TrimByParameter(trimLength, 1-trimLength);
                var curve2Trimmed = curveTemp2.TrimByParameter(trimLength, 1-trimLength);

                p1 = curve1Trimmed.StartPoint;
                p2 = curve1Trimmed.EndPoint;
                p3 = curve2Trimmed.StartPoint;
                p4 = curve2Trimmed.EndPoint;

                var _curve1 = Line.ByStartPointEndPoint(p1,p2);
                var _curve2 = Line.ByStartPointEndPoint(p2, p3);
                var _curve3 = Line.ByStartPointEndPoint(p3,p4);
                var _curve4 = Line.ByStartPointEndPoint(p4,p1);
                // On the quad built from the trimmed edges, the longer pair of opposite sides is
                // trimmed the same way to segmentBTemp.
                if(_curve1.Length > _curve2.Length || _curve1.Length == _curve2.Length)
                {
                    curveTemp1 = _curve1;
                    curveTemp2 = _curve3;
                }
                else
                {
                    curveTemp1 = _curve2;
                    curveTemp2 = _curve4;
                }

                var curveTempLength = Math.Round(curveTemp1.Length, 4);
                var trimLength2 = (curveTempLength - segmentBTemp) / 2 /curveTempLength;
                var curveTrim1 = curveTemp1.TrimByParameter(trimLength2, 1 - trimLength2);
                var curveTrim2 = curveTemp2.TrimByParameter(trimLength2, 1 - trimLength2);
                
                p1 = curveTrim1.StartPoint;                
                p2 = curveTrim1.EndPoint;               
                p3 = curveTrim2.StartPoint;
                p4 = curveTrim2.EndPoint;

                 // The final four lines chain p1 → p2 → p3 → p4 → p1 into a closed loop.
                 _curve1 = Line.ByStartPointEndPoint(p1, p2);
                 _curve2 = Line.ByStartPointEndPoint(p2, p3);
                 _curve3 = Line.ByStartPointEndPoint(p3, p4);
                 _curve4 = Line.ByStartPointEndPoint(p4, p1);
                curves.Add(_curve1);
                curves.Add(_curve2);
                curves.Add(_curve3);
                curves.Add(_curve4);
            }
            else
            {
               
                DynamoServices.LogWarningMessageEvents.OnLogWarningMessage("Section of the selected element must be rectangular.");
                return dict;
            }

            var baseVector = face.NormalAtParameter(0, 0);
            baseVector = baseVector.Reverse();
            dict = new Dictionary<string, object>()
            {
                { "Curves",curves},
                { "Vector",baseVector},
            };
            return dict;
        }
        /// <summary>
        /// Same U as OpeningUShapeCurves. A fourth line then runs from the end of the right leg
        /// back to the start of the left leg, closing the stirrup. The plane is built from curves 0
        /// to 2, which the added line does not change.
        /// </summary>
        [NodeCategory("Create")]
        [MultiReturn(new[] { "Curves","Vector" })]
        public static Dictionary<string, object> OpeningStirrupShapeCurves(Plane openingPlane, int segmentA, double hostWidth, double cover, Curve openingCurve)
        {
            Protection.CheckVersion();
            var segmentB = hostWidth - 2 * cover;
            var point = openingCurve.StartPoint;
            var vector = Autodesk.DesignScript.Geometry.Vector.ByTwoPoints(openingCurve.EndPoint, openingCurve.StartPoint);
            vector = vector.Rotate(openingPlane, -90);

            IList<Curve> curves = UShape(openingPlane.Normal, vector, segmentA, segmentB, point, cover);
            var curveLine = Line.ByStartPointEndPoint(curves[2].EndPoint, curves[0].StartPoint);
            curves.Add(curveLine); 
            var plane = Plane.ByOriginXAxisYAxis(curves[1].StartPoint, Autodesk.DesignScript.Geometry.Vector.ByTwoPoints(curves[1].StartPoint, curves[2].StartPoint), Autodesk.DesignScript.Geometry.Vector.ByTwoPoints(curves[1].StartPoint, curves[0].StartPoint));
            var dict = new Dictionary<string, object>()
            {
                { "Curves",curves},
                { "Vector",plane.Normal},
            };
            return dict;
        }

        /// <summary>
        /// The corners sit B / 2 either side of point along normal and cover along vector, and each
        /// leg reaches A further along vector. For B 150, cover 25 and A 300, the corners are 75
        /// each side and the leg ends lie 325 out. The left leg ends where the middle starts, and
        /// the middle ends where the right leg starts, so the three lines form a chain.
        /// </summary>
        private static IList<Curve> UShape(Autodesk.DesignScript.Geometry.Vector normal, Autodesk.DesignScript.Geometry.Vector vector, int A, double B, Point point,double cover)
        {
            var originalPoint = point;
            var pLeft1 = (Point)originalPoint.Translate(normal,  B/2);
            pLeft1 = (Point)pLeft1.Translate(vector,cover);

            var pRight1 = (Point)originalPoint.Translate(normal.Reverse(),  B/2);
            pRight1 = (Point)pRight1.Translate(vector,cover);

            var pLeft2 = (Point)pLeft1.Translate(vector, A);
            var pRight2 = (Point)pRight1.Translate(vector, A);

            var curveLeft = Line.ByStartPointEndPoint(pLeft2, pLeft1);
            var curveMiddle = Line.ByStartPointEndPoint(pLeft1, pRight1);
            var curveRight = Line.ByStartPointEndPoint(pRight1, pRight2);
            IList<Curve> curves = new List<Curve>() { curveLeft, curveMiddle, curveRight};
            
            originalPoint.Dispose();
            pLeft2.Dispose();
            pLeft1.Dispose();
            pRight1.Dispose();
            pRight2.Dispose();
            return curves;
        }
    }
}
