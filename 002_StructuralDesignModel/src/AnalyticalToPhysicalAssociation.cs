/*
 * Finds the element that Revit's analytical-to-physical association manager links to the given
 * element in the current document. It returns that element wrapped for Dynamo, or null when the id
 * it gets back resolves to no element.
 */
using Dynamo.Graph.Nodes;
using Revit.Elements;

namespace StructuralDesign.Model
{
    public static class AnalyticalToPhysicalAssociation
    {
        [NodeCategory("Query")]
        public static Revit.Elements.Element AssociatedElement(Revit.Elements.Element element)
        {
            var doc = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;
            var manager = Autodesk.Revit.DB.Structure.AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc);
            var internalElement = element.InternalElement;
            var elementId = manager.GetAssociatedElementId(internalElement.Id);
            var elementCentreLine = doc.GetElement(elementId);
            if (elementCentreLine == null) return null;
            return elementCentreLine.ToDSType(false);
        }
    }
}
