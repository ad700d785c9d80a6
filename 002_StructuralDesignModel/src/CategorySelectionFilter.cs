/*
 * Lets an element pass a pick only when its category name equals the name of one static category,
 * which must be set before Revit calls the filter; all references are rejected.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using Autodesk.Revit.UI.Selection;

using UnitUtils = Autodesk.Revit.DB.UnitUtils;
using ForgeTypeId = Autodesk.Revit.DB.ForgeTypeId;
using Revit.Elements;

namespace StructuralDesign.Model
{
    internal class CategorySelectionFilter : ISelectionFilter
    {
        public static Revit.Elements.Category Category { get; set; }
        public bool AllowElement(Autodesk.Revit.DB.Element elem)
        {
            if (elem.Category?.Name == Category.Name)
            {
                return true;
            }
            else return false;
        }
        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
