/*
 * Offers Dynamo nodes that delete or copy Revit elements and that query wall face orientation,
 * face surfaces, view types and parameter names. Every node first calls Protect.CheckVersion,
 * which throws outside the supported Revit versions. The two model-changing nodes act on the
 * current document inside Dynamo's transaction manager and then mark the task done so Dynamo can
 * commit it.
 */
using System;
using System.Collections.Generic;
using RevitServices.Transactions;
using RevitServices.Persistence;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;


using Autodesk.Revit.UI.Selection;

using Autodesk.Revit.UI;

using Autodesk.DesignScript.Geometry;

using Revit.Elements;
using UnitUtils = Autodesk.Revit.DB.UnitUtils;
using ForgeTypeId = Autodesk.Revit.DB.ForgeTypeId;
using Surface = Autodesk.DesignScript.Geometry.Surface;
using Revit.GeometryConversion;
using Dynamo.Graph.Nodes;

namespace StructuralDesign.Model
{
    public static class Geometry
    {
        public static void DeleteElement(Revit.Elements.Element element)
        {
            Protect.CheckVersion();
            // A null input makes the node do nothing rather than fail.
            if (element == null) { return; }
            Document doc = DocumentManager.Instance.CurrentDBDocument;            
            Autodesk.Revit.DB.Element elementToDelete = element.InternalElement;

            TransactionManager.Instance.EnsureInTransaction(doc);
            doc.Delete(elementToDelete.Id);

            TransactionManager.Instance.TransactionTaskDone();

        }
        public static ICollection<Revit.Elements.Element> CopyElement(Revit.Elements.Element element, Autodesk.DesignScript.Geometry.Vector vector)
        {
            Protect.CheckVersion();
            // Variables
            if (element == null) { return null; }
            Document doc = DocumentManager.Instance.CurrentDBDocument;            
            // The vector's length is read as a distance in the document's display units and
            // converted to feet, Revit's internal unit: in a metric document 1000 becomes about
            // 3.281, in an imperial one 12 becomes 1.0, and any other unit system leaves the
            // length unchanged.
            var convertedVector = vector.Length;
            string unit = doc.DisplayUnitSystem.ToString();
            if (unit.ToLower() == "metric") { convertedVector = UnitUtils.Convert(convertedVector, UnitTypeId.Millimeters, UnitTypeId.Feet); }
            else if (unit.ToLower() == "imperial") { convertedVector = UnitUtils.Convert(convertedVector, UnitTypeId.Inches, UnitTypeId.Feet); }
            // Normalizing and then scaling keeps the direction and replaces only the magnitude
            // with the converted length.
            vector = vector.Normalized();
            vector = vector.Scale(convertedVector);

            Autodesk.Revit.DB.Element elementCopy = element.InternalElement;
            ElementId sourceElementId = elementCopy.Id;
            // False skips the library's own unit scaling, since the length is already in feet.
            XYZ destinationVector = vector.ToRevitType(false);

            TransactionManager.Instance.EnsureInTransaction(doc);
            // Task
            ICollection<ElementId> copiedElementIds = ElementTransformUtils.CopyElement(doc, sourceElementId, destinationVector);

            ICollection<Revit.Elements.Element> dsTypes = new List<Revit.Elements.Element>();

            // Each id returned by the copy is looked up and wrapped, so the result lists every new
            // element.
            foreach (ElementId copiedElementId in copiedElementIds)
            {
                Autodesk.Revit.DB.Element revitElement = doc.GetElement(copiedElementId);
                Revit.Elements.Element dsType = revitElement.ToDSType(true);
                dsTypes.Add(dsType);
            }

            TransactionManager.Instance.TransactionTaskDone();
            return dsTypes;
        }
        [NodeCategory("Query")]
        public static string WallOriginLocation (Surface wallFace)
        {
            Protect.CheckVersion();

            // The normal is sampled at parameter (0,0) and rounded to two decimals, so tiny
            // components count as zero: (-0.004, 1, 0) rounds to x 0 and y 1 and gives BOTTOM,
            // while (0.7, -0.7, 0) gives TOP.
            Vector v = wallFace.NormalAtParameter(0,0);

            // Rounding 
            double x = Math.Round(v.X, 2);
            double y = Math.Round(v.Y, 2);

            string location;
            if (x<0 || (x==0 && y>0)) 
            
                location = "BOTTOM";
            else 
                location = "TOP";
            return location;
        }
        [NodeCategory("Query")]
        public static IList<Surface> SurfacesFromFace (Autodesk.Revit.DB.Face face)
        {
            Protect.CheckVersion();
            // If the converted result is not an IList<Surface>, the as cast yields null instead of
            // throwing.
            return face.ToProtoType(true) as IList<Surface>;
        }

        [NodeCategory("Query")]
        public static string ViewType (Revit.Elements.Views.View view)
        {
            Protect.CheckVersion();
            Autodesk.Revit.DB.View v = view.InternalElement as Autodesk.Revit.DB.View;
            ViewType vt = v.ViewType;
            var s = vt.ToString();           
            return s;
        }
        [NodeCategory("Query")]
        public static IList<string> Parameters (Revit.Elements.Element element)
        {
            Protect.CheckVersion();
            Autodesk.Revit.DB.Element el = element.InternalElement;
            IList<string> names = new List<string>();
            foreach (Autodesk.Revit.DB.Parameter param in el.Parameters) { names.Add(param.Definition.Name); }

            return names;
        }
    }
}
