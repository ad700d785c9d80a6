/*
 * Reads the window's opening characteristics, turns them into straight and diagonal bar curves
 * around the opening, and makes a rebar in the wall from one straight bar. The straight-bar
 * results are indexed with the same position three times, so the curve, direction vector and array
 * length all belong to that one bar.
 */
using Autodesk.DesignScript.Geometry;
using Autodesk.Revit.DB;
using Revit.Elements;
using StructuralDesign.Rebar;
using Curve = Autodesk.DesignScript.Geometry.Curve;

namespace StructuralDesign.Example
{
    /// <summary>003 Rebar: bars around the wall's window, one of them made a rebar set in the wall, and its properties.</summary>
    public static class RebarGraph
    {
        public static void Run(Document doc, SampleModel model)
        {
            var window = StructuralDesign.Model.Opening.Geometry.WindowDoorOpeningCharacteristics(model.Window.ToDSType(true));
            var plane = (Plane)window["Plane"];
            var straight = Designs.OpeningStraightRebarCurves((Curve[])window["Curves"], plane, (double)window["HostWidth"], 25, 500, "Windows", 12, 10);
            var diagonal = Designs.OpeningDiagonalRebarCurves((Point[])window["Points"], plane, 1000, 100, 25, 12, 12, "Windows");
            Program.Print("Straight bars", straight["Curves"]);
            Program.Print("Diagonal bars", diagonal["Curves"]);

            var topBar = ((Curve[])straight["Curves"])[1];
            var rebar = Create.FromCurve(topBar, "Standard", model.Bar12.ToDSType(true), null, null, "Left", "Left",
                model.Wall.ToDSType(true), ((Vector[])straight["Vector"])[1]);
            // A fixed number of 2 bars leaves positions 0 and 1, so barPositionIndex 1 below reads
            // the last bar.
            Layout.SetLayoutAsFixedNumber(rebar, ((double[])straight["ArrayLength"])[1], 2);
            Program.Print("Rebar properties", Properties.RebarProperties(rebar));
            Program.Print("Rebar diameter", Properties.RebarDiameter(rebar));
            Program.Print("Second bar of the layout", Properties.RebarCenterlineCurves(rebar, barPositionIndex: 1));
        }
    }
}
