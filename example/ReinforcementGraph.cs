/*
 * Creates area reinforcement on the floor and path reinforcement along the wall, then prints their
 * layer settings. It reads built-in parameters whose names are built from a prefix, a property and
 * a layer suffix. Show makes each parameter readable: an element id becomes the referenced
 * element's name, a length becomes millimetres and any other value an integer.
 */
using System;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using Autodesk.Revit.DB;
using static Revit.Elements.ElementWrapper;
using Curve = Autodesk.DesignScript.Geometry.Curve;
using Line = Autodesk.DesignScript.Geometry.Line;
using Point = Autodesk.DesignScript.Geometry.Point;

namespace StructuralDesign.Example
{
    public static class ReinforcementGraph
    {
        public static void Run(Document doc, SampleModel model)
        {
            var area = Rebar.AreaReinforcement.AreaReinforcement.CreateBasedOnHost(model.Floor.ToDSType(true), Vector.ByCoordinates(1, 0, 0),
                true, model.Bar12.ToDSType(true), 200, 6);
            // For example "REBAR_SYSTEM_" + "SPACING_" + "TOP_DIR_1" gives
            // REBAR_SYSTEM_SPACING_TOP_DIR_1; each combination must be a BuiltInParameter name, or
            // Enum.Parse throws.
            foreach (string layer in new[] { "TOP_DIR_1", "TOP_DIR_2", "BOTTOM_DIR_1", "BOTTOM_DIR_2" })
                Program.Print($"Area layer {layer} [active, bar, spacing mm, lines]", new[] { "ACTIVE_", "BAR_TYPE_", "SPACING_", "NUMBER_OF_LINES_" }
                    .Select(p => Show(area.InternalElement, "REBAR_SYSTEM_" + p + layer)));

            // 6096 mm is 20 ft, the wall's length, and 3048 mm is 10 ft, the height of the wall's
            // top.
            var edge = Line.ByStartPointEndPoint(Point.ByCoordinates(0, 0, 3048), Point.ByCoordinates(6096, 0, 3048));
            var path = Rebar.PathReinforcement.PathReinforcement.CreateByCurveAndShapeCode(model.Wall.ToDSType(true), new Curve[] { edge },
                true, true, true, model.Bar12.ToDSType(true), model.Shape.ToDSType(true), 250, 8, 1500, model.Bar10.ToDSType(true), model.Shape.ToDSType(true), 1000, 125);
            foreach (string layer in new[] { "1", "2" })
                Program.Print($"Path bars {layer} [bar, shape, length mm]", new[] { "BAR_TYPE_", "SHAPE_", "LENGTH_" }
                    .Select(p => Show(path.InternalElement, "PATH_REINF_" + p + layer)));
            Program.Print("Path [spacing mm, bars, alternating offset mm]", new[] { "SPACING", "NUMBER_OF_BARS", "ALT_OFFSET" }
                .Select(p => Show(path.InternalElement, "PATH_REINF_" + p)));
        }

        /// <summary>A parameter's value: a type's name, a length in millimetres or a count.</summary>
        private static object Show(Element element, string name)
        {
            Parameter p = element.get_Parameter((BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), name));
            if (p.AsElementId() != ElementId.InvalidElementId) return element.Document.GetElement(p.AsElementId()).Name;
            // Only names containing SPACING, LENGTH or OFFSET count as lengths: feet times 304.8,
            // rounded to 3 places, so 0.656168 ft prints as 200. Counts and flags such as
            // NUMBER_OF_LINES_ and ACTIVE_ stay integers.
            return name.Contains("SPACING") || name.Contains("LENGTH") || name.Contains("OFFSET") ? Math.Round(p.AsDouble() * 304.8, 3) : (object)p.AsInteger();
        }
    }
}
