// Stand-in for the Revit structural API (Autodesk.Revit.DB.Structure: analytical members and their
// associations, loads, load cases and combinations, framing ends), written for this project's
// callers. It is not Revit's code: each create call adds a plain element carrying what the callers
// set and read back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Structure
{
    public enum AnalyticalStructuralRole { StructuralRoleUnset, StructuralRoleBeam, StructuralRoleColumn, StructuralRoleMember }

    public class AnalyticalElement : Element
    {
        public AnalyticalStructuralRole StructuralRole { get; set; }
        public ElementId MaterialId { get; set; } = ElementId.InvalidElementId;
    }

    public class AnalyticalMember : AnalyticalElement
    {
        public static AnalyticalMember Create(Document document, Curve curve)
        {
            var member = new AnalyticalMember { Category = document.Settings.Categories[BuiltInCategory.OST_AnalyticalMember] };
            member.Location = new LocationCurve(curve);
            member.AddParameter(new Parameter("Cross-Section Rotation", 0.0, BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE));
            return document.Add(member);
        }

        public ElementId SectionTypeId { get; set; } = ElementId.InvalidElementId;

        public Curve GetCurve() => ((LocationCurve)Location).Curve;

        public void SetCurve(Curve curve) { ((LocationCurve)Location).Curve = curve; }

        /// <summary>Column and framing types can be a member's section.</summary>
        public bool IsValidSectionTypeId(ElementId sectionTypeId) =>
            Document.GetElement(sectionTypeId) is FamilySymbol s &&
            (s.Category?.BuiltInCategory == BuiltInCategory.OST_StructuralFraming || s.Category?.BuiltInCategory == BuiltInCategory.OST_StructuralColumns);
    }

    public class AnalyticalModelStick : Element { }

    /// <summary>The document's links between analytical and physical elements, one link per element.</summary>
    public class AnalyticalToPhysicalAssociationManager
    {
        private static readonly ConditionalWeakTable<Document, AnalyticalToPhysicalAssociationManager> managers =
            new ConditionalWeakTable<Document, AnalyticalToPhysicalAssociationManager>();
        private readonly Dictionary<ElementId, ElementId> links = new Dictionary<ElementId, ElementId>();

        public static AnalyticalToPhysicalAssociationManager GetAnalyticalToPhysicalAssociationManager(Document doc) =>
            managers.GetValue(doc, d => new AnalyticalToPhysicalAssociationManager());

        public bool HasAssociation(ElementId id) => links.ContainsKey(id);

        public void AddAssociation(ElementId analyticalElementId, ElementId physicalElementId)
        {
            if (HasAssociation(analyticalElementId) || HasAssociation(physicalElementId))
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("The element already has an association.");
            links[analyticalElementId] = physicalElementId;
            links[physicalElementId] = analyticalElementId;
        }

        public void RemoveAssociation(ElementId id)
        {
            if (links.TryGetValue(id, out ElementId other))
            {
                links.Remove(id);
                links.Remove(other);
            }
        }

        public ElementId GetAssociatedElementId(ElementId id) => links.TryGetValue(id, out ElementId other) ? other : ElementId.InvalidElementId;
    }

    public static class StructuralFramingUtils
    {
        private static FamilyInstance Framing(FamilyInstance familyInstance)
        {
            if (familyInstance == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("A non-optional argument was NULL");
            if (familyInstance.Category?.BuiltInCategory != BuiltInCategory.OST_StructuralFraming)
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("The input familyInstance is not of a structural framing category.");
            return familyInstance;
        }

        private static int End(int end)
        {
            if (end != 0 && end != 1) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("end must be 0 or 1.");
            return end;
        }

        public static void DisallowJoinAtEnd(FamilyInstance familyInstance, int end) { Framing(familyInstance).JoinDisallowed[End(end)] = true; }

        public static void AllowJoinAtEnd(FamilyInstance familyInstance, int end) { Framing(familyInstance).JoinDisallowed[End(end)] = false; }

        public static bool IsJoinAllowedAtEnd(FamilyInstance familyInstance, int end) => !Framing(familyInstance).JoinDisallowed[End(end)];

        public static bool CanFlipEnds(FamilyInstance familyInstance)
        {
            if (familyInstance == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("A non-optional argument was NULL");
            return familyInstance.Category?.BuiltInCategory == BuiltInCategory.OST_StructuralFraming && familyInstance.Location is LocationCurve;
        }

        /// <summary>Swaps the start and end of the member's location line.</summary>
        public static void FlipEnds(FamilyInstance familyInstance)
        {
            var location = (LocationCurve)Framing(familyInstance).Location;
            // This stub always makes a straight line between the swapped ends, so a curved
            // location becomes straight, unlike Revit, which keeps the member's curve and only
            // reverses its direction.
            location.Curve = Line.CreateBound(location.Curve.GetEndPoint(1), location.Curve.GetEndPoint(0));
            Array.Reverse(familyInstance.JoinDisallowed);
        }
    }

    public class RebarCoverType : ElementType
    {
        public double CoverDistance { get; set; }

        public static RebarCoverType Create(Document doc, string name, double coverDistance) =>
            doc.Add(new RebarCoverType { Name = name, CoverDistance = coverDistance });
    }

    public enum AnalyticalElementSelector { StartOrBase, EndOrTop }

    public enum LoadOrientTo { Project, WorkPlane, HostLocalCoordinateSystem }

    public class PointLoadType : ElementType { }

    public class LineLoadType : ElementType { }

    public class AreaLoadType : ElementType { }

    public class LoadBase : Element
    {
        public ElementId HostElementId { get; protected set; } = ElementId.InvalidElementId;
        public bool IsHosted => HostElementId != ElementId.InvalidElementId;
        public ElementId LoadCaseId { get; set; } = ElementId.InvalidElementId;
        public LoadOrientTo OrientTo { get; set; }
        public bool IsProjected { get; set; }

        /// <summary>Only analytical elements can host loads.</summary>
        protected static T CreateOn<T>(Document doc, ElementId hostId, ElementType type, BuiltInCategory category) where T : LoadBase, new()
        {
            if (!(doc.GetElement(hostId) is AnalyticalElement || doc.GetElement(hostId) is AnalyticalModelStick))
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("The host is not an analytical element that can host loads.");
            var load = new T { HostElementId = hostId, Category = doc.Settings.Categories[category] };
            load.TypeId = type?.Id ?? ElementId.InvalidElementId;
            return doc.Add(load);
        }
    }

    public class PointLoad : LoadBase
    {
        public XYZ Point { get; private set; }
        public XYZ ForceVector { get; set; }
        public XYZ MomentVector { get; set; }

        public static PointLoad Create(Document doc, ElementId hostElementId, AnalyticalElementSelector selector, XYZ forceVector, XYZ momentVector, PointLoadType symbol)
        {
            var load = CreateOn<PointLoad>(doc, hostElementId, symbol, BuiltInCategory.OST_PointLoads);
            load.ForceVector = forceVector;
            load.MomentVector = momentVector;
            if (doc.GetElement(hostElementId).Location is LocationCurve lc)
                load.Point = lc.Curve.GetEndPoint(selector == AnalyticalElementSelector.StartOrBase ? 0 : 1);
            return load;
        }
    }

    public class LineLoad : LoadBase
    {
        public XYZ ForceVector1 { get; set; }
        public XYZ ForceVector2 { get; set; }
        public XYZ MomentVector1 { get; set; }
        public XYZ MomentVector2 { get; set; }

        public bool IsUniform => ForceVector1.IsAlmostEqualTo(ForceVector2) && MomentVector1.IsAlmostEqualTo(MomentVector2);

        public static LineLoad Create(Document doc, ElementId hostElementId, XYZ forceVector1, XYZ momentVector1, LineLoadType symbol)
        {
            var load = CreateOn<LineLoad>(doc, hostElementId, symbol, BuiltInCategory.OST_LineLoads);
            load.ForceVector1 = load.ForceVector2 = forceVector1;
            load.MomentVector1 = load.MomentVector2 = momentVector1;
            return load;
        }

        public static LineLoad Create(Document doc, AnalyticalModelStick host, XYZ forceVector1, XYZ momentVector1, LineLoadType symbol) =>
            Create(doc, host.Id, forceVector1, momentVector1, symbol);
    }

    public class AreaLoad : LoadBase
    {
        public XYZ ForceVector1 { get; set; }

        public static AreaLoad Create(Document doc, ElementId hostElementId, XYZ forceVector1, AreaLoadType symbol)
        {
            var load = CreateOn<AreaLoad>(doc, hostElementId, symbol, BuiltInCategory.OST_AreaLoads);
            load.ForceVector1 = forceVector1;
            return load;
        }
    }

    public enum LoadCaseCategory { Dead, Live, Wind, Snow, Seismic, Temperature, Accidental, Other }

    public enum LoadCombinationType { Combination, Envelope }

    public enum LoadCombinationState { Serviceability, Ultimate }

    public class LoadNature : Element
    {
        public static LoadNature Create(Document doc, string name) => doc.Add(new LoadNature { Name = name });
    }

    public class LoadCase : Element
    {
        public ElementId NatureId { get; private set; }
        public LoadCaseCategory SubCategory { get; private set; }

        public static LoadCase Create(Document doc, string name, ElementId natureId, LoadCaseCategory loadCaseCategory)
        {
            if (!(doc.GetElement(natureId) is LoadNature)) throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("natureId is not a load nature.");
            return doc.Add(new LoadCase { Name = name, NatureId = natureId, SubCategory = loadCaseCategory, Category = doc.Settings.Categories[BuiltInCategory.OST_LoadCases] });
        }
    }

    public class LoadUsage : Element
    {
        public static LoadUsage Create(Document doc, string name) => doc.Add(new LoadUsage { Name = name });
    }

    public class LoadComponent
    {
        public LoadComponent(ElementId loadCaseOrCombinationId, double factor)
        {
            LoadCaseOrCombinationId = loadCaseOrCombinationId;
            Factor = factor;
        }

        public ElementId LoadCaseOrCombinationId { get; }
        public double Factor { get; }
    }

    public class LoadCombination : Element
    {
        private List<LoadComponent> components = new List<LoadComponent>();
        private List<ElementId> usageIds = new List<ElementId>();

        public LoadCombinationType Type { get; private set; }
        public LoadCombinationState State { get; private set; }

        public static LoadCombination Create(Document doc, string name, LoadCombinationType type, LoadCombinationState state) =>
            doc.Add(new LoadCombination { Name = name, Type = type, State = state });

        public IList<LoadComponent> GetComponents() => components.ToList();

        /// <summary>Replaces the whole list; each component must name a load case or another combination.</summary>
        public void SetComponents(IList<LoadComponent> loadComponents)
        {
            if (loadComponents == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("A non-optional argument was NULL");
            if (loadComponents.Any(c => c == null || !(Document.GetElement(c.LoadCaseOrCombinationId) is LoadCase || Document.GetElement(c.LoadCaseOrCombinationId) is LoadCombination)))
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("A component is not a load case or load combination.");
            components = loadComponents.ToList();
        }

        public IList<ElementId> GetUsageIds() => usageIds.ToList();

        public void SetUsageIds(IList<ElementId> ids)
        {
            if (ids == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("A non-optional argument was NULL");
            if (ids.Any(id => !(Document.GetElement(id) is LoadUsage)))
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("An id is not a load usage.");
            usageIds = ids.ToList();
        }
    }
}
