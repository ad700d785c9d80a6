/*
 * Copies the beam by the vector (0, 1000, 0), prints the copies' locations and flips the ends of
 * the first copy. It then puts the wall and both beams into the active selection so that the
 * category filter has a non-framing element to drop. That step reads the UI document through
 * DocumentManager, so a session must already be open.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using Autodesk.Revit.DB;
using Revit.Elements;
using RevitServices.Persistence;
using StructuralDesign.Model.RevitFrame;
using Geometry = StructuralDesign.Model.Geometry;
using Selection = StructuralDesign.Model.Selection;
using Category = Revit.Elements.Category;

namespace StructuralDesign.Example
{
    /// <summary>002 Model: copy a beam, flip the copy's ends and read the selected framing.</summary>
    public static class ElementsGraph
    {
        public static void Run(Document doc, SampleModel model)
        {
            var copies = Geometry.CopyElement(model.Beam.ToDSType(true), Vector.ByCoordinates(0, 1000, 0));
            Program.Print("Beam copied by 1000 mm", copies.Select(c => c.GetLocation()));

            // First throws if the copy node returned no elements.
            var copy = (StructuralFraming)copies.First();
            Program.Print("Copy with flipped ends", RevitFrame.FlipEnds(copy).GetLocation());

            var ui = DocumentManager.Instance.CurrentUIApplication.ActiveUIDocument;
            ui.Selection.SetElementIds(new List<ElementId> { model.Wall.Id, model.Beam.Id, model.SteelBeam.Id });
            Program.Print("Selected framing", Selection.ActiveSelectionOfCategory(new List<Category> { Category.ByName("Structural Framing") }));
        }
    }
}
