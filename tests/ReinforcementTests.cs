/*
 * Exercises the reinforcement nodes (area, path, fabric area, fabric sheet and single rebar)
 * against the sample model that the Session base class opens. Each test calls a node through a
 * Dynamo wrapper and then reads the built-in parameters or API properties of the Revit element
 * behind it. The private helpers wrap raw elements, look parameters up by enum name and convert
 * feet to millimetres, so expected values are written in the model's units. Warnings logged by
 * nodes are gathered in the inherited Warnings list and compared in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Xunit;
using static Revit.Elements.ElementWrapper;
using Area = StructuralDesign.Rebar.AreaReinforcement.AreaReinforcement;
using DSCurve = Autodesk.DesignScript.Geometry.Curve;
using DSElement = Revit.Elements.Element;
using DSLine = Autodesk.DesignScript.Geometry.Line;
using DSPoint = Autodesk.DesignScript.Geometry.Point;
using Fabric = StructuralDesign.Rebar.FabricArea.FabricArea;
using Path = StructuralDesign.Rebar.PathReinforcement.PathReinforcement;
using Sheet = StructuralDesign.Rebar.FabricSheet.FabricSheet;
using Vector = Autodesk.DesignScript.Geometry.Vector;

namespace StructuralDesign.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test opens its own document and sample
    /// model and starts with an empty Warnings list.
    /// </summary>
    public class ReinforcementTests : Session
    {
        /// <summary>
        /// The order here fixes the order of every Each result, so expected arrays list top major,
        /// top minor, bottom major, then bottom minor.
        /// </summary>
        private static readonly string[] Layers = { "TOP_DIR_1", "TOP_DIR_2", "BOTTOM_DIR_1", "BOTTOM_DIR_2" };

        /// <summary>
        /// Wraps a Revit element as a Dynamo element with the owned flag passed as true, unlike
        /// elements the nodes create (see the front-face test).
        /// </summary>
        private static DSElement W(Element e) => e.ToDSType(true);

        /// <summary>
        /// Enum.Parse throws on an unknown name, so a misspelt parameter fails the test with an
        /// exception instead of returning null.
        /// </summary>
        private static Parameter P(DSElement e, string name) =>
            e.InternalElement.get_Parameter((BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), name));

        /// <summary>
        /// Lazily joins the prefix with each layer name, e.g. "REBAR_SYSTEM_SPACING_" +
        /// "TOP_DIR_1", and is only read when Assert.Equal enumerates it.
        /// </summary>
        private static IEnumerable<T> Each<T>(DSElement e, string prefix, Func<Parameter, T> read) => Layers.Select(l => read(P(e, prefix + l)));

        /// <summary>
        /// Internal lengths are feet; 304.8 mm per foot turns them into millimetres, and rounding
        /// to six places absorbs floating error so 200 compares equal.
        /// </summary>
        private static double Mm(Parameter p) => Math.Round(p.AsDouble() * 304.8, 6);

        /// <summary>A path along the top edge of the sample wall, in millimetres.</summary>
        private static List<DSCurve> WallTop() =>
            new List<DSCurve> { DSLine.ByStartPointEndPoint(DSPoint.ByCoordinates(0, 0, 3048), DSPoint.ByCoordinates(6096, 0, 3048)) };

        /// <summary>
        /// A fresh wrapper is made on each read; the tests compare the underlying views, not
        /// wrapper identity.
        /// </summary>
        private Revit.Elements.Views.View3D View3D => (Revit.Elements.Views.View3D)W(Model.View3D);
        private Revit.Elements.Views.View Plan => (Revit.Elements.Views.View)W(Model.Plan);

        [Fact]
        public void AreaReinforcementSetsItsLayersAndHooksAndLeavesTheActiveLayersBarsWhenRemoved()
        {
            // The two layers given a null bar type end up inactive and fall back to the document's
            // default bar type, while their spacing and line counts are still stored.
            DSElement area = Area.CreateBasedOnHost(W(Model.Floor), Vector.ByCoordinates(1, 0, 0), false,
                W(Model.Bar12), 200, 5, null, 300, 4, W(Model.Bar10), 150, 3, null, 250, 2);
            var system = (AreaReinforcement)area.InternalElement;
            ElementId defaultBar = Doc.GetDefaultElementTypeId(ElementTypeGroup.RebarBarType);
            // Pins the default type's name so the fallback in the bar-type assertion is the
            // expected element.
            Assert.Equal("Default Bar", Doc.GetElement(defaultBar).Name);
            Assert.Equal("Default Area Reinforcement", Doc.GetElement(system.TypeId).Name);
            Assert.Equal(Model.Floor.Id, system.HostId);
            Assert.Equal(new[] { 1, 0, 1, 0 }, Each(area, "REBAR_SYSTEM_ACTIVE_", p => p.AsInteger()));
            Assert.Equal(new[] { Model.Bar12.Id, defaultBar, Model.Bar10.Id, defaultBar }, Each(area, "REBAR_SYSTEM_BAR_TYPE_", p => p.AsElementId()));
            Assert.Equal(new[] { 200.0, 300, 150, 250 }, Each(area, "REBAR_SYSTEM_SPACING_", Mm));
            Assert.Equal(new[] { 5, 4, 3, 2 }, Each(area, "REBAR_SYSTEM_NUMBER_OF_LINES_", p => p.AsInteger()));
            // The layout rule is checked as a raw integer read straight from the parameter.
            Assert.Equal(2, P(area, "REBAR_SYSTEM_LAYOUT_RULE").AsInteger());

            DSElement hook = W(Model.Hook90);
            // Flags true, false, false, true give orientations 0, 2, 2, 0, so a true flag is
            // stored as 0 and a false flag as 2.
            Area.SetHooks(area, hook, true, hook, false, hook, false, hook, true);
            Assert.Equal(new[] { 0, 2, 2, 0 }, Each(area, "REBAR_SYSTEM_HOOK_ORIENT_", p => p.AsInteger()));
            // Only the first hook is passed: the other three hook types become invalid ids, the
            // first orientation moves from 0 to 2, and the fourth keeps 0 from the earlier call.
            Area.SetHooks(area, hook);
            ElementId none = ElementId.InvalidElementId;
            Assert.Equal(new[] { Model.Hook90.Id, none, none, none }, Each(area, "REBAR_SYSTEM_HOOK_TYPE_", p => p.AsElementId()));
            Assert.Equal(new[] { 2, 2, 2, 0 }, Each(area, "REBAR_SYSTEM_HOOK_ORIENT_", p => p.AsInteger()));

            // Removal returns just the two bars of the active layers, in layer order, still in the
            // document and still hosted by the floor.
            var bars = Area.RemoveAreaReinforcementSystem(area).Select(b => (Autodesk.Revit.DB.Structure.Rebar)b.InternalElement).ToList();
            Assert.Null(Doc.GetElement(system.Id));
            Assert.Equal(new[] { Model.Bar12.Id, Model.Bar10.Id }, bars.Select(b => b.TypeId));
            Assert.All(bars, b => Assert.Same(b, Doc.GetElement(b.Id)));
            Assert.All(bars, b => Assert.Equal(Model.Floor.Id, b.GetHostId()));
        }

        [Fact]
        public void PathReinforcementSetsPrimaryAndAlternatingBarsAndHooksAndLeavesBothBarsWhenRemoved()
        {
            // Millimetre inputs: 250 spacing, 6 bars, 1500 primary length, 1000 alternating length
            // and 500 offset; the alternating bar takes Bar10.
            DSElement path = Path.CreateByCurveAndShapeCode(W(Model.Wall), WallTop(), false, true, false,
                W(Model.Bar12), W(Model.Shape), 250, 6, 1500, W(Model.Bar10), W(Model.Shape), 1000, 500);
            var system = (PathReinforcement)path.InternalElement;
            Assert.Equal("Default Path Reinforcement", Doc.GetElement(system.TypeId).Name);
            // The end at x 6096 mm and z 3048 mm becomes 20 and 10 feet after dividing by 304.8.
            Assert.True(system.Curves.Single().GetEndPoint(1).IsAlmostEqualTo(new XYZ(20, 0, 10)));
            Assert.Equal(2, P(path, "REBAR_ELEM_LAYOUT_RULE").AsInteger());
            Assert.Equal(1, P(path, "PATH_REINF_FACE").AsInteger());
            Assert.Equal(new[] { Model.Bar12.Id, Model.Bar10.Id }, new[] { "PATH_REINF_BAR_TYPE_1", "PATH_REINF_BAR_TYPE_2" }.Select(n => P(path, n).AsElementId()));
            Assert.Equal(new[] { Model.Shape.Id, Model.Shape.Id }, new[] { "PATH_REINF_SHAPE_1", "PATH_REINF_SHAPE_2" }.Select(n => P(path, n).AsElementId()));
            Assert.Equal(new[] { 250.0, 1500, 1000, 500 },
                new[] { "PATH_REINF_SPACING", "PATH_REINF_LENGTH_1", "PATH_REINF_LENGTH_2", "PATH_REINF_ALT_OFFSET" }.Select(n => Mm(P(path, n))));
            Assert.Equal(6, P(path, "PATH_REINF_NUMBER_OF_BARS").AsInteger());
            Assert.Equal(1, P(path, "PATH_REINF_ALTERNATING").AsInteger());

            DSElement hook = W(Model.Hook90);
            // The second call overwrites the first, so the nulls it passes clear the primary end
            // hook and the alternating start hook to invalid ids.
            Path.SetHooks(path, hook, hook, hook, hook);
            Path.SetHooks(path, hook, null, null, hook);
            ElementId none = ElementId.InvalidElementId;
            Assert.Equal(new[] { Model.Hook90.Id, none, none, Model.Hook90.Id },
                new[] { "PATH_REINF_HOOK_TYPE_1", "PATH_REINF_END_HOOK_TYPE_1", "PATH_REINF_HOOK_TYPE_2", "PATH_REINF_END_HOOK_TYPE_2" }.Select(n => P(path, n).AsElementId()));

            // Both the primary and the alternating bar survive removal of the system.
            var bars = Path.RemovePathReinforcementSystem(path).Select(b => b.InternalElement).ToList();
            Assert.Null(Doc.GetElement(system.Id));
            Assert.Equal(new[] { Model.Bar12.Id, Model.Bar10.Id }, bars.Select(b => b.TypeId));
            Assert.All(bars, b => Assert.Same(b, Doc.GetElement(b.Id)));
        }

        [Fact]
        public void HooksLeftNullPassOverAMissingOrReadOnlyHookParameter()
        {
            // A bare path and area carry only a start-hook parameter, preset to Hook90, and lack
            // every other hook parameter.
            var path = Doc.Add(new PathReinforcement());
            path.AddParameter(new Parameter("Primary Bar - Start Hook Type", Model.Hook90.Id, BuiltInParameter.PATH_REINF_HOOK_TYPE_1, true));
            var area = Doc.Add(new AreaReinforcement());
            area.AddParameter(new Parameter("Hook Type TOP_DIR_1", Model.Hook90.Id, BuiltInParameter.REBAR_SYSTEM_HOOK_TYPE_TOP_DIR_1, true));
            // With every hook left null the calls complete without throwing and leave the preset
            // Hook90 value untouched.
            Path.SetHooks(W(path));
            Area.SetHooks(W(area));
            Assert.Equal(new[] { Model.Hook90.Id, Model.Hook90.Id }, new[] { P(W(path), "PATH_REINF_HOOK_TYPE_1"), P(W(area), "REBAR_SYSTEM_HOOK_TYPE_TOP_DIR_1") }.Select(p => p.AsElementId()));
        }

        [Fact]
        public void APathOnTheFrontFaceIsWrappedAsTheGraphsOwnElement()
        {
            // With defaults the path goes on face 0, and the returned wrapper is not marked
            // Revit-owned, unlike one made by W.
            DSElement path = Path.CreateByCurveAndShapeCode(W(Model.Wall), WallTop());
            Assert.Equal((0, false), (P(path, "PATH_REINF_FACE").AsInteger(), path.IsRevitOwned));
        }

        [Fact]
        public void FabricAreaLaysADefaultSheetWhereAskedAndLeavesItWhenRemoved()
        {
            // Direction along y, no sheet type, bottom location, minor passing stagger lap and a
            // cover offset of −20 mm.
            DSElement area = Fabric.Create(W(Model.Floor), Vector.ByCoordinates(0, 1, 0), null, "BottomOrInternal", "MinorPassingStagger", -20);
            var fabric = (FabricArea)area.InternalElement;
            Assert.Equal("Default Fabric Area", Doc.GetElement(fabric.TypeId).Name);
            Assert.Equal(Model.Floor.Id, fabric.HostId);
            Assert.Equal(FabricLocation.BottomOrInternal, fabric.FabricLocation);
            Assert.Equal(FabricLapSplicePosition.MinorPassingStagger, fabric.LapSplicePosition);
            Assert.Equal(-20, Math.Round(fabric.CoverOffset * 304.8, 6));
            // Exactly one sheet is laid, of the default sheet type, and it records the area as its
            // owner.
            var sheet = (FabricSheet)Doc.GetElement(fabric.GetFabricSheetElementIds().Single());
            Assert.Equal("Default Fabric Sheet", Doc.GetElement(sheet.TypeId).Name);
            Assert.Equal(fabric.Id, sheet.FabricAreaOwnerId);

            // Removal deletes the area but keeps the same sheet element, now with no owner.
            var left = Fabric.RemoveFabricReinforcementSystem(area);
            Assert.Null(Doc.GetElement(fabric.Id));
            Assert.Same(sheet, left.Single().InternalElement);
            Assert.Same(sheet, Doc.GetElement(sheet.Id));
            Assert.Equal(ElementId.InvalidElementId, sheet.FabricAreaOwnerId);
        }

        [Fact]
        public void EachReinforcementKeepsItsSolidAndUnobscuredSettingPerView()
        {
            DSElement rebar = Rebar.Create.FromCurve(WallTop()[0], "Standard", W(Model.Bar12), null, null, "Left", "Left", W(Model.Wall), Vector.ByCoordinates(0, 1, 0));
            DSElement area = Area.CreateBasedOnHost(W(Model.Floor), Vector.ByCoordinates(1, 0, 0), true, W(Model.Bar12));
            DSElement path = Path.CreateByCurveAndShapeCode(W(Model.Wall), WallTop(), true, true, true, W(Model.Bar12));
            DSElement fabric = Fabric.Create(W(Model.Floor), Vector.ByCoordinates(1, 0, 0));
            // Captured before the views are set so the owned sheet can be checked once the
            // fabric-area call has run.
            var fabricSheet = (FabricSheet)Doc.GetElement(((FabricArea)fabric.InternalElement).GetFabricSheetElementIds().Single());
            // A second fabric area is created and removed at once, leaving a sheet with no owner
            // to test the sheet node on its own.
            DSElement sheet = Fabric.RemoveFabricReinforcementSystem(Fabric.Create(W(Model.Floor), Vector.ByCoordinates(1, 0, 0))).Single();

            // The rebar node hands back the very wrapper it was given; the other nodes are
            // compared through their underlying elements.
            Assert.Same(rebar, Rebar.Create.SetSolidInView(rebar, View3D));
            Assert.Same(rebar, Rebar.Create.SetUnobscuredInView(rebar, Plan));
            Assert.Same(area.InternalElement, Area.SetSolidInView(area, View3D).InternalElement);
            Area.SetUnobscuredInView(area, Plan);
            Assert.Same(path.InternalElement, Path.SetSolidInView(path, View3D).InternalElement);
            Path.SetUnobscuredInView(path, Plan);
            Assert.Same(sheet.InternalElement, Sheet.SetSolidInView(sheet, View3D).InternalElement);
            Sheet.SetUnobscuredInView(sheet, Plan);
            // Setting the fabric area is checked on its owned sheet, fabricSheet, in the
            // assertions below.
            Assert.Same(fabric.InternalElement, Fabric.SetSolidInView(fabric, View3D).InternalElement);
            Fabric.SetUnobscuredInView(fabric, Plan);

            var r = (Autodesk.Revit.DB.Structure.Rebar)rebar.InternalElement;
            var a = (AreaReinforcement)area.InternalElement;
            var p = (PathReinforcement)path.InternalElement;
            var s = (FabricSheet)sheet.InternalElement;
            Assert.Equal(new[] { true, true, true, true, true },
                new[] { r.IsSolidInView(Model.View3D), a.IsSolidInView(Model.View3D), p.IsSolidInView(Model.View3D), s.IsSolidInView(Model.View3D), fabricSheet.IsSolidInView(Model.View3D) });
            Assert.Equal(new[] { true, true, true, true, true },
                new[] { r.IsUnobscuredInView(Model.Plan), a.IsUnobscuredInView(Model.Plan), p.IsUnobscuredInView(Model.Plan), s.IsUnobscuredInView(Model.Plan), fabricSheet.IsUnobscuredInView(Model.Plan) });
            // Unobscured was set only in the plan, so the 3D view keeps its own setting.
            Assert.False(r.IsUnobscuredInView(Model.View3D));

            // Passing false switches the setting off again, for the rebar here and for the fabric
            // area's sheet below.
            Rebar.Create.SetUnobscuredInView(rebar, Plan, false);
            Fabric.SetSolidInView(fabric, View3D, false);
            Assert.False(r.IsUnobscuredInView(Model.Plan));
            Assert.False(fabricSheet.IsSolidInView(Model.View3D));
        }

        [Fact]
        public void AnInvalidPathShapeIsWarnedAndNotSet()
        {
            // The shape is added then deleted, so its wrapper points at an element no longer in
            // the document.
            var removed = Doc.Add(new RebarShape { Name = "Removed" });
            Doc.Delete(removed.Id);
            // The node logs a warning and leaves the primary shape parameter as an invalid id
            // rather than failing.
            DSElement path = Path.CreateByCurveAndShapeCode(W(Model.Wall), WallTop(), true, true, true, W(Model.Bar12), W(removed));
            Assert.Equal(new[] { "Please use valid rebar shape." }, Warnings);
            Assert.Equal(ElementId.InvalidElementId, P(path, "PATH_REINF_SHAPE_1").AsElementId());
        }

        [Fact]
        public void AnUnknownFabricLocationCreatesNothingAndAnUnknownLapSplicePositionTakesAligned()
        {
            // "Top" is not a fabric location name, so the node returns null and no fabric area is
            // made.
            Assert.Null(Fabric.Create(W(Model.Floor), Vector.ByCoordinates(1, 0, 0), null, "Top"));
            Assert.Empty(Doc.Elements.OfType<FabricArea>());
            // An unrecognised lap splice name still creates the area, with Aligned used instead.
            var fabric = (FabricArea)Fabric.Create(W(Model.Floor), Vector.ByCoordinates(1, 0, 0), null, "TopOrExternal", "Staggered").InternalElement;
            Assert.Equal(FabricLapSplicePosition.Aligned, fabric.LapSplicePosition);
            // Both warnings appear in call order, the location one from the earlier failed call.
            Assert.Equal(new[] { "Invalid location parameter.", "Invalid lapSplicePosition parameter." }, Warnings);
        }

        [Fact]
        public void ANullViewOrElementGivesNull()
        {
            // Valid elements are made first so that each call below fails only on the one null
            // argument it is given.
            DSElement area = Area.CreateBasedOnHost(W(Model.Floor), Vector.ByCoordinates(1, 0, 0));
            DSElement path = Path.CreateByCurveAndShapeCode(W(Model.Wall), WallTop());
            DSElement fabric = Fabric.Create(W(Model.Floor), Vector.ByCoordinates(1, 0, 0));
            DSElement sheet = W(Doc.GetElement(((FabricArea)fabric.InternalElement).GetFabricSheetElementIds().Single()));
            DSElement rebar = Rebar.Create.FromCurve(WallTop()[0], "Standard", W(Model.Bar12), null, null, "Left", "Left", W(Model.Wall), Vector.ByCoordinates(0, 1, 0));
            // Every view setter returns null for a null view, and for a null element in the rebar
            // and fabric calls.
            Assert.All(new[]
            {
                Rebar.Create.SetSolidInView(rebar, null), Rebar.Create.SetUnobscuredInView(null, Plan),
                Area.SetSolidInView(area, null), Area.SetUnobscuredInView(area, null),
                Path.SetSolidInView(path, null), Path.SetUnobscuredInView(path, null),
                Sheet.SetSolidInView(sheet, null), Sheet.SetUnobscuredInView(sheet, null),
                Fabric.SetSolidInView(fabric, null), Fabric.SetUnobscuredInView(fabric, null),
                Fabric.SetSolidInView(null, View3D),
            }, Assert.Null);
        }
    }
}
