/*
 * Tests the precast helpers: grout tube positions along a length as parameters from 0 to 1, the
 * rotation angle of a tube from a surface's normal, and the refusal of these nodes in a Revit 2021
 * session. Quad builds a planar surface by lofting two lines, so the order of its four points sets
 * which way the normal faces and hence the angle.
 */
using System;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using StructuralDesign.Precast;
using Xunit;

namespace StructuralDesign.Tests
{
    public class PrecastTests : Session
    {
        private static Surface Quad(Point a, Point b, Point c, Point d) =>
            Surface.ByLoft(new[] { Line.ByStartPointEndPoint(a, b), Line.ByStartPointEndPoint(c, d) });

        [Fact]
        public void GroutTubeParametersSpreadTubesEvenlyBetweenTheOffsetTubes()
        {
            // With a 500 offset on a length of 10000, the end tubes sit at 0.05 and 0.95. The 9000
            // between them splits into five equal gaps of 1800 (0.18 each), giving 0.23, 0.41,
            // 0.59 and 0.77.
            var parameters = Computation.PointParameterBasedOnDivision(10000, 500);
            Assert.Equal(new[] { 0.05, 0.23, 0.41, 0.59, 0.77, 0.95 }, parameters.Select(p => Math.Round(p, 6)));
        }

        [Fact]
        public void GroutTubeParametersWithoutOffsetOrWithFixedDivisionPlaceInteriorTubesOnly()
        {
            // 8000 divides evenly by 2000: four gaps, three interior tubes, none at the ends.
            Assert.Equal(new[] { 0.25, 0.5, 0.75 }, Computation.PointParameterBasedOnDivision(8000));
            // With the fixed division of 2, the length splits in two and only the midpoint tube at
            // 0.5 is placed.
            Assert.Equal(new[] { 0.5 }, Computation.PointParameterBasedOnDivision(8000, 0, 2000, true, 2));
        }

        [Fact]
        public void GroutTubeRotationFollowsTheSignOfTheNormalsY()
        {
            Point P(double x, double y, double z) => Point.ByCoordinates(x, y, z);
            // The first and third quads cover the same unit square in the XZ plane with their
            // lines swapped, so their normals point opposite ways along Y and give 180 and 0. The
            // second lies in the YZ plane, whose normal has no Y, and gives 90.
            Assert.Equal(180, Computation.GroutTubeRotationAngle(Quad(P(0, 0, 1), P(1, 0, 1), P(0, 0, 0), P(1, 0, 0))));
            Assert.Equal(90, Computation.GroutTubeRotationAngle(Quad(P(0, 0, 0), P(0, 1, 0), P(0, 0, 1), P(0, 1, 1))));
            Assert.Equal(0, Computation.GroutTubeRotationAngle(Quad(P(0, 0, 0), P(1, 0, 0), P(0, 0, 1), P(1, 0, 1))));
        }

        [Fact]
        public void PrecastRefusesRevit2021()
        {
            // Reopening as 2021 makes the grout tube call throw a plain Exception whose message
            // names the year.
            Open("2021", Autodesk.Revit.DB.DisplayUnitSystem.METRIC);
            var e = Assert.Throws<Exception>(() => Computation.PointParameterBasedOnDivision(10000, 500));
            Assert.Contains("2021", e.Message);
        }
    }
}
