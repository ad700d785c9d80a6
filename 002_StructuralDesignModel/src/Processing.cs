/*
 * Holds private helpers that classify a wall face by its normal and convert a Revit face to Dynamo
 * surfaces.
 */
using System;
using System.Collections.Generic;

using Autodesk.DesignScript.Geometry;
using Autodesk.Revit.DB;

using Revit.GeometryConversion;
using Dynamo.Graph.Nodes;
using Surface = Autodesk.DesignScript.Geometry.Surface;

namespace StructuralDesign.Model
{
    public static class Processing
    {
        [NodeCategory("Query")]
        private static string OriginLocation(Surface wallFace)
        {
            Vector v = wallFace.NormalAtParameter(0, 0);
            // Rounding 
            double x = Math.Round(v.X, 2);
            double y = Math.Round(v.Y, 2);

            string location;
            // Here BOTTOM goes to a negative rounded x, or to a normal whose rounded x and y are
            // both zero, so (0, 1, 0) gives TOP and (0, 0, 1) gives BOTTOM.
            if (x < 0 || (x == 0 && y == 0)) location = "BOTTOM";
            else location = "TOP";
            return location;
        }
        [NodeCategory("Query")]
        private static IList<Surface> SurfacesFromFace(Autodesk.Revit.DB.Face face)
        {
            return face.ToProtoType(true) as IList<Surface>;
        }
    }
}
