/*
 * Exercises the rebar nodes against the session's wall, beam and bar types. The nodes covered
 * create bars from curves, shapes or free-form curve sets, set layouts, design opening and stirrup
 * bar curves, read properties, covers and hosts, and set hooks and end treatments. WallBar is the
 * shared starting bar, which the layout and hook tests then change in place. Bad input comes back
 * as null, 0 or -1 plus a message in Warnings, while running under an unsupported Revit year
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Revit.Elements;
using StructuralDesign.Rebar;
using Xunit;
using static StructuralDesign.Rebar.Properties;
using Curve = Autodesk.DesignScript.Geometry.Curve;
using DSElement = Revit.Elements.Element;
using Line = Autodesk.DesignScript.Geometry.Line;
using ModelGeometry = StructuralDesign.Model.Opening.Geometry;
using Plane = Autodesk.DesignScript.Geometry.Plane;
using Point = Autodesk.DesignScript.Geometry.Point;
using RevitRebar = Autodesk.Revit.DB.Structure.Rebar;
using Surface = Autodesk.DesignScript.Geometry.Surface;

namespace StructuralDesign.Tests
{
    public class RebarTests : Session
    {
        private static Point P(double x, double y, double z) => Point.ByCoordinates(x, y, z);
        private static Vector V(double x, double y, double z) => Vector.ByCoordinates(x, y, z);
        private static DSElement Ds(Autodesk.Revit.DB.Element e) => e.ToDSType(true);
        /// <summary>
        /// Each access wraps the model's 12 bar type anew; Wall and Beam below do the same for
        /// their hosts.
        /// </summary>
        private DSElement Bar12 => Ds(Model.Bar12);
        private DSElement Wall => Ds(Model.Wall);
        private DSElement Beam => Ds(Model.Beam);
        /// <summary>
        /// Rounds to two decimals so millimetre and derived values compare without float noise.
        /// </summary>
        private static double R(double value) => Math.Round(value, 2);
        private static string Show(Point p) => $"{R(p.X)} {R(p.Y)} {R(p.Z)}";
        private static Line L(Point a, Point b) => Line.ByStartPointEndPoint(a, b);

        /// <summary>
        /// By default a 1000 mm straight bar at Y -50 in the wall, with the standard style, no
        /// hooks, both orientations Left and a +Y normal. The argument order is curve, style, bar
        /// type, start hook, end hook, start and end orientation, host and normal.
        /// </summary>
        private DSElement WallBar(Curve curve = null, Vector normal = null) =>
            Create.FromCurve(curve ?? L(P(500, -50, 500), P(1500, -50, 500)), "Standard", Bar12, null, null, "Left", "Left", Wall, normal ?? V(0, 1, 0));

        /// <summary>
        /// The cast throws if the element is not a Revit rebar.
        /// </summary>
        private static RevitRebar Internal(DSElement rebar) => (RevitRebar)rebar.InternalElement;
        private static string Name(object element) => ((DSElement)element).InternalElement.Name;
        /// <summary>
        /// Reads the layout rule as its display string, such as "FixedNumber", for comparison with
        /// the node name.
        /// </summary>
        private static string Rule(DSElement rebar) => Internal(rebar).get_Parameter(BuiltInParameter.REBAR_ELEM_LAYOUT_RULE).AsValueString();

        /// <summary>
        /// Each cover value is rounded, while null stays null; a non-null value that is not a
        /// double makes the cast throw.
        /// </summary>
        private static IEnumerable<object> Covers(Autodesk.Revit.DB.Element host) =>
            RebarHostCover(Ds(host)).Values.Select(v => v == null ? null : (object)R((double)v));

        [Fact]
        public void RebarFromCurvesCarriesItsBarTypeHooksShapeAndHost()
        {
            DSElement hook = Ds(Model.Hook90), shape = Ds(Model.Shape), bar10 = Ds(Model.Bar10);
            // A stirrup bar on the beam with a 90° hook only at the start and orientations Right
            // and Left.
            var rebar = Create.FromCurve(L(P(0, 1524, 2600), P(6000, 1524, 2600)), "StirrupTie", Bar12, hook, null, "Right", "Left", Beam, V(0, 0, 1));
            var props = RebarProperties(rebar);
            Assert.Equal(RebarStyle.StirrupTie, Internal(rebar).Style);
            Assert.Equal(12, R(RebarDiameter(rebar)));
            Assert.Equal("StirrupTie", props["Rebar Style"]);
            Assert.Equal(("12M", "Standard - 90 deg."), (Name(props["Rebar Bar Type"]), Name(props["Rebar Hook Type At Start"])));
            Assert.Null(props["Rebar Hook Type At End"]);
            Assert.Equal((RebarHookOrientation.Right, RebarHookOrientation.Left), (props["Rebar Hook Orientation At Start"], props["Rebar Hook Orientation At End"]));
            // With no shape given, creation chooses "Shape 01" by itself.
            Assert.Equal("Shape 01", Name(props["Rebar Shape"]));
            Assert.Equal(Model.Beam.Id, RebarHostElement(rebar).InternalElement.Id);

            // SetRebarShapeId replaces that shape, here with M_00.
            Create.SetRebarShapeId(rebar, shape);
            Assert.Equal("M_00", Name(RebarProperties(rebar)["Rebar Shape"]));

            // The three lines form a U in the plane X = 0: down 300 to Z 2600, across 200 in Y,
            // and up 300 again.
            var u = new List<Curve> { L(P(0, 1424, 2900), P(0, 1424, 2600)), L(P(0, 1424, 2600), P(0, 1624, 2600)), L(P(0, 1624, 2600), P(0, 1624, 2900)) };
            var fromCurves = Create.FromCurves(u, "Standard", bar10, null, null, "Left", "Left", Beam, V(1, 0, 0));
            props = RebarProperties(fromCurves);
            // Creating from the U picks the shape "Shape 03" on its own and keeps the 10M bar
            // type.
            Assert.Equal(("Shape 03", "10M"), (Name(props["Rebar Shape"]), Name(props["Rebar Bar Type"])));

            var shaped = Create.FromCurvesAndShape(u[1], shape, bar10, null, hook, "Left", "Right", Beam, V(1, 0, 0));
            props = RebarProperties(shaped);
            Assert.Equal(("M_00", "Standard - 90 deg."), (Name(props["Rebar Shape"]), Name(props["Rebar Hook Type At End"])));

            // Two curve sets give two bar positions. The second set is the U moved 200 along X, so
            // its third curve ends at (200, 1624, 2900).
            var free = Create.FreeFormRebar(Bar12, Beam, new List<IList<Curve>> { u, u.Select(c => (Curve)c.Translate(V(1, 0, 0), 200)).ToList() });
            Assert.Equal((2, "200 1624 2900"), (Internal(free).NumberOfBarPositions, Show(RebarCenterlineCurves(free, barPositionIndex: 1)[2].EndPoint)));
        }

        [Fact]
        public void LayoutNodesSetTheLayoutInMillimetres()
        {
            var rebar = WallBar();
            // The layout rule, the number of bars and where the last bar lies (the first is at y -50).
            (string, int, double) Laid(DSElement r)
            {
                // The last bar is the one at index n − 1.
                int n = Internal(r).NumberOfBarPositions;
                return (Rule(r), n, R(RebarCenterlineCurves(r, barPositionIndex: n - 1)[0].StartPoint.Y));
            }

            // Three bars 40 apart from Y -50 end at -50 + 2 × 40 = 30.
            Assert.Equal(("NumberWithSpacing", 3, 30.0), Laid(Layout.SetLayoutAsNumberWithSpacing(rebar, 3, 40)));
            // Five bars over an array length of 100, placed away from the normal side, run toward
            // -Y from -50 to -150.
            Assert.Equal(("FixedNumber", 5, -150.0), Laid(Layout.SetLayoutAsFixedNumber(rebar, 100, 5, barsOnNormalSide: false)));
            // A maximum spacing of 30 over 100 needs four gaps of 25, so five bars end at Y 50.
            Assert.Equal(("MaximumSpacing", 5, 50.0), Laid(Layout.SetLayoutAsMaximumSpacing(rebar, 30, 100)));
            // A clear spacing of 38 plus the 12 bar gives centres 50 apart, so 100 holds two gaps
            // and three bars, ending at Y 50.
            Assert.Equal(("MinimumClearSpacing", 3, 50.0), Laid(Layout.SetLayoutAsMinimumClearSpacing(rebar, 38, 100)));
            // A single bar stays at the original Y of -50.
            Assert.Equal(("Single", 1, -50.0), Laid(Layout.SetLayoutAsSingle(rebar)));

            // Passing true gives varying-length distribution, and the default gives uniform
            // spacing.
            Assert.Equal(DistributionType.VaryingLength, Internal(Layout.SetDistributionType(rebar, true)).DistributionType);
            Assert.Equal(DistributionType.UniformSpacing, Internal(Layout.SetDistributionType(rebar)).DistributionType);
        }

        [Fact]
        public void OpeningBarsSitAroundTheWindowAndTheDoor()
        {
            // The opening node returns the host plane, the opening's edge curves and corner
            // points, and the host's width.
            var window = ModelGeometry.WindowDoorOpeningCharacteristics(Ds(Model.Window));
            var plane = (Plane)window["Plane"];
            var straight = Designs.OpeningStraightRebarCurves((Curve[])window["Curves"], plane, (double)window["HostWidth"], 25, 100, "Windows", 12, 10);
            var curves = (Curve[])straight["Curves"];
            // The window's right edge is at x 3498 mm; a 12 bar in a 10 stirrup (table: 4.08 and 1.93) moves 41.01 into the wall.
            Assert.Equal("3539.01 42.92 814.4", Show(curves[0].StartPoint));
            // Each second layer lies at the opposite face: side bars at y ±42.92, horizontal bars (moved without exp) at y ±59.
            Assert.Equal(new[] { 85.84, 118, 85.84, 118 }, ((double[])straight["ArrayLength"]).Select(R));
            // The second layer's array runs toward -Y, to the opposite wall face.
            Assert.Equal(-1, ((Vector[])straight["Vector"])[1].Y);

            var diagonal = (Curve[])Designs.OpeningDiagonalRebarCurves((Point[])window["Points"], plane, 1000, 100, 25, 12, 12, "Windows")["Curves"];
            // The window gets four diagonal bars; the door below gets three straight and two
            // diagonal bars.
            Assert.Equal((4, "3880.8 50 1238.71"), (diagonal.Length, Show(diagonal[0].EndPoint)));

            var door = ModelGeometry.WindowDoorOpeningCharacteristics(Ds(Model.Door));
            var doorPlane = (Plane)door["Plane"];
            Assert.Equal(3, ((Curve[])Designs.OpeningStraightRebarCurves((Curve[])door["Curves"], doorPlane, 200, 25, 100, "Doors", 12, 10)["Curves"]).Length);
            Assert.Equal(2, ((Curve[])Designs.OpeningDiagonalRebarCurves((Point[])door["Points"], doorPlane, 1000, 100, 25, 12, 12, "Doors")["Curves"]).Length);

            var u = Designs.OpeningUShapeCurves(plane, 300, 200, 25, ((Curve[])window["Curves"])[0]);
            // The legs keep their 300, and the middle is 200 less two covers of 25, giving 150.
            Assert.Equal(new[] { 300.0, 150, 300 }, ((IList<Curve>)u["Curves"]).Select(c => R(c.Length)));
            Assert.Equal(1, ((Vector)u["Vector"]).Z);
            var stirrup = (IList<Curve>)Designs.OpeningStirrupShapeCurves(plane, 300, 200, 25, ((Curve[])window["Curves"])[0])["Curves"];
            Assert.Equal(new[] { 300.0, 150, 300, 150 }, stirrup.Select(c => R(c.Length)));
            // The stirrup adds a fourth 150 side and closes: its last curve ends where the first
            // begins.
            Assert.Equal(Show(stirrup[0].StartPoint), Show(stirrup[3].EndPoint));
        }

        [Fact]
        public void StirrupIsCentredOnTheBeamSection()
        {
            // The section is 300 x 500 mm about y 1524, z 2798; segments given in either order.
            var stirrup = Designs.StirrupShapeCurves(Beam.Faces[4], 400, 200);
            var corners = ((IList<Curve>)stirrup["Curves"]).Select(c => Show(c.StartPoint));
            Assert.Equal(new[] { "0 1424 2598", "0 1424 2998", "0 1624 2998", "0 1624 2598" }, corners);
            // The bar plane's vector runs along X, the beam's axis.
            Assert.Equal(1, ((Vector)stirrup["Vector"]).X);
        }

        [Fact]
        public void QueriesReadTheRebarAndItsHost()
        {
            var rebar = WallBar();
            // Wall and floor each report covers of 25, 25 and 40 mm.
            Assert.Equal(new object[] { 25.0, 25.0, 40.0 }, Covers(Model.Wall));
            Assert.Equal(new object[] { 25.0, 25.0, 40.0 }, Covers(Model.Floor));
            Assert.Equal(Model.Wall.Id, RebarHostElement(rebar).InternalElement.Id);
            // Two bars over an array length of 100 put the second one at Y -50 + 100 = 50.
            Assert.Equal("1500 50 500", Show(RebarCenterlineCurves(Layout.SetLayoutAsFixedNumber(rebar, 100, 2), barPositionIndex: 1)[0].EndPoint));

            // Reopening as imperial changes the units the nodes read and report; the bar is
            // rebuilt on Y 0.
            Open("2020", DisplayUnitSystem.IMPERIAL);
            rebar = WallBar(L(P(1, 0, 1), P(5, 0, 1)));
            // The metric covers reappear as the millimetre values divided by 25.4: 25 gives 0.98
            // and 40 gives 1.57. The 12 bar's diameter likewise gives 0.47.
            Assert.Equal(new object[] { 0.98, 0.98, 1.57 }, Covers(Model.Wall));
            Assert.Equal(0.47, R(RebarDiameter(rebar)));
            // A spacing of 6 puts the second bar at Y 0.5, so in this document the spacing input
            // and the returned geometry are in different units.
            Assert.Equal(0.5, R(RebarCenterlineCurves(Layout.SetLayoutAsNumberWithSpacing(rebar, 2, 6), barPositionIndex: 1)[0].StartPoint.Y));
        }

        [Fact]
        public void HookAnglesEndTreatmentsAndHookOverridesRoundTrip()
        {
            var rebar = WallBar();
            // Without an end index the angle goes to end 0.
            SetHookRotationAngle(rebar, 270, 1);
            SetHookRotationAngle(rebar, -45);
            // The -45 set at end 0 reads back as 315, wrapped into 0 to 360, while end 1 keeps its
            // 270.
            Assert.Equal((315.0, 270.0), (R(GetHookRotationAngle(rebar)), R(GetHookRotationAngle(rebar, 1))));

            Assert.Equal(Model.Coupler.Id, Internal(SetEndTreatment(rebar, Ds(Model.Coupler), 1)).GetEndTreatmentTypeId(1));
            // Passing null removes the coupler, leaving the invalid id at that end.
            Assert.Equal(ElementId.InvalidElementId, Internal(SetEndTreatment(rebar, null, 1)).GetEndTreatmentTypeId(1));

            Assert.False(IsHookLengthOverrideEnabled(rebar));
            // The enable node returns the rebar, so reads can be chained onto it; false turns the
            // override off again.
            Assert.True(IsHookLengthOverrideEnabled(EnableHookLengthOverride(rebar)));
            Assert.False(IsHookLengthOverrideEnabled(EnableHookLengthOverride(rebar, false)));
            Assert.Empty(Warnings);
        }

        [Fact]
        public void HookNodesRefuseAWrongEndANullOrANonRebar()
        {
            var rebar = WallBar();
            // Hook nodes refuse end 2 with a message, returning -1 for the read and null for the
            // sets.
            Assert.Equal(-1, GetHookRotationAngle(rebar, 2));
            Assert.Null(SetHookRotationAngle(rebar, 90, 2));
            Assert.Null(SetEndTreatment(rebar, Ds(Model.Coupler), 2));
            // The refused end treatment call did not touch end 0 either.
            Assert.Equal(ElementId.InvalidElementId, Internal(rebar).GetEndTreatmentTypeId(0));
            Assert.Equal(-1, GetHookRotationAngle(Wall));
            // A hook type passed as an end treatment type is refused with the not-a-rebar message.
            Assert.Null(SetEndTreatment(rebar, Ds(Model.Hook90)));
            Assert.False(IsHookLengthOverrideEnabled(null));
            Assert.Null(EnableHookLengthOverride(Wall));
            const string end = "rebarEnd must be 0 or 1.", notRebar = "Make sure your element is a rebar.";
            Assert.Equal(new[] { end, end, end, notRebar, notRebar, "Input parameters cannot be null.", notRebar }, Warnings);
        }

        [Fact]
        public void QueriesRefuseNonRebarsAndHostsWithoutCovers()
        {
            // A non-rebar reports a diameter of 0 with a warning instead of throwing.
            Assert.Equal(0, RebarDiameter(Wall));
            Assert.Null(RebarHostElement(null));
            // A host without cover parameters gives three nulls and one message.
            Assert.Equal(new object[] { null, null, null }, Covers(Model.SteelBeam));
            var pier = Doc.Add(new Autodesk.Revit.DB.Element { Name = "Pier" });
            // The cover is built in feet (40 / 304.8), Revit's internal length unit, and read back
            // as 40 mm.
            pier.AddParameter(new Parameter("Rebar Cover - Other Faces", RebarCoverType.Create(Doc, "Cover 40", 40 / 304.8).Id, BuiltInParameter.CLEAR_COVER_OTHER));
            // The two missing covers read as -1, and there are two missing-cover messages.
            Assert.Equal(new object[] { -1.0, -1.0, 40.0 }, Covers(pier));
            const string missing = "Make sure your host has all Rebar covers defined.";
            Assert.Equal(new[] { "Make sure your input is Revit rebar element.", "Input parameter is null.",
                "Make sure your input element can host rebar and has cover parameters.", missing, missing }, Warnings);
        }

        [Fact]
        public void CreationAndLayoutPassOverBadInputs()
        {
            var line = L(P(500, 0, 500), P(1500, 0, 500));
            Assert.Null(Create.FromCurve(null, "Standard", Bar12, null, null, "Left", "Left", Wall, V(0, 1, 0)));
            Assert.Null(Create.FromCurves(new List<Curve> { line, null }, "Standard", Bar12, null, null, "Left", "Left", Wall, V(0, 1, 0)));
            Assert.Null(Create.FromCurve(line, "Standard", Bar12, null, null, "Left", "Left", Wall, null));
            Assert.Null(Create.FromCurvesAndShape(line, null, Bar12, null, null, "Left", "Left", Wall, V(0, 1, 0)));
            Assert.Equal(new[] { "The curves must form a valid, non-empty rebar path.", "Object reference not set to an instance of an object.",
                "A non-optional argument was NULL: rebarShape" }, Warnings);
            // None of the refused creations leaves a rebar in the document.
            Assert.DoesNotContain(Doc.Elements, e => e is RevitRebar);

            var rebar = WallBar();
            // A fixed number of one bar, and an array length of zero, both still return the same
            // rebar. It ends with the Single rule.
            Assert.Same(rebar, Layout.SetLayoutAsFixedNumber(rebar, 100, 1));
            Assert.Same(rebar, Layout.SetLayoutAsFixedNumber(rebar, 0, 3));
            Assert.Equal("Single", Rule(rebar));
        }

        [Fact]
        public void StirrupOfANonRectangularFaceIsRefused()
        {
            // The second loft line has zero length, so the surface is a triangle with its apex at
            // Z 500.
            var triangle = Surface.ByLoft(new[] { L(P(0, 0, 0), P(300, 0, 0)), L(P(0, 0, 500), P(0, 0, 500)) });
            // The refusal comes through as a null Curves entry, not a null dictionary.
            Assert.Null(Designs.StirrupShapeCurves(triangle, 200, 400)["Curves"]);
            Assert.Equal(new[] { "Section of the selected element must be rectangular." }, Warnings);
        }

        [Fact]
        public void RebarRunsUpTo2023AndRefuses2024()
        {
            // Rebar creation works under 2023, while reopening as 2024 makes the same call throw
            // an Exception that names the year.
            Open("2023", DisplayUnitSystem.METRIC);
            Assert.NotNull(WallBar());
            Open("2024", DisplayUnitSystem.METRIC);
            Assert.Contains("2024", Assert.Throws<Exception>(() => WallBar()).Message);
        }
    }
}
