/*
 * Opens the session and builds the sample model the graphs run against. OpenSession puts a
 * UIApplication around a new Document into DocumentManager, so code that reaches the active
 * document through DocumentManager finds this one; it has to run before such code. SampleModel
 * fills the document in a fixed order: covers and material first, the wall before its openings,
 * and the beam type and Concrete before the beams that refer to them. Sizes are written in
 * millimetres and converted to feet by Mm.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using RevitServices.Persistence;

namespace StructuralDesign.Example
{
    /// <summary>
    /// Dynamo's part: opens a stand-in Revit session with a new document and makes it current.
    /// </summary>
    public static class Host
    {
        public static Document OpenSession(string version = "2020", DisplayUnitSystem units = DisplayUnitSystem.METRIC)
        {
            var doc = new Document(units);
            DocumentManager.Instance.CurrentUIApplication = new UIApplication(new Application(version), doc);
            return doc;
        }
    }

    /// <summary>
    /// A small model in Revit's internal feet: a wall with a window and a door, a floor, two
    /// beams, a 3D view and a plan, and the types the nodes look for.
    /// </summary>
    public class SampleModel
    {
        public Element Wall, Floor;
        public FamilyInstance Window, Door, Beam, SteelBeam;
        public FamilySymbol BeamType;
        public View3D View3D;
        public View Plan;
        public Material Concrete;
        public RebarBarType Bar12, Bar10;
        public RebarHookType Hook90;
        public RebarShape Shape;
        public EndTreatmentType Coupler;
        public LoadNature Dead;

        /// <summary>
        /// Revit stores lengths in feet and a foot is 304.8 mm, so Mm(200) is about 0.656 ft.
        /// </summary>
        private static double Mm(double mm) => mm / 304.8;

        public SampleModel(Document doc)
        {
            // Through Hosting, cover25 goes to the two named faces of each host and cover40 to its
            // other faces.
            var cover25 = RebarCoverType.Create(doc, "Cover 25", Mm(25));
            var cover40 = RebarCoverType.Create(doc, "Cover 40", Mm(40));
            Concrete = doc.Add(new Material { Name = "Concrete" });

            var wallType = doc.Add(new ElementType { Name = "Generic - 200mm", Category = doc.Settings.Categories[BuiltInCategory.OST_Walls] });
            wallType.AddParameter(new Parameter("Width", Mm(200)));
            Wall = Hosting(doc, new Element { Name = "Wall", Category = wallType.Category, TypeId = wallType.Id }, cover25, cover40, "Exterior", "Interior");
            Wall.Location = new LocationCurve(Line.CreateBound(new XYZ(0, 0, 0), new XYZ(20, 0, 0)));
            // 100 mm on each side of y = 0 gives the 200 mm held in the type's Width; the wall
            // runs 20 ft along X and is 10 ft high.
            Wall.Geometry = Box(new XYZ(0, -Mm(100), 0), new XYZ(20, Mm(100), 10));

            // Must follow the Wall assignment, because Opening uses the Wall field as the host and
            // would get null before it.
            Window = Opening(doc, BuiltInCategory.OST_Windows, 900, 1200, new XYZ(10, 0, 3));
            Door = Opening(doc, BuiltInCategory.OST_Doors, 900, 2100, new XYZ(4, 0, 0));

            var floorType = doc.Add(new ElementType { Name = "Slab - 250mm", Category = doc.Settings.Categories[BuiltInCategory.OST_Floors] });
            Floor = Hosting(doc, new Element { Name = "Floor", Category = floorType.Category, TypeId = floorType.Id }, cover25, cover40, "Top", "Bottom");
            // The slab's top is at z = 10, the beams' top level, with its underside 250 mm lower.
            Floor.Geometry = Box(new XYZ(0, 0, 10 - Mm(250)), new XYZ(20, 20, 10));

            BeamType = doc.Add(new FamilySymbol { Name = "Concrete 300x500", Category = doc.Settings.Categories[BuiltInCategory.OST_StructuralFraming] });
            BeamType.AddParameter(new Parameter("b", Mm(300)));
            BeamType.AddParameter(new Parameter("h", Mm(500)));
            Beam = Framing(doc, new XYZ(0, 5, 10), new XYZ(20, 5, 10), true);
            // Framing has already added the beam to the document, so Hosting only adds the cover
            // parameters and returns the beam without adding it again.
            Hosting(doc, Beam, cover25, cover40, "Top", "Bottom");
            Beam.Geometry = Box(new XYZ(0, 5 - Mm(150), 10 - Mm(500)), new XYZ(20, 5 + Mm(150), 10));
            // With canHostRebar false this beam is marked as unable to host rebar and gets no
            // cover parameters.
            SteelBeam = Framing(doc, new XYZ(0, 10, 10), new XYZ(20, 10, 10), false);

            View3D = doc.Add(new View3D { Name = "{3D}" });
            Plan = doc.Add(new View(ViewType.FloorPlan) { Name = "Level 1" });

            Bar12 = doc.Add(new RebarBarType { Name = "12M", BarDiameter = Mm(12) });
            Bar10 = doc.Add(new RebarBarType { Name = "10M", BarDiameter = Mm(10) });
            Hook90 = doc.Add(new RebarHookType { Name = "Standard - 90 deg." });
            Shape = doc.Add(new RebarShape { Name = "M_00" });
            Coupler = doc.Add(new EndTreatmentType { Name = "Coupler" });

            doc.SetDefaultElementTypeId(ElementTypeGroup.PointLoadType, doc.Add(new PointLoadType { Name = "Point Load 1" }).Id);
            doc.SetDefaultElementTypeId(ElementTypeGroup.LineLoadType, doc.Add(new LineLoadType { Name = "Line Load 1" }).Id);
            doc.SetDefaultElementTypeId(ElementTypeGroup.AreaLoadType, doc.Add(new AreaLoadType { Name = "Area Load 1" }).Id);
            Dead = LoadNature.Create(doc, "Dead");
        }

        private static GeometryElement Box(XYZ min, XYZ max) => new GeometryElement(new[] { Solid.Box(min, max) });

        /// <summary>An element that can host rebar, with its cover parameters.</summary>
        private static T Hosting<T>(Document doc, T element, RebarCoverType cover, RebarCoverType other, string side1, string side2) where T : Element
        {
            // Only the side name "Top" selects the top and bottom cover parameters; any other name
            // selects exterior and interior.
            bool top = side1 == "Top";
            element.AddParameter(new Parameter("Structural", 1, BuiltInParameter.STRUCTURAL_ELEM_CAN_HOST_REBAR, false, "Yes"));
            element.AddParameter(new Parameter($"Rebar Cover - {side1} Face", cover.Id, top ? BuiltInParameter.CLEAR_COVER_TOP : BuiltInParameter.CLEAR_COVER_EXTERIOR));
            element.AddParameter(new Parameter($"Rebar Cover - {side2} Face", cover.Id, top ? BuiltInParameter.CLEAR_COVER_BOTTOM : BuiltInParameter.CLEAR_COVER_INTERIOR));
            element.AddParameter(new Parameter("Rebar Cover - Other Faces", other.Id, BuiltInParameter.CLEAR_COVER_OTHER));
            // An element not yet in a document is added here; one already added, such as a beam
            // from Framing, is returned as it is, so it is never added twice.
            return element.Document == null ? doc.Add(element) : element;
        }

        private FamilyInstance Opening(Document doc, BuiltInCategory category, double width, double height, XYZ point)
        {
            // The type name keeps the sizes in millimetres, e.g. "900 x 1200mm" for the window,
            // while the Width and Height parameters hold them in feet.
            var type = doc.Add(new FamilySymbol { Name = $"{width} x {height}mm", Category = doc.Settings.Categories[category] });
            type.AddParameter(new Parameter("Width", Mm(width)));
            type.AddParameter(new Parameter("Height", Mm(height)));
            return doc.Add(new FamilyInstance { Category = type.Category, TypeId = type.Id, Host = Wall, Location = new LocationPoint(point) });
        }

        private FamilyInstance Framing(Document doc, XYZ start, XYZ end, bool canHostRebar)
        {
            var beam = doc.Add(new FamilyInstance { Name = "Beam", Category = BeamType.Category, TypeId = BeamType.Id });
            beam.Location = new LocationCurve(Line.CreateBound(start, end));
            // Both lengths are the full distance between the ends, 20 ft for each sample beam.
            beam.AddParameter(new Parameter("Cut Length", start.DistanceTo(end)));
            beam.AddParameter(new Parameter("Length", start.DistanceTo(end)));
            beam.AddParameter(new Parameter("Cross-Section Rotation", 0.0, BuiltInParameter.ROTATE_BY_CATEGORY));
            beam.AddParameter(new Parameter("Structural Material", Concrete.Id, BuiltInParameter.STRUCTURAL_MATERIAL_PARAM));
            // Only a beam that cannot host rebar gets this parameter here, set to 0; a hosting
            // beam gets it set to 1 from Hosting.
            if (!canHostRebar) beam.AddParameter(new Parameter("Structural", 0, BuiltInParameter.STRUCTURAL_ELEM_CAN_HOST_REBAR, false, "No"));
            return beam;
        }
    }
}
