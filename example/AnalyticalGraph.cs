/*
 * Builds a dead load case from the model's Dead load nature and wraps it in a one-component
 * combination with factor 1.35. It then hosts a downward point load on the analytical member made
 * from the beam's location line, and reads the window's opening outline. The combination and the
 * point load both take the load case, so the case has to be created first.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Revit.Elements;
using Member = StructuralDesign.Model.AnalyticalModel.AnalyticalMember;
using LoadNodes = StructuralDesign.Model.Load.Loads;
using CaseNodes = StructuralDesign.Model.LoadCombinations.Loads;
using Opening = StructuralDesign.Model.Opening.Geometry;

namespace StructuralDesign.Example
{
    /// <summary>002 Model: a load case and a combination, a point load on the beam's analytical member and a window outline.</summary>
    public static class AnalyticalGraph
    {
        public static void Run(Document doc, SampleModel model)
        {
            var loadCase = CaseNodes.LoadCase("Dead load", model.Dead.ToDSType(false), "Dead");
            var combination = CaseNodes.LoadCombination("ULS 1", "Combination", "Ultimate", new List<LoadComponent> { CaseNodes.LoadComponent(loadCase, 1.35) });
            // Each component prints as its factor times the name of the element its id points to
            // in doc; with the single component above, that is 1.35 times the load case's name.
            Program.Print("Load combination", $"{combination.InternalElement.Name}: " +
                string.Join(" + ", ((LoadCombination)combination.InternalElement).GetComponents().Select(c => $"{c.Factor} x {doc.GetElement(c.LoadCaseOrCombinationId).Name}")));

            var member = Member.ByElementLocationLine(model.Beam.ToDSType(false));
            var load = (PointLoad)LoadNodes.HostedPointLoad(member, loadCase, Vector.ByCoordinates(0, 0, -10)).InternalElement;
            Program.Print("Analytical member of the beam", member);
            Program.Print("Point load (force, at)", new object[] { load.ForceVector, load.Point });

            var window = Opening.WindowDoorOpeningCharacteristics(model.Window.ToDSType(false));
            // Curve is written out in full because Autodesk.Revit.DB also declares a Curve.
            Program.Print("Window outline", ((Autodesk.DesignScript.Geometry.Curve[])window["Curves"]).Select(c => c.StartPoint));
        }
    }
}
