/*
 * Prints the grout tube parameters computed for 10000 and 500, then the grout tube rotation angle
 * of three unit square faces, each lofted from two edges.
 */
using Autodesk.DesignScript.Geometry;
using System.Linq;
using StructuralDesign.Precast;

namespace StructuralDesign.Example
{
    /// <summary>001 Precast: grout tube parameters along a beam and the rotation of tube faces.</summary>
    public static class PrecastGraph
    {
        public static void Run()
        {
            Program.Print("Grout tube parameters", Computation.PointParameterBasedOnDivision(10000, 500));

            Line Edge(double x1, double y1, double z1, double x2, double y2, double z2) =>
                Line.ByStartPointEndPoint(Point.ByCoordinates(x1, y1, z1), Point.ByCoordinates(x2, y2, z2));
            // A loft's normal is its u direction crossed with the step from first to second edge:
            // (1,0,0) × (0,0,-1) = +Y here, +X for alongX, and -Y for facingMinusY, which has the
            // same edges swapped.
            Surface facingPlusY = Surface.ByLoft(new[] { Edge(0, 0, 1, 1, 0, 1), Edge(0, 0, 0, 1, 0, 0) });
            Surface alongX = Surface.ByLoft(new[] { Edge(0, 0, 0, 0, 1, 0), Edge(0, 0, 1, 0, 1, 1) });
            Surface facingMinusY = Surface.ByLoft(new[] { Edge(0, 0, 0, 1, 0, 0), Edge(0, 0, 1, 1, 0, 1) });
            Program.Print("Grout tube rotation angles", new[] { facingPlusY, alongX, facingMinusY }.Select(Computation.GroutTubeRotationAngle));
        }
    }
}
