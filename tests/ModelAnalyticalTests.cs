/*
 * Tests for the structural nodes: analytical members and their physical links, hosted loads, load
 * cases and combinations, and the characteristics read from windows, doors and concrete beams.
 * Each test works on the Doc and Model that the Session base provides, and checks the stored Revit
 * elements through Doc rather than the returned wrappers. Open switches the session to another
 * document with the given version and unit system, so assertions made after it see that document's
 * units. Warnings collects the messages the nodes report, in call order, which is how failing
 * nodes that return null are told apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using Revit.Elements;
using StructuralDesign.Model;
using Xunit;
using DB = Autodesk.Revit.DB;
using S = Autodesk.Revit.DB.Structure;
using Member = StructuralDesign.Model.AnalyticalModel.AnalyticalMember;
using LoadNodes = StructuralDesign.Model.Load.Loads;
using CaseNodes = StructuralDesign.Model.LoadCombinations.Loads;
using Opening = StructuralDesign.Model.Opening.Geometry;

namespace StructuralDesign.Tests
{
    public class ModelAnalyticalTests : Session
    {
        /// <summary>
        /// Wraps a Revit element as a node element so it can be passed to the nodes under test.
        /// </summary>
        private static Element W(DB.Element e) => e.ToDSType(false);

        /// <summary>
        /// A straight line along X from the origin; the length is in millimetres in a metric
        /// document, so 6096 gives a stored curve ending at X = 20 feet.
        /// </summary>
        private static Line Span(double length) => Line.ByStartPointEndPoint(Point.ByCoordinates(0, 0, 0), Point.ByCoordinates(length, 0, 0));

        /// <summary>
        /// Reads the member back from Doc by id, so assertions see what was stored and not what the
        /// wrapper reports.
        /// </summary>
        private S.AnalyticalMember Stored(Element member) => (S.AnalyticalMember)Doc.GetElement(member.InternalElement.Id);

        /// <summary>
        /// Rounds to six decimals so unit-converted values compare exactly.
        /// </summary>
        private static double R(object v) => Math.Round((double)v, 6);

        /// <summary>
        /// Reads the cross-section rotation, the parameter AnalyticalMember.Create adds to every
        /// member.
        /// </summary>
        private static double Bend(DB.Element e) => e.get_Parameter(DB.BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE).AsDouble();

        /// <summary>
        /// Each call adds another load case named "Dead load" on the Dead nature.
        /// </summary>
        private Element DeadCase() => CaseNodes.LoadCase("Dead load", W(Model.Dead), "Dead");

        [Fact]
        public void AnalyticalMemberByCurveAndPropertiesCarriesRoleSectionRotationAndMaterial()
        {
            // 6096 mm divided by 304.8 gives the 20 feet asserted on the curve's end.
            var plain = Stored(Member.ByCurve(Span(6096)));
            Assert.Equal(DB.BuiltInCategory.OST_AnalyticalMember, plain.Category.BuiltInCategory);
            Assert.Equal(20, plain.GetCurve().GetEndPoint(1).X, 9);

            var member = Member.ByCurveAndProperties(Span(3048), S.AnalyticalStructuralRole.StructuralRoleBeam, (Material)W(Model.Concrete), W(Model.BeamType), 0.5);
            var stored = Stored(member);
            Assert.Equal((S.AnalyticalStructuralRole.StructuralRoleBeam, Model.Concrete.Id, Model.BeamType.Id, 0.5),
                (stored.StructuralRole, stored.MaterialId, stored.SectionTypeId, Bend(stored)));

            // A wall type is no section: the member keeps its beam type.
            Member.SetSectionType(member, W(Doc.GetElement(Model.Wall.GetTypeId())));
            // Role and rotation still change after the refused section type, so one bad value does
            // not stop the other setters.
            Member.SetStructuralRole(member, S.AnalyticalStructuralRole.StructuralRoleColumn);
            Member.SetRotation(member, 1.2);
            Assert.Equal((S.AnalyticalStructuralRole.StructuralRoleColumn, Model.BeamType.Id, 1.2), (stored.StructuralRole, stored.SectionTypeId, Bend(stored)));
        }

        [Fact]
        public void AnalyticalMemberFromBeamInheritsItsPropertiesAndIsLinkedBothWays()
        {
            // The beam's rotation becomes the member's cross-section rotation, 0.3 below.
            Model.Beam.get_Parameter(DB.BuiltInParameter.ROTATE_BY_CATEGORY).Set(0.3);
            var member = Member.ByElementLocationLine(W(Model.Beam));
            var stored = Stored(member);
            // The member follows the beam's location line, whose end is at (20, 5, 10).
            var end = stored.GetCurve().GetEndPoint(1);
            Assert.Equal((20.0, 5.0, 10.0), (R(end.X), R(end.Y), R(end.Z)));
            Assert.Equal((S.AnalyticalStructuralRole.StructuralRoleBeam, Model.Concrete.Id, Model.BeamType.Id, 0.3),
                (stored.StructuralRole, stored.MaterialId, stored.SectionTypeId, Bend(stored)));
            // The link is found from either side: beam to member here, member to beam on the next
            // line.
            Assert.Equal(stored.Id, Member.GetAssociatedElement(W(Model.Beam)).InternalElement.Id);
            Assert.Equal(Model.Beam.Id, AnalyticalToPhysicalAssociation.AssociatedElement(member).InternalElement.Id);

            // A member made from a bare curve has no partner until AssociateElement links it.
            var free = Member.ByCurve(Span(3048));
            Assert.Null(AnalyticalToPhysicalAssociation.AssociatedElement(free));
            Assert.True(Member.AssociateElement(free, W(Model.SteelBeam)));
            Assert.Equal(Model.SteelBeam.Id, Member.GetAssociatedElement(free).InternalElement.Id);
        }

        [Fact]
        public void LinksAreReusedReplacedOrRemovedAsAskedAndBelongToTheDocument()
        {
            // With false as the second argument the member keeps an unset role, as asserted below,
            // instead of taking the beam's properties.
            var member = Member.ByElementLocationLine(W(Model.Beam), false);
            Model.Beam.Location = new DB.LocationCurve(DB.Line.CreateBound(new DB.XYZ(0, 5, 12), new DB.XYZ(20, 5, 12)));
            // Calling again for the same beam reuses the linked member and moves it to the beam's
            // new line at Z = 12, so the document still holds a single member.
            Assert.Equal(member.InternalElement.Id, Member.ByElementLocationLine(W(Model.Beam), false, null).InternalElement.Id);
            Assert.Equal(12, Stored(member).GetCurve().GetEndPoint(0).Z, 9);
            Assert.Single(Doc.Elements.OfType<S.AnalyticalMember>());
            Assert.Equal(S.AnalyticalStructuralRole.StructuralRoleUnset, Stored(member).StructuralRole);

            // An existing link is kept unless the caller asks to edit it; the edit frees both old partners.
            var other = Member.ByCurve(Span(3048));
            // The steel beam is now taken, and member is already linked to the concrete beam.
            Member.AssociateElement(other, W(Model.SteelBeam));
            // Without the third argument an existing link is left alone and false comes back.
            Assert.False(Member.AssociateElement(member, W(Model.SteelBeam)));
            Assert.True(Member.AssociateElement(member, W(Model.SteelBeam), true));
            Assert.Null(Member.GetAssociatedElement(W(Model.Beam)));
            Assert.Null(Member.GetAssociatedElement(other));
            Assert.Equal(Model.SteelBeam.Id, Member.GetAssociatedElement(member).InternalElement.Id);

            // With false as the third argument the steel beam's link to member is dropped, as the
            // next assertion shows.
            Member.ByElementLocationLine(W(Model.SteelBeam), false, false);
            Assert.Null(Member.GetAssociatedElement(member));
            // A wall has no location line to follow, so no member is made.
            Assert.Null(Member.ByElementLocationLine(W(Model.Wall)));

            // The same beam id in a new document has no link yet, so a new member is made there.
            Member.ByElementLocationLine(W(Model.Beam));
            // The new document has none of the links made above.
            Open("2020", DB.DisplayUnitSystem.METRIC);
            Assert.Same(Doc, Member.ByElementLocationLine(W(Model.Beam)).InternalElement.Document);
        }

        [Fact]
        public void HostedLoadsCarryConvertedVectorsCaseOrientationAndSecondEnd()
        {
            var member = Member.ByCurve(Span(6096));
            var lc = DeadCase();
            // The strings choose the enum values by name: EndOrTop puts the load at the span's far
            // end, X = 20 feet.
            var point = (S.PointLoad)LoadNodes.HostedPointLoad(member, lc, Vector.ByCoordinates(0, 0, -10), Vector.ByCoordinates(2, 0, 0), "EndOrTop", "HostLocalCoordinateSystem").InternalElement;
            // In this metric document the force is divided by 0.3048 (-10 gives -32.808399) and
            // the moment by 0.3048 squared (2 gives 21.527821).
            Assert.Equal(-32.808399, point.ForceVector.Z, 6);
            Assert.Equal(21.527821, point.MomentVector.X, 6);
            Assert.Equal((lc.InternalElement.Id, S.LoadOrientTo.HostLocalCoordinateSystem, 20.0), (point.LoadCaseId, point.OrientTo, point.Point.X));

            // The two nulls leave both moments unset and "Project" with true sets the orientation
            // and projection.
            var line = LoadNodes.HostedLineLoad(member, lc, Vector.ByCoordinates(0, 0, -5), Vector.ByCoordinates(0, 0, -10), null, null, "Project", true);
            var lineLoad = (S.LineLoad)line.InternalElement;
            // Line load forces are stored as given in this metric document, unlike point loads
            // above.
            Assert.Equal((-5.0, -10.0, true), (lineLoad.ForceVector1.Z, lineLoad.ForceVector2.Z, lineLoad.IsProjected));
            Assert.False(LoadNodes.IsLineLoadUniform(line));
            // With only the first force given, both ends carry the same value, so the load is
            // uniform.
            Assert.True(LoadNodes.IsLineLoadUniform(LoadNodes.HostedLineLoad(member, lc)));

            // A bare analytical element is enough to host an area load.
            var panel = Doc.Add(new S.AnalyticalElement { Name = "Slab panel" });
            var area = LoadNodes.HostedAreaLoad(W(panel), lc, Vector.ByCoordinates(0, 0, -2), "Project", true);
            var areaLoad = (S.AreaLoad)area.InternalElement;
            // The area force is multiplied by 0.3048: -2 gives -0.6096.
            Assert.Equal((-0.6096, true, lc.InternalElement.Id), (R(areaLoad.ForceVector1.Z), areaLoad.IsProjected, areaLoad.LoadCaseId));
            Assert.True(LoadNodes.IsLoadHosted(area) && LoadNodes.IsLoadHosted(line));
        }

        [Fact]
        public void ImperialDocumentsScaleLineLoadsToo()
        {
            // An imperial document changes the conversion, so the values below differ from the
            // metric test.
            Open("2020", DB.DisplayUnitSystem.IMPERIAL);
            var member = Member.ByCurve(Span(20));
            var line = (S.LineLoad)LoadNodes.HostedLineLoad(member, DeadCase(), Vector.ByCoordinates(0, 0, -1)).InternalElement;
            var point = (S.PointLoad)LoadNodes.HostedPointLoad(member, DeadCase(), Vector.ByCoordinates(0, 0, -1)).InternalElement;
            // Line and point loads get the same scale here, -1 becoming -14593.902937.
            Assert.Equal(-14593.902937, line.ForceVector1.Z, 6);
            Assert.Equal(-14593.902937, point.ForceVector.Z, 6);
        }

        [Fact]
        public void LoadCasesUsagesAndCombinationsFillTheDocument()
        {
            // The category string picks the sub category by name, so "Live" is stored even though
            // the case is called "Dead load".
            var dead = (S.LoadCase)CaseNodes.LoadCase("Dead load", W(Model.Dead), "Live").InternalElement;
            Assert.Equal((Model.Dead.Id, S.LoadCaseCategory.Live, DB.BuiltInCategory.OST_LoadCases), (dead.NatureId, dead.SubCategory, dead.Category.BuiltInCategory));
            var usage = CaseNodes.LoadUsage("ULS");
            Assert.Equal("ULS", Doc.GetElement(usage).Name);

            // A component is built from a wrapped load case and its factor.
            var first = CaseNodes.LoadComponent(W(dead), 1.35);
            var element = CaseNodes.LoadCombination("ULS 1", "Envelope", "Ultimate", new List<S.LoadComponent> { first });
            var combination = (S.LoadCombination)Doc.GetElement(element.InternalElement.Id);
            Assert.Equal(("ULS 1", S.LoadCombinationType.Envelope, S.LoadCombinationState.Ultimate, 1.35),
                (combination.Name, combination.Type, combination.State, combination.GetComponents().Single().Factor));

            // A combination can itself be a component of another combination.
            var outer = CaseNodes.LoadCombination("ULS 2", "Combination", "Serviceability", new List<S.LoadComponent> { CaseNodes.LoadComponent(element, 1.0) });
            // Setting components replaces the whole list; the single 1.35 entry is gone
            // afterwards.
            CaseNodes.LoadCombinationComponents(element, new List<S.LoadComponent> { CaseNodes.LoadComponent(W(dead), 1.0), CaseNodes.LoadComponent(W(dead), 0.9) });
            CaseNodes.LoadCombinationUsage(element, new List<DB.ElementId> { usage });
            Assert.Equal(new[] { 1.0, 0.9 }, combination.GetComponents().Select(c => c.Factor));
            Assert.Equal(new[] { usage }, combination.GetUsageIds());
            // The outer combination still points at the inner one after the inner one's components
            // changed.
            Assert.Equal(element.InternalElement.Id, ((S.LoadCombination)outer.InternalElement).GetComponents().Single().LoadCaseOrCombinationId);
        }

        [Fact]
        public void WindowOutlineIsClosedInMillimetresAndDoorOutlineIsOpen()
        {
            // The window's values come back in millimetres in a metric document.
            var window = Opening.WindowDoorOpeningCharacteristics(W(Model.Window));
            var curves = (Curve[])window["Curves"];
            Assert.Equal(4, curves.Length);
            // The first curve is a vertical side, from sill height 914.4 up to 2114.4 at X = 3498.
            Assert.Equal((3498.0, 914.4, 3498.0, 2114.4), (R(curves[0].StartPoint.X), R(curves[0].StartPoint.Z), R(curves[0].EndPoint.X), R(curves[0].EndPoint.Z)));
            Assert.Equal(2598.0, curves[2].EndPoint.X, 6);
            Assert.Equal(3498.0, ((Plane)window["Plane"]).Origin.X, 6);
            Assert.Equal(Model.Wall.Id, ((Element)window["Host"]).InternalElement.Id);
            var normal = (Vector)window["Normal"];
            Assert.Equal((0.0, -1.0, 0.0), (normal.X, normal.Y, normal.Z));
            // Width and height are 900 and 1200, matching the 900 gap between X = 3498 and X =
            // 2598 on the outline.
            Assert.Equal(("Windows", 900.0, 1200.0), ((string)window["Category"], R(window["Width"]), R(window["Height"])));
            Assert.Equal(200.0, (double)window["HostWidth"], 6);

            var door = Opening.WindowDoorOpeningCharacteristics(W(Model.Door));
            // The door outline has three curves, one fewer than the window's closed four.
            Assert.Equal(("Doors", 3, 2100.0), ((string)door["Category"], ((Curve[])door["Curves"]).Length, R(door["Height"])));
        }

        [Fact]
        public void ConcreteBeamSizesAndCoversAreInMillimetresOrInches()
        {
            // A yes/no value whose display text is not "Yes", as in a localized UI, still hosts rebar.
            Model.Beam.get_Parameter(DB.BuiltInParameter.STRUCTURAL_ELEM_CAN_HOST_REBAR).Set(1);
            // A beam box reports six faces.
            var beam = Opening.ConcreteBeamColumnCharacteristics(W(Model.Beam));
            Assert.Equal(6, ((Surface[])beam["Faces"]).Length);
            var cover = (Dictionary<string, object>)beam["Cover"];
            // Covers are given per face group in millimetres.
            Assert.Equal(new[] { 25.0, 25.0, 40.0 }, new[] { "Top/Exterior", "Bottom/Interior", "Other" }.Select(k => R(cover[k])));
            Assert.Equal(new[] { 300.0, 500.0, 6096.0, 6096.0 }, new[] { "Width", "Height", "CutLength", "Length" }.Select(k => R(beam[k])));

            // In the imperial document sizes come in inches: 300 / 25.4 = 11.811024, 500 / 25.4 =
            // 19.685039 and 6096 / 25.4 = 240.
            Open("2020", DB.DisplayUnitSystem.IMPERIAL);
            beam = Opening.ConcreteBeamColumnCharacteristics(W(Model.Beam));
            Assert.Equal(new[] { 11.811024, 19.685039, 240.0 }, new[] { "Width", "Height", "Length" }.Select(k => R(beam[k])));
            Assert.Equal(40 / 25.4, (double)((Dictionary<string, object>)beam["Cover"])["Other"], 6);
        }

        [Fact]
        public void AMissingDefaultLoadTypeIsReportedForItsOwnKindOnly()
        {
            var member = Member.ByCurve(Span(6096));
            // Only the area load type is removed, so the point load below still succeeds.
            Doc.Delete(Doc.GetDefaultElementTypeId(DB.ElementTypeGroup.AreaLoadType));
            Assert.NotNull(LoadNodes.HostedPointLoad(member, DeadCase()));
            Assert.Null(LoadNodes.HostedAreaLoad(member, DeadCase()));
            Doc.Delete(Doc.GetDefaultElementTypeId(DB.ElementTypeGroup.PointLoadType));
            Doc.Delete(Doc.GetDefaultElementTypeId(DB.ElementTypeGroup.LineLoadType));
            Assert.Null(LoadNodes.HostedPointLoad(member, DeadCase()));
            Assert.Null(LoadNodes.HostedLineLoad(member, DeadCase()));
            // One warning per failed node, each naming its own load kind, in the order the nodes
            // ran.
            Assert.Equal(new[] { "Area", "Point", "Line" }.Select(k => $"Missing default {k} Load Type in the project."), Warnings);
        }

        [Fact]
        public void WrongInputsAreRefusedWithTheCodesMessages()
        {
            // A missing nature gives null and the first warning, a null reference message.
            Assert.Null(CaseNodes.LoadCase("No nature", null, "Dead"));
            // AssociateElement throws instead of warning, so nothing is added to Warnings.
            var e = Assert.Throws<Exception>(() => Member.AssociateElement(Member.ByCurve(Span(3048)), W(Model.Wall)));
            Assert.Equal("Wrong category of the input element.", e.Message);

            // An unknown thickness parameter name makes every value null and adds the host
            // thickness warning.
            var window = Opening.WindowDoorOpeningCharacteristics(W(Model.Window), null, "Thickness");
            Assert.All(window.Values, v => Assert.Null(v));
            // The steel beam cannot host rebar, so its values are null and the rebar warning is
            // added.
            var steel = Opening.ConcreteBeamColumnCharacteristics(W(Model.SteelBeam));
            Assert.Null(steel["Width"]);
            // The wall's only face is a CurvedFace, which leads the window node to the not-planar
            // warning.
            Model.Wall.Geometry = new DB.GeometryElement(new[] { new DB.Solid(new DB.Face[] { new CurvedFace() }) });
            Assert.All(Opening.WindowDoorOpeningCharacteristics(W(Model.Window)).Values, v => Assert.Null(v));

            // A load with no load case is not made, and a beam with no material gives a member without one.
            Assert.Null(LoadNodes.HostedPointLoad(Member.ByCurve(Span(3048)), null));
            Assert.Empty(Doc.Elements.OfType<S.PointLoad>());
            Model.Beam.get_Parameter(DB.BuiltInParameter.STRUCTURAL_MATERIAL_PARAM).Set(DB.ElementId.InvalidElementId);
            Assert.Equal(DB.ElementId.InvalidElementId, Stored(Member.ByElementLocationLine(W(Model.Beam))).MaterialId);
            // Five messages in call order; the last null reference message comes from the point
            // load with no load case, and the beam without a material adds none.
            Assert.Equal(new[]
            {
                new NullReferenceException().Message,
                "Check definition of your host thickness parameter. Wrong value the node could not be executed.",
                "The element you selected can't host rebar.",
                "The host's largest face is not planar.",
                new NullReferenceException().Message,
            }, Warnings);
        }

        /// <summary>
        /// Only area and normal are given, enough for the node to pick this face and then refuse it
        /// as not planar.
        /// </summary>
        private class CurvedFace : DB.Face
        {
            public override double Area => 1;
            public override DB.XYZ ComputeNormal(DB.UV point) => new DB.XYZ(0, 0, 1);
        }
    }
}
