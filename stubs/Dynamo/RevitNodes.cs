// Stand-in for Dynamo's Revit bridge (Revit.Elements, Revit.Elements.Views, Revit.GeometryConversion,
// Revit.Transaction), written for this project's callers. It is not Dynamo's code: wrappers hold the
// Revit element, and conversions scale lengths between Revit's feet and the document's display units
// (millimetres in a metric document, feet in an imperial one).
using System.Collections.Generic;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using Revit.GeometryConversion;
using RevitServices.Persistence;
using DB = Autodesk.Revit.DB;

namespace Revit.Elements
{
    public class Element
    {
        internal Element(DB.Element element, bool isRevitOwned)
        {
            InternalElement = element;
            IsRevitOwned = isRevitOwned;
        }

        public DB.Element InternalElement { get; }

        /// <summary>Recorded only; nothing is ever deleted by a wrapper.</summary>
        public bool IsRevitOwned { get; }

        public Category GetCategory => InternalElement.Category == null ? null : new Category(InternalElement.Category.Name, InternalElement.Category.Id.IntegerValue);

        public Surface[] Faces =>
            InternalElement.get_Geometry(new DB.Options()).OfType<DB.Solid>()
                .SelectMany(s => s.Faces).SelectMany(f => f.ToProtoType(true)).ToArray();

        /// <summary>A curve for curve-driven elements, a point for point-located ones.</summary>
        public object GetLocation()
        {
            switch (InternalElement.Location)
            {
                case DB.LocationCurve lc: return RevitToProtoCurve.ToProtoType(lc.Curve, true);
                case DB.LocationPoint lp: return GeometryPrimitiveConverter.ToPoint(lp.Point, true);
                default: return null;
            }
        }

        public override string ToString() => $"{GetType().Name}(Id = {InternalElement.Id})";
    }

    public class Category
    {
        internal Category(string name, int id) { Name = name; Id = id; }

        public string Name { get; }
        public int Id { get; }

        /// <summary>The category of that name.</summary>
        public static Category ByName(string name)
        {
            DB.BuiltInCategory bic = DB.Category.ByName(name);
            return new Category(name, (int)bic);
        }

        public override string ToString() => Name;
    }

    public class Material : Element
    {
        internal Material(DB.Element element, bool owned) : base(element, owned) { }
    }

    public class FamilyType : Element
    {
        internal FamilyType(DB.Element element, bool owned) : base(element, owned) { }
    }

    public class FamilyInstance : Element
    {
        internal FamilyInstance(DB.Element element, bool owned) : base(element, owned) { }
    }

    public class StructuralFraming : FamilyInstance
    {
        internal StructuralFraming(DB.Element element, bool owned) : base(element, owned) { }
    }

    public static class ElementWrapper
    {
        /// <summary>Wraps the element in its most-derived wrapper; framing and columns come as StructuralFraming.</summary>
        public static Element ToDSType(this DB.Element element, bool isRevitOwned)
        {
            switch (element)
            {
                case null: throw new System.ArgumentNullException(nameof(element));
                case DB.Material _: return new Material(element, isRevitOwned);
                case DB.View3D _: return new Views.View3D(element, isRevitOwned);
                case DB.View _: return new Views.View(element, isRevitOwned);
                case DB.FamilySymbol _: return new FamilyType(element, isRevitOwned);
                case DB.FamilyInstance _ when element.Category?.BuiltInCategory == DB.BuiltInCategory.OST_StructuralFraming
                    || element.Category?.BuiltInCategory == DB.BuiltInCategory.OST_StructuralColumns:
                    return new StructuralFraming(element, isRevitOwned);
                case DB.FamilyInstance _: return new FamilyInstance(element, isRevitOwned);
                default: return new Element(element, isRevitOwned);
            }
        }
    }
}

namespace Revit.Elements.Views
{
    public class View : Element
    {
        internal View(DB.Element element, bool owned) : base(element, owned) { }
    }

    public class View3D : View
    {
        internal View3D(DB.Element element, bool owned) : base(element, owned) { }
    }
}

namespace Revit.GeometryConversion
{
    internal static class Units
    {
        /// <summary>Display units per foot of the current document: 304.8 in metric, 1 in imperial.</summary>
        internal static double PerFoot(bool convert) =>
            convert && DocumentManager.Instance.CurrentDBDocument?.DisplayUnitSystem == DB.DisplayUnitSystem.METRIC ? 304.8 : 1;

        internal static DB.XYZ ToXYZ(Point p, double f) => new DB.XYZ(p.X / f, p.Y / f, p.Z / f);
    }

    public static class GeometryPrimitiveConverter
    {
        /// <summary>Directions are never scaled.</summary>
        public static DB.XYZ ToRevitType(this Vector vector, bool convertUnits) => new DB.XYZ(vector.X, vector.Y, vector.Z);

        public static Point ToPoint(DB.XYZ xyz, bool convertUnits)
        {
            double f = Units.PerFoot(convertUnits);
            return Point.ByCoordinates(xyz.X * f, xyz.Y * f, xyz.Z * f);
        }

        public static Vector ToVector(DB.XYZ xyz, bool convertUnits = false) => Vector.ByCoordinates(xyz.X, xyz.Y, xyz.Z);
    }

    public static class ProtoToRevitCurve
    {
        /// <summary>Lines convert to Revit lines in feet; any other curve cannot be converted and gives null.</summary>
        public static DB.Curve ToRevitType(this Curve curve, bool performHostUnitConversion = true)
        {
            if (!(curve is Line)) return null;
            double f = Units.PerFoot(performHostUnitConversion);
            return DB.Line.CreateBound(Units.ToXYZ(curve.StartPoint, f), Units.ToXYZ(curve.EndPoint, f));
        }
    }

    public static class RevitToProtoCurve
    {
        public static Curve ToProtoType(DB.Curve curve, bool performHostUnitConversion)
        {
            return Line.ByStartPointEndPoint(
                GeometryPrimitiveConverter.ToPoint(curve.GetEndPoint(0), performHostUnitConversion),
                GeometryPrimitiveConverter.ToPoint(curve.GetEndPoint(1), performHostUnitConversion));
        }
    }

    public static class RevitToProtoFace
    {
        /// <summary>A planar face of four corners becomes one planar surface; others give an empty list.</summary>
        public static IEnumerable<Surface> ToProtoType(this DB.Face face, bool performHostUnitConversion, DB.Reference referenceOverride = null)
        {
            var surfaces = new List<Surface>();
            if (face is DB.PlanarFace pf && pf.Corners.Count == 4)
            {
                Point[] c = pf.Corners.Select(x => GeometryPrimitiveConverter.ToPoint(x, performHostUnitConversion)).ToArray();
                surfaces.Add(Surface.ByCorners(c[0], c[1], c[2], c[3]));
            }
            return surfaces;
        }
    }
}

namespace Revit.Transaction
{
    /// <summary>Opens and commits a transaction on the current document around an element edit.</summary>
    public static class Transaction
    {
        public static object Start(object element)
        {
            RevitServices.Transactions.TransactionManager.Instance.EnsureInTransaction(DocumentManager.Instance.CurrentDBDocument);
            return element;
        }

        public static object End(object element)
        {
            RevitServices.Transactions.TransactionManager.Instance.ForceCloseTransaction();
            return element;
        }
    }
}
