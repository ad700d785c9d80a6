using System;
using System.Collections.Generic;
using System.Linq;

// Dynamo
using Revit.GeometryConversion;

namespace StructuralDesign.Model
{
    /// <summary>
    /// Static helpers that create Revit elements from Dynamo geometry inside the current document's
    /// transaction.
    /// </summary>
    public static class Generate
    {
        /// <summary>
        /// Creates a new family instance from a face and a point.
        /// </summary>
        /// <param name="face">Autodesk.Revit.DB.Face</param>
        /// <param name="point">DesignScript.Geometry.Point</param>
        /// <param name="symbol">Revit.Elements.FamilyType</param>
        /// <returns>Revit.Elements.FamilyInstance</returns>
        private static Revit.Elements.FamilyInstance NewFamilyInstanceByFacePoint(Autodesk.Revit.DB.Face face, Autodesk.DesignScript.Geometry.Point point, Revit.Elements.FamilyType symbol)
        {
            // Any failure in conversion, sorting or creation yields null instead of an exception,
            // so callers must check the result.
            try
            {
                // Get document
                Autodesk.Revit.DB.Document doc = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;

                // Create revit location point and convert revit family symbol
                Autodesk.Revit.DB.XYZ location = Revit.GeometryConversion.GeometryPrimitiveConverter.ToRevitType(point, true);
                // A direct cast, so the family type must wrap a FamilySymbol or the cast throws
                // and the method returns null.
                Autodesk.Revit.DB.FamilySymbol revitSymbol = (Autodesk.Revit.DB.FamilySymbol)symbol.InternalElement;

                // Convert the revit face into one or more NURBS surfaces
                List<Autodesk.DesignScript.Geometry.Surface> srfs = RevitToProtoFace.ToProtoType(face, true, null) as List<Autodesk.DesignScript.Geometry.Surface>;
                // Sort the surfaces by perimeter from largest to smallest.
                srfs.Sort((s1, s2) => s1.Perimeter.CompareTo(s2.Perimeter));
                // Ascending sort then reverse gives descending perimeter, so the first surface is
                // the one with the largest perimeter.
                srfs.Reverse();
                // If the proto type is list with one surface, this will extract the first surface in the list
                Autodesk.DesignScript.Geometry.Surface srf = srfs.First();

                // Find nearest uv parameters to location point based on face surface
                Autodesk.DesignScript.Geometry.UV uv = srf.UVParameterAtPoint(point);
                // Find the tangent vector at these uv parameters
                Autodesk.DesignScript.Geometry.Vector vector = srf.TangentAtUParameter(uv.U, uv.V);
                // Convert revit vector type
                Autodesk.Revit.DB.XYZ direction = GeometryPrimitiveConverter.ToRevitType(vector, false);

                // Start transaction
                RevitServices.Transactions.TransactionManager.Instance.EnsureInTransaction(doc);

                // Create a new Family Instance with the given Parameters
                Autodesk.Revit.DB.FamilyInstance familyInstance = doc.Create.NewFamilyInstance(face, location, direction, revitSymbol);

                // Dispose the NURBS surfaces and the tangent vector
                srfs.ForEach(s => s.Dispose());
                vector.Dispose();

                // Convert revit family instance
                Revit.Elements.FamilyInstance dsFamilyInstance = (Revit.Elements.FamilyInstance)Revit.Elements.ElementWrapper.ToDSType(familyInstance, true);

                // End transaction
                RevitServices.Transactions.TransactionManager.Instance.TransactionTaskDone();

                // The instance is placed on the face at the point, with its reference direction
                // taken from the U tangent of the largest-perimeter surface.
                return dsFamilyInstance;
            }
            catch (Exception)
            {
                // A null here covers an empty or non-surface conversion result as well as a failed
                // placement.
                return null;
            }
        }


        /// <summary>
        /// Sorts a list of surfaces by their area from largest to smallest.
        /// </summary>
        /// <param name="surfaces">A list of surfaces</param>
        /// <returns>A list of sorted surfaces</returns>
        private static List<Autodesk.DesignScript.Geometry.Surface> SortSurfacesByLargestArea(List<Autodesk.DesignScript.Geometry.Surface> surfaces)
        {
            // Sorts in place, so the caller's list is reordered too; the returned list is that
            // same list.
            surfaces.Sort((s1, s2) => s1.Area.CompareTo(s2.Area));
            // Reversing an ascending sort gives largest area first; surfaces with equal area may
            // not keep their original order.
            surfaces.Reverse();
            return surfaces;
        }
    }
}
