// Stand-in for the Revit API (Autodesk.Revit.DB), written for this project's callers: a document of
// elements with ids, categories, types, parameters, locations and simple planar-faced solids. It is
// not Revit's code; only the members the project calls exist, plus the few a host needs to build a
// small model (Document.Add, Element.AddParameter, the public constructors).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Models a Revit document in memory: Document keys elements by sequential integer ids starting
    /// at 1, each document's Settings hands out one cached Category per built-in category, and
    /// copies or deletes carry along the family instances an element hosts. Element, parameter and
    /// document edits here never check IsModifiable, so they succeed outside a transaction, unlike
    /// Revit, which throws ModificationOutsideTransactionException.
    /// </summary>
    public enum DisplayUnitSystem { METRIC, IMPERIAL }

    public enum ViewType { FloorPlan, CeilingPlan, Elevation, ThreeD, Section, DraftingView }

    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2001,
        OST_Floors = -2002,
        OST_Windows = -2003,
        OST_Doors = -2004,
        OST_StructuralFraming = -2005,
        OST_StructuralColumns = -2006,
        OST_AnalyticalNodes = -2007,
        OST_AnalyticalMember = -2008,
        OST_Views = -2009,
        OST_Rebar = -2010,
        OST_AreaRein = -2011,
        OST_PathRein = -2012,
        OST_FabricAreas = -2013,
        OST_FabricReinforcement = -2014,
        OST_PointLoads = -2015,
        OST_LineLoads = -2016,
        OST_AreaLoads = -2017,
        OST_LoadCases = -2018,
        OST_Materials = -2019,
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        ROTATE_BY_CATEGORY, STRUCTURAL_MATERIAL_PARAM, STRUCTURAL_BEND_DIR_ANGLE, STRUCTURAL_ELEM_CAN_HOST_REBAR,
        CLEAR_COVER_OTHER, CLEAR_COVER_TOP, CLEAR_COVER_EXTERIOR, CLEAR_COVER_BOTTOM, CLEAR_COVER_INTERIOR,
        REBAR_ELEM_BAR_DIAMETER, REBAR_ELEM_LAYOUT_RULE, REBAR_ELEM_HOOK_STYLE, REBAR_BAR_TYPE, REBAR_HOOK_TYPE_AT_START, REBAR_HOOK_TYPE_AT_END, REBAR_SHAPE,
        REBAR_SYSTEM_LAYOUT_RULE,
        REBAR_SYSTEM_ACTIVE_TOP_DIR_1, REBAR_SYSTEM_ACTIVE_TOP_DIR_2, REBAR_SYSTEM_ACTIVE_BOTTOM_DIR_1, REBAR_SYSTEM_ACTIVE_BOTTOM_DIR_2,
        REBAR_SYSTEM_BAR_TYPE_TOP_DIR_1, REBAR_SYSTEM_BAR_TYPE_TOP_DIR_2, REBAR_SYSTEM_BAR_TYPE_BOTTOM_DIR_1, REBAR_SYSTEM_BAR_TYPE_BOTTOM_DIR_2,
        REBAR_SYSTEM_SPACING_TOP_DIR_1, REBAR_SYSTEM_SPACING_TOP_DIR_2, REBAR_SYSTEM_SPACING_BOTTOM_DIR_1, REBAR_SYSTEM_SPACING_BOTTOM_DIR_2,
        REBAR_SYSTEM_NUMBER_OF_LINES_TOP_DIR_1, REBAR_SYSTEM_NUMBER_OF_LINES_TOP_DIR_2, REBAR_SYSTEM_NUMBER_OF_LINES_BOTTOM_DIR_1, REBAR_SYSTEM_NUMBER_OF_LINES_BOTTOM_DIR_2,
        REBAR_SYSTEM_HOOK_TYPE_TOP_DIR_1, REBAR_SYSTEM_HOOK_TYPE_TOP_DIR_2, REBAR_SYSTEM_HOOK_TYPE_BOTTOM_DIR_1, REBAR_SYSTEM_HOOK_TYPE_BOTTOM_DIR_2,
        REBAR_SYSTEM_HOOK_ORIENT_TOP_DIR_1, REBAR_SYSTEM_HOOK_ORIENT_TOP_DIR_2, REBAR_SYSTEM_HOOK_ORIENT_BOTTOM_DIR_1, REBAR_SYSTEM_HOOK_ORIENT_BOTTOM_DIR_2,
        PATH_REINF_FACE, PATH_REINF_BAR_TYPE_1, PATH_REINF_BAR_TYPE_2, PATH_REINF_SHAPE_1, PATH_REINF_SHAPE_2, PATH_REINF_SPACING,
        PATH_REINF_LENGTH_1, PATH_REINF_LENGTH_2, PATH_REINF_NUMBER_OF_BARS, PATH_REINF_ALTERNATING, PATH_REINF_ALT_OFFSET,
        PATH_REINF_HOOK_TYPE_1, PATH_REINF_END_HOOK_TYPE_1, PATH_REINF_HOOK_TYPE_2, PATH_REINF_END_HOOK_TYPE_2,
    }

    public enum ElementTypeGroup
    {
        PointLoadType, LineLoadType, AreaLoadType, RebarBarType, AreaReinforcementType, PathReinforcementType, FabricAreaType, FabricSheetType,
    }

    public class ElementId
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);

        public ElementId(int id) { IntegerValue = id; }

        public int IntegerValue { get; }

        public override bool Equals(object obj) => obj is ElementId other && other.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
        public override string ToString() => IntegerValue.ToString();

        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public class Category
    {
        private static readonly Dictionary<BuiltInCategory, string> names = new Dictionary<BuiltInCategory, string>
        {
            [BuiltInCategory.OST_Walls] = "Walls", [BuiltInCategory.OST_Floors] = "Floors",
            [BuiltInCategory.OST_Windows] = "Windows", [BuiltInCategory.OST_Doors] = "Doors",
            [BuiltInCategory.OST_StructuralFraming] = "Structural Framing", [BuiltInCategory.OST_StructuralColumns] = "Structural Columns",
            [BuiltInCategory.OST_AnalyticalNodes] = "Analytical Nodes", [BuiltInCategory.OST_AnalyticalMember] = "Analytical Members",
            [BuiltInCategory.OST_Views] = "Views", [BuiltInCategory.OST_Rebar] = "Structural Rebar",
            [BuiltInCategory.OST_AreaRein] = "Structural Area Reinforcement", [BuiltInCategory.OST_PathRein] = "Structural Path Reinforcement",
            [BuiltInCategory.OST_FabricAreas] = "Structural Fabric Areas", [BuiltInCategory.OST_FabricReinforcement] = "Structural Fabric Reinforcement",
            [BuiltInCategory.OST_PointLoads] = "Point Loads", [BuiltInCategory.OST_LineLoads] = "Line Loads",
            [BuiltInCategory.OST_AreaLoads] = "Area Loads", [BuiltInCategory.OST_LoadCases] = "Load Cases",
            [BuiltInCategory.OST_Materials] = "Materials",
        };

        internal Category(BuiltInCategory builtInCategory)
        {
            BuiltInCategory = builtInCategory;
            Id = new ElementId((int)builtInCategory);
            Name = names[builtInCategory];
        }

        public string Name { get; }
        public ElementId Id { get; }
        public BuiltInCategory BuiltInCategory { get; }

        internal static BuiltInCategory ByName(string name) => names.FirstOrDefault(n => n.Value == name).Key;
    }

    public class Categories
    {
        private readonly Dictionary<BuiltInCategory, Category> categories = new Dictionary<BuiltInCategory, Category>();

        public Category this[BuiltInCategory builtInCategory]
        {
            get
            {
                if (!categories.TryGetValue(builtInCategory, out Category category))
                    categories[builtInCategory] = category = new Category(builtInCategory);
                return category;
            }
        }
    }

    public class Settings
    {
        public Categories Categories { get; } = new Categories();
    }

    public class Document
    {
        private readonly Dictionary<int, Element> elements = new Dictionary<int, Element>();
        private readonly Dictionary<ElementTypeGroup, ElementId> defaultTypes = new Dictionary<ElementTypeGroup, ElementId>();
        private int nextId = 1;

        /// <summary>Host-side: a new empty document in the given display units.</summary>
        public Document(DisplayUnitSystem displayUnitSystem)
        {
            DisplayUnitSystem = displayUnitSystem;
        }

        public DisplayUnitSystem DisplayUnitSystem { get; }
        public Settings Settings { get; } = new Settings();

        /// <summary>True while a transaction is open on the document.</summary>
        public bool IsModifiable { get; internal set; }

        /// <summary>Host-side: every element the document holds.</summary>
        public IEnumerable<Element> Elements => elements.Values;

        /// <summary>Host-side: adds the element to the document and gives it an id.</summary>
        public T Add<T>(T element) where T : Element
        {
            element.Id = new ElementId(nextId++);
            element.Document = this;
            elements[element.Id.IntegerValue] = element;
            return element;
        }

        public Element GetElement(ElementId id) => id != null && elements.TryGetValue(id.IntegerValue, out Element e) ? e : null;

        public Element GetElement(Reference reference) => GetElement(reference.ElementId);

        /// <summary>Removes the element and the family instances it hosts, e.g. a wall's windows and doors.</summary>
        public ICollection<ElementId> Delete(ElementId id)
        {
            // Only family instances whose Host is this element go with it, recursively through
            // their own inserts, whereas Revit also deletes other dependent elements; an id the
            // document does not hold gives an empty list here.
            var deleted = new List<ElementId>();
            if (!elements.TryGetValue(id.IntegerValue, out Element element)) return deleted;
            elements.Remove(id.IntegerValue);
            deleted.Add(id);
            foreach (FamilyInstance insert in Inserts(element).ToList()) deleted.AddRange(Delete(insert.Id));
            return deleted;
        }

        internal IEnumerable<FamilyInstance> Inserts(Element host) => elements.Values.OfType<FamilyInstance>().Where(f => f.Host == host);

        public ElementId GetDefaultElementTypeId(ElementTypeGroup group) =>
            defaultTypes.TryGetValue(group, out ElementId id) && GetElement(id) != null ? id : ElementId.InvalidElementId;

        /// <summary>Host-side (and the stand-in's own CreateDefault* methods): the default type of a group.</summary>
        public void SetDefaultElementTypeId(ElementTypeGroup group, ElementId id) { defaultTypes[group] = id; }
    }

    public class Definition
    {
        internal Definition(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>A parameter: a name, an optional built-in parameter, a value (double, int, ElementId or
    /// string), an optional display string and a read-only flag.</summary>
    public class Parameter
    {
        private object value;
        private string valueString;

        public Parameter(string name, object value, BuiltInParameter builtInParameter = BuiltInParameter.INVALID, bool isReadOnly = false, string valueString = null)
        {
            Definition = new Definition(name);
            this.value = value;
            BuiltIn = builtInParameter;
            IsReadOnly = isReadOnly;
            this.valueString = valueString;
        }

        internal Element Element { get; set; }
        internal BuiltInParameter BuiltIn { get; }
        internal object Value => value;
        public Definition Definition { get; }
        public bool IsReadOnly { get; }

        public double AsDouble() => value is double || value is int ? Convert.ToDouble(value) : 0;
        public int AsInteger() => value is int || value is double ? Convert.ToInt32(value) : 0;
        public ElementId AsElementId() => value as ElementId ?? ElementId.InvalidElementId;

        public string AsValueString()
        {
            if (valueString != null) return valueString;
            if (value is ElementId id) return Element?.Document?.GetElement(id)?.Name;
            // Every Set clears the stored display string through Store(v, null), so a set double
            // comes back as stored, 0.5 as "0.5", with no unit formatting, unlike Revit, which
            // formats in the document's display units.
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>An integer parameter refuses a double, as in Revit: false, and nothing is stored.</summary>
        public bool Set(double v) => !(value is int) && Store(v, null);
        /// <summary>
        /// Set(int) and Set(ElementId) overwrite any stored value, so a double parameter can turn
        /// into an integer one, and no overload looks at IsReadOnly; in Revit a parameter keeps its
        /// storage type and a read-only one refuses the value.
        /// </summary>
        public bool Set(int v) => Store(v, null);
        public bool Set(ElementId v) => Store(v, null);

        internal Parameter Copy() => new Parameter(Definition.Name, value, BuiltIn, IsReadOnly, valueString);

        /// <summary>Stores a value with the display string that goes with it.</summary>
        internal bool Store(object v, string display)
        {
            value = v;
            valueString = display;
            return true;
        }
    }

    public class ParameterSet : IEnumerable
    {
        private readonly List<Parameter> parameters;
        internal ParameterSet(List<Parameter> parameters) { this.parameters = parameters; }
        public IEnumerator GetEnumerator() => parameters.GetEnumerator();
    }

    public class Element
    {
        private List<Parameter> parameters = new List<Parameter>();

        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public string Name { get; set; }
        public Category Category { get; set; }
        public Location Location { get; set; }

        /// <summary>Host-side: the element's type id.</summary>
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;

        /// <summary>Host-side: the element's geometry, as get_Geometry returns it.</summary>
        public GeometryElement Geometry { get; set; }

        public ParameterSet Parameters => new ParameterSet(parameters);

        public ElementId GetTypeId() => TypeId;

        /// <summary>Null when the element does not carry that parameter.</summary>
        public Parameter get_Parameter(BuiltInParameter parameterId) => parameters.FirstOrDefault(p => p.BuiltIn == parameterId && parameterId != BuiltInParameter.INVALID);

        /// <summary>Host-side: the element carries this parameter from now on.</summary>
        public Parameter AddParameter(Parameter parameter)
        {
            parameter.Element = this;
            parameters.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Options are ignored and an element without geometry gives an empty GeometryElement,
        /// where Revit returns null.
        /// </summary>
        public GeometryElement get_Geometry(Options options) => Geometry ?? new GeometryElement(new List<GeometryObject>());

        public GeometryObject GetGeometryObjectFromReference(Reference reference) => reference.GeometryObject;

        /// <summary>A copy moved by the vector, with its own parameters; the caller adds it to the document.</summary>
        internal virtual Element CopyMoved(XYZ translation)
        {
            var copy = (Element)MemberwiseClone();
            copy.parameters = new List<Parameter>();
            foreach (Parameter p in parameters) copy.AddParameter(p.Copy());
            copy.Location = Location?.Moved(translation);
            copy.Geometry = Geometry?.Moved(translation);
            return copy;
        }

        public override string ToString() => $"{GetType().Name} {Id}";
    }

    public class ElementType : Element { }

    public class FamilySymbol : ElementType { }

    public class FamilyInstance : Element
    {
        public Element Host { get; set; }

        /// <summary>Set by StructuralFramingUtils: joins disallowed at the start (0) and end (1).</summary>
        internal bool[] JoinDisallowed = new bool[2];

        internal override Element CopyMoved(XYZ translation)
        {
            var copy = (FamilyInstance)base.CopyMoved(translation);
            copy.JoinDisallowed = (bool[])JoinDisallowed.Clone();
            return copy;
        }
    }

    public class Material : Element { }

    public class View : Element
    {
        public View(ViewType viewType) { ViewType = viewType; }
        public ViewType ViewType { get; }
    }

    public class View3D : View
    {
        public View3D() : base(ViewType.ThreeD) { }
    }

    public abstract class Location
    {
        internal abstract Location Moved(XYZ translation);
    }

    public class LocationPoint : Location
    {
        public LocationPoint(XYZ point) { Point = point; }
        public XYZ Point { get; }
        internal override Location Moved(XYZ translation) => new LocationPoint(Point + translation);
    }

    public class LocationCurve : Location
    {
        public LocationCurve(Curve curve) { Curve = curve; }
        public Curve Curve { get; set; }
        internal override Location Moved(XYZ translation) => new LocationCurve(Curve.Moved(translation));
    }

    public class XYZ
    {
        public static readonly XYZ Zero = new XYZ(0, 0, 0);

        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public XYZ Normalize() { double l = GetLength(); return new XYZ(X / l, Y / l, Z / l); }
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double DistanceTo(XYZ o) => (this - o).GetLength();
        public bool IsAlmostEqualTo(XYZ o) => DistanceTo(o) < 1e-9;

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator *(XYZ a, double f) => new XYZ(a.X * f, a.Y * f, a.Z * f);

        public override string ToString() => $"({X:0.###}, {Y:0.###}, {Z:0.###})";
    }

    public class UV
    {
    }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
        public double Length => GetEndPoint(0).DistanceTo(GetEndPoint(1));
        internal abstract Curve Moved(XYZ translation);
    }

    public class Line : Curve
    {
        private readonly XYZ start, end;
        private Line(XYZ start, XYZ end) { this.start = start; this.end = end; }

        public static Line CreateBound(XYZ start, XYZ end)
        {
            // The only length check is 1e-9 feet between the ends, far below Revit's short-curve
            // tolerance, so lines Revit refuses as too short are built here.
            if (start.IsAlmostEqualTo(end)) throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("The curve is too short.");
            return new Line(start, end);
        }

        public override XYZ GetEndPoint(int index) => index == 0 ? start : end;
        internal override Curve Moved(XYZ translation) => new Line(start + translation, end + translation);
    }

    public class Reference
    {
        /// <summary>Host-side: a reference to an element, or to one of its faces.</summary>
        public Reference(Element element, GeometryObject geometryObject = null)
        {
            ElementId = element.Id;
            GeometryObject = geometryObject;
        }

        public ElementId ElementId { get; }
        internal GeometryObject GeometryObject { get; }
    }

    public class Options
    {
        public bool ComputeReferences { get; set; }
    }

    public abstract class GeometryObject
    {
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> objects;
        public GeometryElement(IEnumerable<GeometryObject> objects) { this.objects = objects.ToList(); }
        public IEnumerator<GeometryObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => objects.GetEnumerator();

        internal GeometryElement Moved(XYZ translation) =>
            new GeometryElement(objects.Select(o => o is Solid s ? s.Moved(translation) : o));
    }

    /// <summary>A family instance's geometry, as get_Geometry wraps it.</summary>
    public class GeometryInstance : GeometryObject
    {
        private readonly GeometryElement geometry;
        public GeometryInstance(GeometryElement geometry) { this.geometry = geometry; }
        public GeometryElement GetInstanceGeometry() => geometry;
    }

    public class Solid : GeometryObject
    {
        public Solid(IEnumerable<Face> faces) { Faces = faces.ToList(); }

        public IList<Face> Faces { get; }

        /// <summary>Host-side: the axis-aligned box between two corners, as six planar faces with outward normals.</summary>
        public static Solid Box(XYZ min, XYZ max)
        {
            XYZ P(double x, double y, double z) => new XYZ(x, y, z);
            double x0 = min.X, y0 = min.Y, z0 = min.Z, x1 = max.X, y1 = max.Y, z1 = max.Z;
            return new Solid(new[]
            {
                new PlanarFace(P(x0, y0, z0), P(x0, y1, z0), P(x1, y1, z0), P(x1, y0, z0)),
                new PlanarFace(P(x0, y0, z1), P(x1, y0, z1), P(x1, y1, z1), P(x0, y1, z1)),
                new PlanarFace(P(x0, y0, z0), P(x1, y0, z0), P(x1, y0, z1), P(x0, y0, z1)),
                new PlanarFace(P(x1, y1, z0), P(x0, y1, z0), P(x0, y1, z1), P(x1, y1, z1)),
                new PlanarFace(P(x0, y1, z0), P(x0, y0, z0), P(x0, y0, z1), P(x0, y1, z1)),
                new PlanarFace(P(x1, y0, z0), P(x1, y1, z0), P(x1, y1, z1), P(x1, y0, z1)),
            });
        }

        internal Solid Moved(XYZ translation) => new Solid(Faces.Select(f => (Face)((PlanarFace)f).Moved(translation)));
    }

    public abstract class Face : GeometryObject
    {
        public abstract double Area { get; }
        public abstract XYZ ComputeNormal(UV point);
    }

    /// <summary>A flat face bounded by a loop of corners; its normal follows the loop's right-hand turn.</summary>
    public class PlanarFace : Face
    {
        public PlanarFace(params XYZ[] corners)
        {
            Corners = corners;
            XYZ n = XYZ.Zero;
            for (int i = 0; i < corners.Length; i++) n += corners[i].CrossProduct(corners[(i + 1) % corners.Length]);
            area = n.GetLength() / 2;
            FaceNormal = n.Normalize();
            XVector = (corners[1] - corners[0]).Normalize();
        }

        private readonly double area;

        /// <summary>The boundary loop, in order.</summary>
        public IList<XYZ> Corners { get; }
        public XYZ FaceNormal { get; }
        public XYZ XVector { get; }
        public override double Area => area;
        public override XYZ ComputeNormal(UV point) => FaceNormal;

        internal PlanarFace Moved(XYZ translation) => new PlanarFace(Corners.Select(c => c + translation).ToArray());
    }

    public class ForgeTypeId
    {
        internal ForgeTypeId(double perFoot) { PerFoot = perFoot; }
        internal double PerFoot { get; }
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Feet { get; } = new ForgeTypeId(1);
        public static ForgeTypeId Inches { get; } = new ForgeTypeId(12);
        public static ForgeTypeId Meters { get; } = new ForgeTypeId(0.3048);
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId(304.8);
    }

    public static class UnitUtils
    {
        public static double Convert(double value, ForgeTypeId currentUnit, ForgeTypeId desiredUnit) =>
            value / currentUnit.PerFoot * desiredUnit.PerFoot;
    }

    public static class ElementTransformUtils
    {
        /// <summary>Copies the element, and the family instances it hosts onto the copy, moved by the vector.</summary>
        public static ICollection<ElementId> CopyElement(Document document, ElementId elementToCopy, XYZ translation)
        {
            Element source = document.GetElement(elementToCopy);
            Element copy = document.Add(source.CopyMoved(translation));
            var ids = new List<ElementId> { copy.Id };
            foreach (FamilyInstance insert in document.Inserts(source).ToList())
            {
                var insertCopy = (FamilyInstance)insert.CopyMoved(translation);
                insertCopy.Host = copy;
                ids.Add(document.Add(insertCopy).Id);
            }
            return ids;
        }
    }
}
