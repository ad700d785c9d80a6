using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.DesignScript.Geometry;

using Revit.Elements;
using Dynamo.Graph.Nodes;

using DynamoServices;
using Autodesk.Revit.DB.Structure;

namespace StructuralDesign.Model.AnalyticalModel
{
    /// <summary>
    /// Wrapper to AnalyticalMember
    /// </summary>
    public static class AnalyticalMember
    {
        /// <summary>
        /// Create Analytical Member by Curve
        /// </summary>
        /// <param name="curve">Curve <see cref="Curve"/></param>
        /// <returns name="analiticalMember">AnalyticalMember <see cref="Element"/></returns>
        [NodeCategory("Create")]
        public static Element ByCurve(Curve curve)
        {
            try
            {
                var document = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;
                var revitCurve = Revit.GeometryConversion.ProtoToRevitCurve.ToRevitType(curve);
                
                // When the curve cannot be converted, nothing is created and null is returned
                // instead of a warning.
                if (revitCurve != null)
                {
                    RevitServices.Transactions.TransactionManager.Instance.EnsureInTransaction(document);
                    var revitAnalyticalMember = Autodesk.Revit.DB.Structure.AnalyticalMember.Create(document, revitCurve);
                    RevitServices.Transactions.TransactionManager.Instance.TransactionTaskDone();

                    // The false flag passed with the wrapper is kept consistently in every call in
                    // this class.
                    return ElementWrapper.ToDSType(revitAnalyticalMember, false);
                }
                
                return null;
            }
            catch (Exception ex)
            {
                // Any failure is logged as a Dynamo warning and turned into null, so the node
                // yields null instead of stopping the graph.
                LogWarningMessageEvents.OnLogWarningMessage(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Create Analytical Member by Curve and Properties
        /// </summary>
        /// <param name="curve">Curve <see cref="Curve"/></param>
        /// <param name="structuralRole">Structural Role <see cref="AnalyticalStructuralRole"/></param>
        /// <param name="material">Material <see cref="Material"/></param>
        /// <param name="type">Section Type <see cref="FamilySymbol"/></param>
        /// <param name="angle">Rotation angle</param>
        /// <returns name="analiticalMember">AnalyticalMember <see cref="Element"/> </returns>
        [NodeCategory("Create")]
        public static Element ByCurveAndProperties(Curve curve, AnalyticalStructuralRole structuralRole, Revit.Elements.Material material, Element type, double angle)
        {
            try
            {
                var document = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;
                var revitCurve = Revit.GeometryConversion.ProtoToRevitCurve.ToRevitType(curve);

                if (revitCurve != null)
                {
                    // Creation and all four property setters run within one transaction task. Each
                    // setter calls EnsureInTransaction and TransactionTaskDone again inside it.
                    RevitServices.Transactions.TransactionManager.Instance.EnsureInTransaction(document);
                    var revitAnalyticalMember = Autodesk.Revit.DB.Structure.AnalyticalMember.Create(document, revitCurve);
                    // The member is wrapped before the setters run because they take the wrapper
                    // and read its InternalElement.
                    Element analyticalMember = ElementWrapper.ToDSType(revitAnalyticalMember, false);
                    // Role is set first and material second. Section type is set third, and a type
                    // outside the column or framing categories, or one the member rejects as a
                    // section, is skipped silently.
                    SetStructuralRole(analyticalMember, structuralRole);
                    SetMaterial(analyticalMember, material);
                    SetSectionType(analyticalMember, type);
                    SetRotation(analyticalMember, angle);
                    RevitServices.Transactions.TransactionManager.Instance.TransactionTaskDone();

                    return analyticalMember;
                }

                return null;
            }
            catch (Exception ex)
            {
                // A failure in any setter ends here, so the member may already exist in the
                // document even though the node returns null.
                LogWarningMessageEvents.OnLogWarningMessage(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Create <see cref="Autodesk.Revit.DB.Structure.AnalyticalMember"/> based on <see cref="Revit.Elements.Element"/>, inherit its properties and add association.
        /// </summary>
        /// <param name="element">Revit Element to be a parent of Analytical Member <see cref="Revit.Elements.Element"/>.</param>
        /// <param name="inheritProperties">Make Structural Role, Section Type, Rotation and Material of Analytical Member based on its parent values or not.</param>
        /// <param name="addAssociation">Add association with analytical member input element or not.</param>
        /// <returns>AnalyticalMember. <see cref="Autodesk.Revit.DB.Structure.AnalyticalMember"/></returns>
        [NodeCategory("Create")]
        public static Element ByElementLocationLine(Element element, bool? inheritProperties = true, bool? addAssociation = true)
        {
            // Any other category yields null without touching the document.
            if(ElementIsStructuralFraming(element))
            {
                var revitElement = element.InternalElement;
                var locationLine = LocationLine(element);
                var revitCurve = Revit.GeometryConversion.ProtoToRevitCurve.ToRevitType(locationLine);                
                var document = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;

                Autodesk.Revit.DB.Structure.AnalyticalMember analyticalMember = null;
                // The association manager is looked up once and used both to reuse a linked member
                // and to add or remove the link afterwards.
                var analyticalToPhysicalAssociationManager = AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(document);
                // Without an association manager no member is made.
                if (analyticalToPhysicalAssociationManager == null) return null;
                
                if(analyticalToPhysicalAssociationManager != null)
                {
                    RevitServices.Transactions.TransactionManager.Instance.EnsureInTransaction(document);
                    // Check if there is already an Analytical Member for this element
                    if (analyticalToPhysicalAssociationManager.HasAssociation(revitElement.Id))
                    {
                        // Reached only when the framing element already has an association, so it
                        // is updated in place by reusing the associated member and giving it the
                        // new location line, rather than creating a duplicate.
                        analyticalMember = GetAssociatedElement(element).InternalElement as Autodesk.Revit.DB.Structure.AnalyticalMember;
                        analyticalMember.SetCurve(revitCurve);
                    }
                    else
                    {
                        analyticalMember = Autodesk.Revit.DB.Structure.AnalyticalMember.Create(document, revitCurve);
                    }
                    RevitServices.Transactions.TransactionManager.Instance.TransactionTaskDone();
                }

                // A null addAssociation leaves any existing link unchanged; only an explicit true
                // adds a link and only an explicit false removes one.
                if (addAssociation == true)
                {
                    // Checked again after the transaction, so a member reused from an existing
                    // association is not linked a second time.
                    if (!analyticalToPhysicalAssociationManager.HasAssociation(revitElement.Id))
                    {
                        analyticalToPhysicalAssociationManager.AddAssociation(analyticalMember.Id, revitElement.Id);
                    }
                }
                else if (addAssociation == false)
                {
                    if (analyticalToPhysicalAssociationManager.HasAssociation(revitElement.Id))
                    {
                        analyticalToPhysicalAssociationManager.RemoveAssociation(revitElement.Id);
                    }
                }

                var analyticalMemberDS = ElementWrapper.ToDSType(analyticalMember, false);

                // The properties are copied after the member is created or reused and after the
                // association step, so they apply on both paths. Each setter opens and closes its
                // own transaction step.
                if (inheritProperties == true)
                {
                    SetStructuralRoleBasedOnPM(element, analyticalMemberDS);
                    SetSectionTypeBasedOnPM(element, analyticalMemberDS);
                    SetSectionRotationBasedOnPM(element, analyticalMemberDS);
                    SetStructuralMaterialBasedOnPM(element, analyticalMemberDS);
                }

                return analyticalMemberDS;
            }
            return null;
        }

        /// <summary>
        /// Associate an <see cref="Revit.Elements.Element"/> with a <see cref="Autodesk.Revit.DB.Structure.AnalyticalMember"/> or vice versa.
        /// </summary>
        /// <param name="analyticalMember">Analytical Member to be attached <see cref="Revit.Elements.Element"/></param>
        /// <param name="physicalMember">Revit Element to be attached <see cref="Revit.Elements.Element"/></param>
        /// <param name="editExistingAssociation">Breaks previous element connection in case of association with new element <see cref="bool"/></param>
        /// <returns name="result"> True in case of success <see cref="bool"/></returns>
        public static bool AssociateElement(Element analyticalMember, Element physicalMember, bool editExistingAssociation = false)
        {
            // Check if input elements belong to the allowed categories
            if (analyticalMember != null && physicalMember != null)
            {
                // Both inputs must be given for this check. The list also
                // admits analytical nodes, so a node may take the place of a member.
                var categoryIds = new List<Autodesk.Revit.DB.BuiltInCategory> {
                    Autodesk.Revit.DB.BuiltInCategory.OST_StructuralFraming,
                    Autodesk.Revit.DB.BuiltInCategory.OST_StructuralColumns,
                    Autodesk.Revit.DB.BuiltInCategory.OST_AnalyticalNodes,
                    Autodesk.Revit.DB.BuiltInCategory.OST_AnalyticalMember
                };
                // The physical element is checked against the same list as the analytical element:
                // framing, columns, analytical nodes and analytical members.
                if (!categoryIds.Contains((Autodesk.Revit.DB.BuiltInCategory) analyticalMember.GetCategory.Id) || !categoryIds.Contains((Autodesk.Revit.DB.BuiltInCategory) physicalMember.GetCategory.Id))
                {
                    throw new Exception("Wrong category of the input element.");
                }
            }

            var document = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;
            var manager = AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(document);
            // When the document offers no association manager, nothing is linked and the call
            // returns false instead of throwing.
            if (manager == null) return false;

            bool analyticalMemberHasAssociation = analyticalMember != null && manager.HasAssociation(analyticalMember.InternalElement.Id);
            bool structureMemberHasAssociation = physicalMember != null && manager.HasAssociation(physicalMember.InternalElement.Id);

            if(analyticalMember != null && physicalMember != null)
            {
                // With editExistingAssociation set, the existing link of each input is broken. The
                // physical side is asked again, as the first removal may have freed it.
                if (analyticalMemberHasAssociation && editExistingAssociation)
                {
                    RevitServices.Transactions.TransactionManager.Instance.EnsureInTransaction(document);
                    manager.RemoveAssociation(analyticalMember.InternalElement.Id);
                    RevitServices.Transactions.TransactionManager.Instance.TransactionTaskDone();
                }
                if (manager.HasAssociation(physicalMember.InternalElement.Id) && editExistingAssociation)
                {
                    RevitServices.Transactions.TransactionManager.Instance.EnsureInTransaction(document);
                    manager.RemoveAssociation(physicalMember.InternalElement.Id);
                    RevitServices.Transactions.TransactionManager.Instance.TransactionTaskDone();
                }
                else if ((analyticalMemberHasAssociation || structureMemberHasAssociation) && !editExistingAssociation)
                {
                    return false;
                }

                // The new link is added in its own transaction step, after any removal above has
                // been committed.
                RevitServices.Transactions.TransactionManager.Instance.EnsureInTransaction(document);
                manager.AddAssociation(analyticalMember.InternalElement.Id, physicalMember.InternalElement.Id);
                RevitServices.Transactions.TransactionManager.Instance.TransactionTaskDone();
            }
            // True is also returned when either input is null and no link was made.
            return true;
        }

        /// <summary>
        /// Set Structural Role based on parent <see cref="Revit.Elements.Element"/>  
        /// </summary>
        /// <param name="element">Parent Analytical Member. <see cref="Revit.Elements.Element"/></param>
        /// <param name="analiticalMember">Analytical Member. <see cref="Revit.Elements.Element"/></param>
        private static void SetStructuralRoleBasedOnPM(Element element, Element analiticalMember)
        {
            var revitElement = element.InternalElement;
            // Elements that are neither columns nor framing get StructuralRoleUnset, which
            // overwrites any role already set on the member.
            var role = Autodesk.Revit.DB.Structure.AnalyticalStructuralRole.StructuralRoleUnset;

            switch (revitElement.Category.BuiltInCategory)
            {
                case Autodesk.Revit.DB.BuiltInCategory.OST_StructuralColumns:
                    role = Autodesk.Revit.DB.Structure.AnalyticalStructuralRole.StructuralRoleColumn;
                    break;
                case Autodesk.Revit.DB.BuiltInCategory.OST_StructuralFraming:
                    role = Autodesk.Revit.DB.Structure.AnalyticalStructuralRole.StructuralRoleBeam;
                    break;
                default:
                    role = Autodesk.Revit.DB.Structure.AnalyticalStructuralRole.StructuralRoleUnset;
                    break;
            }

            SetStructuralRole(analiticalMember, role);
        }

        /// <summary>
        /// Set Section Type based on parent <see cref="Revit.Elements.Element"/>  
        /// </summary>
        /// <param name="element">Parent Analytical Member. <see cref="Revit.Elements.Element"/></param>
        /// <param name="analiticalMember">Analytical Member. <see cref="Revit.Elements.Element"/></param>
        private static void SetSectionTypeBasedOnPM(Element element, Element analiticalMember)
        {
            var document = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;
            var revitElement = element.InternalElement;

            // The physical element's own type is offered as the section type. SetSectionType
            // applies it only if it is a column or framing type that the member accepts as a valid
            // section.
            var sectionTypeId = revitElement.GetTypeId();
            var sectionType = document.GetElement(sectionTypeId) as Autodesk.Revit.DB.ElementType;
            var sectionTypeDS = ElementWrapper.ToDSType(sectionType, false);

            SetSectionType(analiticalMember, sectionTypeDS);
        }

        /// <summary>
        /// Set Section Rotation based on parent <see cref="Revit.Elements.Element"/>  
        /// </summary>
        /// <param name="element">Parent Analytical Member. <see cref="Revit.Elements.Element"/></param>
        /// <param name="analiticalMember">Analytical Member. <see cref="Revit.Elements.Element"/></param>
        private static void SetSectionRotationBasedOnPM(Element element, Element analiticalMember)
        {
            var revitElement = element.InternalElement;
            // The physical element's rotation parameter value is copied unchanged into the
            // member's bend direction angle, in Revit internal units.
            var parameter = revitElement.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.ROTATE_BY_CATEGORY);
            var angle = parameter.AsDouble();

            SetRotation(analiticalMember, angle);
        }

        /// <summary>
        /// Set Structural Material based on parent <see cref="Revit.Elements.Element"/>  
        /// </summary>
        /// <param name="element">Parent Analytical Member. <see cref="Revit.Elements.Element"/></param>
        /// <param name="analiticalMember">Analytical Member. <see cref="Revit.Elements.Element"/></param>
        private static void SetStructuralMaterialBasedOnPM(Element element, Element analiticalMember)
        {
            var document = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;
            var revitElement = element.InternalElement;
            var parameter = revitElement.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.STRUCTURAL_MATERIAL_PARAM);
            var materialId = parameter == null ? Autodesk.Revit.DB.ElementId.InvalidElementId : parameter.AsElementId();
            var material = document.GetElement(materialId) as Autodesk.Revit.DB.Material;
            var materialDS = material == null ? null : ElementWrapper.ToDSType(material, false);

            // The material is applied only when the parameter names a material.
            if(materialDS != null)
                SetMaterial(analiticalMember, materialDS as Revit.Elements.Material);
        }

        /// <summary>
        /// Check if input <see cref="Revit.Elements.Element"/> is structural framing.
        /// </summary>
        /// <param name="element">Structural Framing <see cref="Revit.Elements.Element"/></param>
        /// <returns name="result"> True if input element is structural framing <see cref="bool"/></returns>
        private static bool ElementIsStructuralFraming(Element element)
        {
            var revitElement = element.InternalElement;

            // Only OST_StructuralFraming counts here. Columns are rejected, so
            // ByElementLocationLine returns null for them.
            switch (revitElement.Category.BuiltInCategory)
            {
                case Autodesk.Revit.DB.BuiltInCategory.OST_StructuralFraming:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Get Location Line Curve <see cref="Curve"/> of Structural Framing <see cref="Revit.Elements.Element"/>.
        /// </summary>
        /// <param name="element">Structural Framing <see cref="Revit.Elements.Element"/></param>
        /// <returns name="curve"> Location Line Curve <see cref="Curve"/></returns>
        [NodeCategory("Query")]
        private static Curve LocationLine(Element element)
        {
            if (ElementIsStructuralFraming(element))
            {
                // Returns null when the element's location is not a curve, for example a point
                // location.
                var curve = element.GetLocation() as Curve;
                return curve;
            }
            return null;
        }

        /// <summary>
        /// Works on any AnalyticalElement, so the role can be set on members and on other
        /// analytical elements alike.
        /// </summary>
        public static Element SetStructuralRole(Element analiticalMember, Autodesk.Revit.DB.Structure.AnalyticalStructuralRole structuralRole)
        {
            var document = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;
            var revitAnalytical = analiticalMember.InternalElement as Autodesk.Revit.DB.Structure.AnalyticalElement;
            RevitServices.Transactions.TransactionManager.Instance.EnsureInTransaction(document);
            revitAnalytical.StructuralRole = structuralRole;
            RevitServices.Transactions.TransactionManager.Instance.TransactionTaskDone();

            return ElementWrapper.ToDSType(revitAnalytical, false);
        }

        /// <summary>
        /// The type is accepted only if it belongs to the column or framing category and the member
        /// reports it as a valid section type; otherwise the member keeps its current section. The
        /// member is returned in either case.
        /// </summary>
        public static Element SetSectionType(Element analiticalMember, Element type)
        {
            var document = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;
            var revitAnalytical = analiticalMember.InternalElement as Autodesk.Revit.DB.Structure.AnalyticalMember;
            var revitType = type.InternalElement;
            RevitServices.Transactions.TransactionManager.Instance.EnsureInTransaction(document);
            if(revitType != null)
            {
                var category = revitType.Category;
                switch (category.BuiltInCategory)
                {
                    case Autodesk.Revit.DB.BuiltInCategory.OST_StructuralColumns:
                    case Autodesk.Revit.DB.BuiltInCategory.OST_StructuralFraming:
                        if (revitAnalytical.IsValidSectionTypeId(revitType.Id))
                            revitAnalytical.SectionTypeId = revitType.Id;
                        break;
                    default:
                        break;
                }
            }
            RevitServices.Transactions.TransactionManager.Instance.TransactionTaskDone();

            return ElementWrapper.ToDSType(revitAnalytical, false);
        }

        /// <summary>
        /// The angle is written directly to STRUCTURAL_BEND_DIR_ANGLE and is read in Revit internal
        /// units, radians.
        /// </summary>
        public static Element SetRotation(Element analiticalMember, double angle)
        {
            var document = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;
            var revitAnalytical = analiticalMember.InternalElement as Autodesk.Revit.DB.Structure.AnalyticalMember;
            RevitServices.Transactions.TransactionManager.Instance.EnsureInTransaction(document);
            var parameter = revitAnalytical.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE);
            parameter.Set(angle);
            RevitServices.Transactions.TransactionManager.Instance.TransactionTaskDone();

            return ElementWrapper.ToDSType(revitAnalytical, false);
        }

        /// <summary>
        /// Sets the analytical element's MaterialId from the material's Id.
        /// </summary>
        public static Element SetMaterial(Element analiticalMember, Revit.Elements.Material material)
        {
            var document = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;
            var elementRevitAnalytical = analiticalMember.InternalElement as Autodesk.Revit.DB.Structure.AnalyticalElement;
            var materialRevit = material.InternalElement as Autodesk.Revit.DB.Material;
            RevitServices.Transactions.TransactionManager.Instance.EnsureInTransaction(document);
            elementRevitAnalytical.MaterialId = materialRevit.Id;
            RevitServices.Transactions.TransactionManager.Instance.TransactionTaskDone();

            return ElementWrapper.ToDSType(elementRevitAnalytical, false);
        }

        /// <summary>
        /// Works in both directions: for a physical element it returns the linked analytical
        /// member, and for an analytical member it returns the linked physical element.
        /// </summary>
        [NodeCategory("Query")]
        public static Element GetAssociatedElement(Element element)
        {
            var document = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;
            var manager = AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(document);
            var revitElement = element.InternalElement;
            var associatedId = manager.GetAssociatedElementId(revitElement.Id);
            // When no element is linked, the lookup yields no element and the node returns null.
            var associatedElement = document.GetElement(associatedId);

            if (associatedElement == null) return null;
            else return ElementWrapper.ToDSType(associatedElement, false);
        }
    }
}
