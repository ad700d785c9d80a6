// Stand-in for the Revit reinforcement API (Autodesk.Revit.DB.Structure: rebar, its shape-driven
// layout, area, path and fabric reinforcement), written for this project's callers. It is not
// Revit's code: each create call adds a plain element that carries the parameters the callers set
// and read back; lengths are in feet, angles in radians.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>
    /// Stands in for the Revit structural reinforcement API so callers can be built and run without
    /// Revit. Each create call only adds a plain element to the document. The element records the
    /// hosts, types, curves, layout and per-view settings the caller passes, for later calls to
    /// read back. No reinforcement geometry is generated, and the system removal calls put
    /// placeholder elements in the removed element's place.
    /// </summary>
    public enum RebarStyle { Standard, StirrupTie }

    public enum RebarHookOrientation { Left, Right }

    public enum RebarLayoutRule { Single, FixedNumber, MaximumSpacing, NumberWithSpacing, MinimumClearSpacing }

    public enum DistributionType { UniformSpacing, VaryingLength }

    public enum MultiplanarOption { IncludeOnlyPlanarCurves, IncludeAllMultiplanarCurves }

    public enum RebarFreeFormValidationResult { Success, Failure }

    public enum FabricLocation { TopOrExternal, BottomOrInternal }

    public enum FabricLapSplicePosition { Aligned, MajorHalfwayStagger, MajorPassingStagger, MinorHalfwayStagger, MinorPassingStagger }

    public class RebarBarType : ElementType
    {
        /// <summary>The bar diameter in feet.</summary>
        public double BarDiameter { get; set; }

        public static ElementId CreateDefaultRebarBarType(Document doc) =>
            Defaults.Create(doc, ElementTypeGroup.RebarBarType, new RebarBarType { Name = "Default Bar", BarDiameter = 10 / 304.8 });
    }

    public class RebarHookType : ElementType { }

    public class RebarShape : ElementType { }

    public class EndTreatmentType : ElementType { }

    public class AreaReinforcementType : ElementType
    {
        public static ElementId CreateDefaultAreaReinforcementType(Document doc) =>
            Defaults.Create(doc, ElementTypeGroup.AreaReinforcementType, new AreaReinforcementType { Name = "Default Area Reinforcement" });
    }

    public class PathReinforcementType : ElementType
    {
        public static ElementId CreateDefaultPathReinforcementType(Document doc) =>
            Defaults.Create(doc, ElementTypeGroup.PathReinforcementType, new PathReinforcementType { Name = "Default Path Reinforcement" });
    }

    public class FabricAreaType : ElementType
    {
        public static ElementId CreateDefaultFabricAreaType(Document doc) =>
            Defaults.Create(doc, ElementTypeGroup.FabricAreaType, new FabricAreaType { Name = "Default Fabric Area" });
    }

    public class FabricSheetType : ElementType
    {
        public static ElementId CreateDefaultFabricSheetType(Document doc) =>
            Defaults.Create(doc, ElementTypeGroup.FabricSheetType, new FabricSheetType { Name = "Default Fabric Sheet" });
    }

    internal static class Defaults
    {
        /// <summary>Like every change to the model, a new type needs an open transaction.</summary>
        internal static ElementId Create(Document doc, ElementTypeGroup group, ElementType type)
        {
            if (!doc.IsModifiable) throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
            doc.Add(type);
            doc.SetDefaultElementTypeId(group, type.Id);
            return type.Id;
        }

        internal static T Required<T>(T value, string name) where T : class =>
            value ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException($"A non-optional argument was NULL: {name}");

        /// <summary>Area and fabric reinforcement are hosted by floors and walls only.</summary>
        internal static Element FloorOrWall(Element host)
        {
            BuiltInCategory? c = Required(host, "host").Category?.BuiltInCategory;
            if (c != BuiltInCategory.OST_Floors && c != BuiltInCategory.OST_Walls)
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("The host must be a floor or a wall.");
            return host;
        }

        /// <summary>The bars that stand in a removed system's place: one per bar type, in its host.</summary>
        internal static IEnumerable<ElementId> Replace(Document doc, Element system, ElementId hostId, IEnumerable<ElementId> barTypeIds)
        {
            // Each bar type id gives one rebar with no curves and a zero normal, so the ids
            // returned after a system is removed carry the bar types but no bar geometry. Revit
            // instead converts the system into rebar following its layout.
            var ids = barTypeIds.Where(id => doc.GetElement(id) is RebarBarType).Select(id =>
                Rebar.Make(doc, (RebarBarType)doc.GetElement(id), doc.GetElement(hostId), XYZ.Zero, new List<Curve>(), null, null, null).Id).ToList();
            doc.Delete(system.Id);
            return ids;
        }
    }

    /// <summary>The views in which an element is shown solid or unobscured.</summary>
    internal class ViewSettings
    {
        private readonly HashSet<ElementId> solid = new HashSet<ElementId>(), unobscured = new HashSet<ElementId>();

        private static void Set(HashSet<ElementId> set, View view, bool on)
        {
            Defaults.Required(view, "view");
            if (on) set.Add(view.Id); else set.Remove(view.Id);
        }

        internal void SetSolid(View3D view, bool on) => Set(solid, view, on);
        internal void SetUnobscured(View view, bool on) => Set(unobscured, view, on);
        internal bool IsSolid(View3D view) => solid.Contains(view.Id);
        internal bool IsUnobscured(View view) => unobscured.Contains(view.Id);
    }

    public class Rebar : Element
    {
        private readonly ViewSettings views = new ViewSettings();
        private readonly RebarHookOrientation[] hookOrientations = new RebarHookOrientation[2];
        private readonly double[] hookRotations = new double[2];
        private readonly ElementId[] endTreatments = { ElementId.InvalidElementId, ElementId.InvalidElementId };
        private IList<Curve> curves;
        private IList<IList<Curve>> freeFormSets;
        private ElementId hostId;
        private bool hookLengthOverride;

        public XYZ Normal { get; private set; }
        public RebarStyle Style => (RebarStyle)get_Parameter(BuiltInParameter.REBAR_ELEM_HOOK_STYLE).AsInteger();
        public int NumberOfBarPositions { get; internal set; } = 1;
        public double ArrayLength { get; internal set; }
        public bool BarsOnNormalSide { get; internal set; } = true;
        public DistributionType DistributionType { get; set; }

        internal static Rebar Make(Document doc, RebarBarType barType, Element host, XYZ norm, IList<Curve> curves,
            RebarHookType startHook, RebarHookType endHook, RebarShape shape)
        {
            var rebar = new Rebar { Category = doc.Settings.Categories[BuiltInCategory.OST_Rebar], TypeId = Defaults.Required(barType, "barType").Id };
            rebar.hostId = Defaults.Required(host, "host").Id;
            rebar.Normal = norm;
            rebar.curves = curves.ToList();
            rebar.AddParameter(new Parameter("Bar Diameter", barType.BarDiameter, BuiltInParameter.REBAR_ELEM_BAR_DIAMETER, true));
            rebar.AddParameter(new Parameter("Layout Rule", (int)RebarLayoutRule.Single, BuiltInParameter.REBAR_ELEM_LAYOUT_RULE, false, "Single"));
            rebar.AddParameter(new Parameter("Style", (int)RebarStyle.Standard, BuiltInParameter.REBAR_ELEM_HOOK_STYLE, true, "Standard"));
            rebar.AddParameter(new Parameter("Type", barType.Id, BuiltInParameter.REBAR_BAR_TYPE, true));
            rebar.AddParameter(new Parameter("Start Hook", startHook?.Id ?? ElementId.InvalidElementId, BuiltInParameter.REBAR_HOOK_TYPE_AT_START));
            rebar.AddParameter(new Parameter("End Hook", endHook?.Id ?? ElementId.InvalidElementId, BuiltInParameter.REBAR_HOOK_TYPE_AT_END));
            rebar.AddParameter(new Parameter("Shape", shape?.Id ?? ElementId.InvalidElementId, BuiltInParameter.REBAR_SHAPE));
            return doc.Add(rebar);
        }

        private static Rebar Make(Document doc, RebarStyle style, RebarShape shape, RebarBarType barType, RebarHookType startHook, RebarHookType endHook,
            Element host, XYZ norm, IList<Curve> curves, RebarHookOrientation startHookOrient, RebarHookOrientation endHookOrient)
        {
            if (Defaults.Required(curves, "curves").Count == 0 || curves.Any(c => c == null))
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("The curves must form a valid, non-empty rebar path.");
            if (Defaults.Required(norm, "norm").GetLength() < 1e-9)
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("The normal must not be a zero vector.");
            Rebar rebar = Make(doc, barType, host, norm.Normalize(), curves, startHook, endHook, shape);
            rebar.get_Parameter(BuiltInParameter.REBAR_ELEM_HOOK_STYLE).Store((int)style, style.ToString());
            rebar.hookOrientations[0] = startHookOrient;
            rebar.hookOrientations[1] = endHookOrient;
            return rebar;
        }

        /// <summary>The shape is the document's shape named after the segment count, made when there is none.</summary>
        public static Rebar CreateFromCurves(Document doc, RebarStyle style, RebarBarType barType, RebarHookType startHook, RebarHookType endHook,
            Element host, XYZ norm, IList<Curve> curves, RebarHookOrientation startHookOrient, RebarHookOrientation endHookOrient,
            bool useExistingShapeIfPossible, bool createNewShape)
        {
            string name = $"Shape {Defaults.Required(curves, "curves").Count:00}";
            var shape = doc.Elements.OfType<RebarShape>().FirstOrDefault(s => s.Name == name && useExistingShapeIfPossible)
                ?? (createNewShape ? doc.Add(new RebarShape { Name = name }) : null);
            return Make(doc, style, shape, barType, startHook, endHook, host, norm, curves, startHookOrient, endHookOrient);
        }

        public static Rebar CreateFromCurvesAndShape(Document doc, RebarShape rebarShape, RebarBarType barType, RebarHookType startHook, RebarHookType endHook,
            Element host, XYZ norm, IList<Curve> curves, RebarHookOrientation startHookOrient, RebarHookOrientation endHookOrient) =>
            Make(doc, RebarStyle.Standard, Defaults.Required(rebarShape, "rebarShape"), barType, startHook, endHook, host, norm, curves, startHookOrient, endHookOrient);

        /// <summary>Each curve set is one bar; a free-form rebar has no shape-driven accessor.</summary>
        public static Rebar CreateFreeForm(Document doc, RebarBarType barType, Element host, IList<IList<Curve>> curves, out RebarFreeFormValidationResult error)
        {
            if (Defaults.Required(curves, "curves").Count == 0 || curves.Any(set => set == null || set.Count == 0))
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("Each curve set must hold at least one curve.");
            Rebar rebar = Make(doc, barType, host, XYZ.Zero, curves[0], null, null, null);
            rebar.freeFormSets = curves.Select(set => (IList<Curve>)set.ToList()).ToList();
            rebar.NumberOfBarPositions = curves.Count;
            // The result is always Success in this stub and the curve sets are stored unchecked,
            // while Revit validates the curves and can report Failure.
            error = RebarFreeFormValidationResult.Success;
            return rebar;
        }

        public RebarShapeDrivenAccessor GetShapeDrivenAccessor()
        {
            if (freeFormSets != null) throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("This rebar is not shape driven.");
            return new RebarShapeDrivenAccessor(this);
        }

        public ElementId GetHostId() => hostId;

        private static int End(int end) =>
            end == 0 || end == 1 ? end : throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("end must be 0 or 1.");

        public RebarHookOrientation GetHookOrientation(int end) => hookOrientations[End(end)];

        public double GetHookRotationAngle(int end) => hookRotations[End(end)];

        public void SetHookRotationAngle(double angle, int end)
        {
            if (angle < 0 || angle >= 2 * Math.PI) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("The angle must be from 0 up to 2 pi.");
            hookRotations[End(end)] = angle;
        }

        public ElementId GetEndTreatmentTypeId(int end) => endTreatments[End(end)];

        public void SetEndTreatmentTypeId(int end, ElementId endTreatmentTypeId)
        {
            if (endTreatmentTypeId != ElementId.InvalidElementId && !(Document.GetElement(endTreatmentTypeId) is EndTreatmentType))
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("The id is not an end treatment type.");
            endTreatments[End(end)] = endTreatmentTypeId;
        }

        public void EnableHookLengthOverride(bool enable) { hookLengthOverride = enable; }

        public bool IsHookLengthOverrideEnabled() => hookLengthOverride;

        public void SetSolidInView(View3D view, bool solid) => views.SetSolid(view, solid);
        public bool IsSolidInView(View3D view) => views.IsSolid(view);
        public void SetUnobscuredInView(View view, bool unobscured) => views.SetUnobscured(view, unobscured);
        public bool IsUnobscuredInView(View view) => views.IsUnobscured(view);

        /// <summary>The curves of one bar of the set: a free-form bar's own curve set, else moved along the normal by its position in the layout.</summary>
        public IList<Curve> GetCenterlineCurves(bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius,
            MultiplanarOption multiplanarOption, int barPositionIndex)
        {
            if (barPositionIndex < 0 || barPositionIndex >= NumberOfBarPositions)
                throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("barPositionIndex is out of range.");
            if (freeFormSets != null) return freeFormSets[barPositionIndex].ToList();
            double step = NumberOfBarPositions > 1 ? ArrayLength / (NumberOfBarPositions - 1) : 0;
            XYZ move = Normal * (step * barPositionIndex * (BarsOnNormalSide ? 1 : -1));
            return curves.Select(c => c.Moved(move)).ToList();
        }
    }

    /// <summary>Lays out a shape-driven rebar set; spacings and lengths in feet.</summary>
    public class RebarShapeDrivenAccessor
    {
        private readonly Rebar rebar;
        internal RebarShapeDrivenAccessor(Rebar rebar) { this.rebar = rebar; }

        private void Layout(RebarLayoutRule rule, int number, double arrayLength, bool barsOnNormalSide)
        {
            rebar.NumberOfBarPositions = number;
            rebar.ArrayLength = arrayLength;
            rebar.BarsOnNormalSide = barsOnNormalSide;
            rebar.get_Parameter(BuiltInParameter.REBAR_ELEM_LAYOUT_RULE).Store((int)rule, rule.ToString());
        }

        private static void Positive(double value)
        {
            if (value <= 0) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("The value must be greater than 0.");
        }

        public void SetLayoutAsSingle() => Layout(RebarLayoutRule.Single, 1, 0, rebar.BarsOnNormalSide);

        /// <summary>
        /// includeFirstBar and includeLastBar are ignored by every layout call in this stub, so no
        /// end bar is ever left out. In Revit, passing false drops that end bar from the set.
        /// </summary>
        public void SetLayoutAsFixedNumber(int numberOfBarPositions, double arrayLength, bool barsOnNormalSide, bool includeFirstBar, bool includeLastBar)
        {
            Positive(numberOfBarPositions - 1);
            Positive(arrayLength);
            Layout(RebarLayoutRule.FixedNumber, numberOfBarPositions, arrayLength, barsOnNormalSide);
        }

        public void SetLayoutAsNumberWithSpacing(int numberOfBarPositions, double spacing, bool barsOnNormalSide, bool includeFirstBar, bool includeLastBar)
        {
            Positive(numberOfBarPositions);
            Positive(spacing);
            Layout(RebarLayoutRule.NumberWithSpacing, numberOfBarPositions, spacing * (numberOfBarPositions - 1), barsOnNormalSide);
        }

        public void SetLayoutAsMaximumSpacing(double spacing, double arrayLength, bool barsOnNormalSide, bool includeFirstBar, bool includeLastBar)
        {
            Positive(spacing);
            Positive(arrayLength);
            int number = (int)Math.Ceiling(arrayLength / spacing - 1e-9) + 1;
            Layout(RebarLayoutRule.MaximumSpacing, number, arrayLength, barsOnNormalSide);
        }

        /// <summary>The clear spacing is between bar faces, so the centre spacing adds one bar diameter.</summary>
        public void SetLayoutAsMinimumClearSpacing(double spacing, double arrayLength, bool barsOnNormalSide, bool includeFirstBar, bool includeLastBar)
        {
            Positive(spacing);
            Positive(arrayLength);
            double centres = spacing + rebar.get_Parameter(BuiltInParameter.REBAR_ELEM_BAR_DIAMETER).AsDouble();
            int number = (int)Math.Floor(arrayLength / centres + 1e-9) + 1;
            Layout(RebarLayoutRule.MinimumClearSpacing, number, centres * (number - 1), barsOnNormalSide);
        }

        public void SetRebarShapeId(ElementId rebarShapeId)
        {
            if (!(rebar.Document.GetElement(rebarShapeId) is RebarShape))
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("The id is not a rebar shape.");
            rebar.get_Parameter(BuiltInParameter.REBAR_SHAPE).Set(rebarShapeId);
        }
    }

    public class AreaReinforcement : Element
    {
        private readonly ViewSettings views = new ViewSettings();
        private static readonly string[] layers = { "TOP_DIR_1", "TOP_DIR_2", "BOTTOM_DIR_1", "BOTTOM_DIR_2" };

        public ElementId HostId { get; private set; }

        private static BuiltInParameter Layer(string prefix, string layer) => (BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), prefix + layer);

        /// <summary>
        /// majorDirection is ignored: this stub only records the parameters and lays out no bars,
        /// whereas Revit orients the layers by it over the host's area.
        /// </summary>
        public static AreaReinforcement Create(Document document, Element hostElement, XYZ majorDirection, ElementId areaReinforcementTypeId, ElementId rebarBarTypeId, ElementId rebarHookTypeId)
        {
            var area = new AreaReinforcement
            {
                Category = document.Settings.Categories[BuiltInCategory.OST_AreaRein], TypeId = areaReinforcementTypeId,
                HostId = Defaults.FloorOrWall(hostElement).Id,
            };
            area.AddParameter(new Parameter("Layout Rule", 3, BuiltInParameter.REBAR_SYSTEM_LAYOUT_RULE));
            foreach (string layer in layers)
            {
                area.AddParameter(new Parameter("Active " + layer, 1, Layer("REBAR_SYSTEM_ACTIVE_", layer)));
                area.AddParameter(new Parameter("Bar Type " + layer, rebarBarTypeId, Layer("REBAR_SYSTEM_BAR_TYPE_", layer)));
                area.AddParameter(new Parameter("Spacing " + layer, 1.0, Layer("REBAR_SYSTEM_SPACING_", layer)));
                area.AddParameter(new Parameter("Number Of Lines " + layer, 0, Layer("REBAR_SYSTEM_NUMBER_OF_LINES_", layer)));
                area.AddParameter(new Parameter("Hook Type " + layer, rebarHookTypeId, Layer("REBAR_SYSTEM_HOOK_TYPE_", layer)));
                area.AddParameter(new Parameter("Hook Orientation " + layer, 0, Layer("REBAR_SYSTEM_HOOK_ORIENT_", layer)));
            }
            return document.Add(area);
        }

        /// <summary>Removes the system; a bar set of each active layer's bar type stands in its place.</summary>
        public static IEnumerable<ElementId> RemoveAreaReinforcementSystem(Document doc, AreaReinforcement areaReinforcement) =>
            Defaults.Replace(doc, areaReinforcement, areaReinforcement.HostId, layers
                .Where(l => areaReinforcement.get_Parameter(Layer("REBAR_SYSTEM_ACTIVE_", l)).AsInteger() == 1)
                .Select(l => areaReinforcement.get_Parameter(Layer("REBAR_SYSTEM_BAR_TYPE_", l)).AsElementId()));

        public void SetSolidInView(View3D view, bool solid) => views.SetSolid(view, solid);
        public bool IsSolidInView(View3D view) => views.IsSolid(view);
        public void SetUnobscuredInView(View view, bool unobscured) => views.SetUnobscured(view, unobscured);
        public bool IsUnobscuredInView(View view) => views.IsUnobscured(view);
    }

    public class PathReinforcement : Element
    {
        private readonly ViewSettings views = new ViewSettings();

        public IList<Curve> Curves { get; private set; }
        public ElementId HostId { get; private set; }

        /// <summary>
        /// flip is ignored in this stub, so which side of the path the bars lie on is not recorded.
        /// Revit uses flip to place the bars on the other side of the path.
        /// </summary>
        public static PathReinforcement Create(Document document, Element hostElement, IList<Curve> curveArray, bool flip,
            ElementId pathReinforcementTypeId, ElementId rebarBarTypeId, ElementId startHookTypeId, ElementId endHookTypeId)
        {
            if (Defaults.Required(curveArray, "curveArray").Count == 0 || curveArray.Any(c => c == null))
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("The path curves must be valid and non-empty.");
            var path = new PathReinforcement
            {
                Category = document.Settings.Categories[BuiltInCategory.OST_PathRein], TypeId = pathReinforcementTypeId,
                HostId = Defaults.Required(hostElement, "hostElement").Id, Curves = curveArray.ToList(),
            };
            path.AddParameter(new Parameter("Layout Rule", 3, BuiltInParameter.REBAR_ELEM_LAYOUT_RULE));
            path.AddParameter(new Parameter("Face", 0, BuiltInParameter.PATH_REINF_FACE));
            path.AddParameter(new Parameter("Primary Bar - Type", rebarBarTypeId, BuiltInParameter.PATH_REINF_BAR_TYPE_1));
            path.AddParameter(new Parameter("Alternating Bar - Type", rebarBarTypeId, BuiltInParameter.PATH_REINF_BAR_TYPE_2));
            path.AddParameter(new Parameter("Primary Bar - Shape", ElementId.InvalidElementId, BuiltInParameter.PATH_REINF_SHAPE_1));
            path.AddParameter(new Parameter("Alternating Bar - Shape", ElementId.InvalidElementId, BuiltInParameter.PATH_REINF_SHAPE_2));
            path.AddParameter(new Parameter("Bar Spacing", 1.0, BuiltInParameter.PATH_REINF_SPACING));
            path.AddParameter(new Parameter("Primary Bar - Length", 2.0, BuiltInParameter.PATH_REINF_LENGTH_1));
            path.AddParameter(new Parameter("Alternating Bar - Length", 2.0, BuiltInParameter.PATH_REINF_LENGTH_2));
            path.AddParameter(new Parameter("Number of Bars", 1, BuiltInParameter.PATH_REINF_NUMBER_OF_BARS));
            path.AddParameter(new Parameter("Alternating Bars", 0, BuiltInParameter.PATH_REINF_ALTERNATING));
            path.AddParameter(new Parameter("Alternating Bar - Offset", 0.0, BuiltInParameter.PATH_REINF_ALT_OFFSET));
            path.AddParameter(new Parameter("Primary Bar - Start Hook Type", startHookTypeId, BuiltInParameter.PATH_REINF_HOOK_TYPE_1));
            path.AddParameter(new Parameter("Primary Bar - End Hook Type", endHookTypeId, BuiltInParameter.PATH_REINF_END_HOOK_TYPE_1));
            path.AddParameter(new Parameter("Alternating Bar - Start Hook Type", startHookTypeId, BuiltInParameter.PATH_REINF_HOOK_TYPE_2));
            path.AddParameter(new Parameter("Alternating Bar - End Hook Type", endHookTypeId, BuiltInParameter.PATH_REINF_END_HOOK_TYPE_2));
            return document.Add(path);
        }

        public static bool IsValidRebarShapeId(Document aDoc, ElementId shapeId) => aDoc.GetElement(shapeId) is RebarShape;

        /// <summary>Removes the system; the primary bars, and the alternating bars when on, stand in its place.</summary>
        public static IEnumerable<ElementId> RemovePathReinforcementSystem(Document doc, PathReinforcement pathReinforcement)
        {
            var barTypes = new List<ElementId> { pathReinforcement.get_Parameter(BuiltInParameter.PATH_REINF_BAR_TYPE_1).AsElementId() };
            if (pathReinforcement.get_Parameter(BuiltInParameter.PATH_REINF_ALTERNATING).AsInteger() == 1)
                barTypes.Add(pathReinforcement.get_Parameter(BuiltInParameter.PATH_REINF_BAR_TYPE_2).AsElementId());
            return Defaults.Replace(doc, pathReinforcement, pathReinforcement.HostId, barTypes);
        }

        public void SetSolidInView(View3D view, bool solid) => views.SetSolid(view, solid);
        public bool IsSolidInView(View3D view) => views.IsSolid(view);
        public void SetUnobscuredInView(View view, bool unobscured) => views.SetUnobscured(view, unobscured);
        public bool IsUnobscuredInView(View view) => views.IsUnobscured(view);
    }

    public class FabricArea : Element
    {
        private readonly List<ElementId> sheets = new List<ElementId>();

        public ElementId HostId { get; private set; }
        public FabricLocation FabricLocation { get; set; }
        public FabricLapSplicePosition LapSplicePosition { get; set; }

        /// <summary>In feet, positive or negative.</summary>
        public double CoverOffset { get; set; }

        /// <summary>The area is laid with one sheet of the given type.</summary>
        public static FabricArea Create(Document document, Element hostElement, XYZ majorDirection, ElementId fabricAreaTypeId, ElementId fabricSheetTypeId)
        {
            if (!(document.GetElement(fabricSheetTypeId) is FabricSheetType))
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("fabricSheetTypeId is not a fabric sheet type.");
            var area = document.Add(new FabricArea
            {
                Category = document.Settings.Categories[BuiltInCategory.OST_FabricAreas], TypeId = fabricAreaTypeId,
                HostId = Defaults.FloorOrWall(hostElement).Id,
            });
            var sheet = document.Add(new FabricSheet { Category = document.Settings.Categories[BuiltInCategory.OST_FabricReinforcement], TypeId = fabricSheetTypeId });
            sheet.FabricAreaOwnerId = area.Id;
            area.sheets.Add(sheet.Id);
            return area;
        }

        public ICollection<ElementId> GetFabricSheetElementIds() => sheets.ToList();

        /// <summary>Removes the area; its sheets remain as single sheets.</summary>
        public static IEnumerable<ElementId> RemoveFabricReinforcementSystem(Document doc, FabricArea fabricArea)
        {
            foreach (ElementId id in fabricArea.sheets) ((FabricSheet)doc.GetElement(id)).FabricAreaOwnerId = ElementId.InvalidElementId;
            doc.Delete(fabricArea.Id);
            return fabricArea.sheets.ToList();
        }
    }

    public class FabricSheet : Element
    {
        private readonly ViewSettings views = new ViewSettings();

        public ElementId FabricAreaOwnerId { get; internal set; } = ElementId.InvalidElementId;

        public void SetSolidInView(View3D view, bool solid) => views.SetSolid(view, solid);
        public bool IsSolidInView(View3D view) => views.IsSolid(view);
        public void SetUnobscuredInView(View view, bool unobscured) => views.SetUnobscured(view, unobscured);
        public bool IsUnobscuredInView(View view) => views.IsUnobscured(view);
    }
}
