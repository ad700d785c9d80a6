/*
 * Limits interactive picking to elements whose category name is in a static list that callers
 * assign before picking. The filter turns each listed category into its name and checks the
 * element's category name against them. It rejects every reference, so only whole elements pass.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using Autodesk.Revit.UI.Selection;

using Autodesk.Revit.UI;

using Autodesk.DesignScript.Geometry;


using Revit.Elements;

using UnitUtils = Autodesk.Revit.DB.UnitUtils;
using ForgeTypeId = Autodesk.Revit.DB.ForgeTypeId;

namespace StructuralDesign.Model
{
    internal class CategoriesSelectionFilter : ISelectionFilter
    {
        public static IList<Revit.Elements.Category> Categories { get; set; }

        public bool AllowElement(Autodesk.Revit.DB.Element elem)
        {
            IList<string> categories = new List<string>();
            // The name list is rebuilt on every call, once for each element Revit tests.
            foreach (Revit.Elements.Category category in Categories)
            {
                categories.Add(category.Name);
            }
            if (categories.Contains(elem.Category?.Name))
            {
                return true;
            }
            else
                return false;
        }
        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
