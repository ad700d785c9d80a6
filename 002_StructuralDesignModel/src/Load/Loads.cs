/*
 * Creates Revit point, area and line loads on a host element from Dynamo inputs, and answers two
 * yes/no queries on existing loads. Each create node fills null vectors with defaults, rescales
 * them through ConvertVectorUnits according to the document's display unit system, and converts
 * them to Revit XYZ. It then resolves the load type, either the project default or a given type,
 * and inside one Dynamo transaction creates the load and sets its case and orientation. An
 * exception thrown inside a create node's try is logged as a warning and the node returns null.
 */
using System;
using System.Text;

using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

using RevitServices.Persistence;

using DynamoUnits = Autodesk.DesignScript.Geometry;
using Revit.GeometryConversion;
using static Revit.Elements.ElementWrapper;
using Dynamo.Graph.Nodes;
using Autodesk.DesignScript.Runtime;
using RevitServices.Transactions;
using DynamoServices;

namespace StructuralDesign.Model.Load
{
    public static class Loads
    {
        [NodeCategory("Create")]
        public static Revit.Elements.Element HostedPointLoad(
            Revit.Elements.Element hostElement,
            Revit.Elements.Element loadCase,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")]
            Autodesk.DesignScript.Geometry.Vector forceVector = null,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")]
            Autodesk.DesignScript.Geometry.Vector momentVector = null,
            string selector = "StartOrBase",
            string orientTo = "Project",
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] Revit.Elements.Element pointLoadType = null
            )
        {
            // This runs before the try block, so anything it throws reaches Dynamo without the
            // warning-and-null handling below.
            Protect.CheckVersion();

            try
            {
                Document dbDoc = DocumentManager.Instance.CurrentDBDocument;
                Element elem = hostElement == null ? null : hostElement.InternalElement;
                LoadCase lCase = loadCase == null ? null : (LoadCase)loadCase.InternalElement;
                // A null force defaults to 1000 downward along Z and a null moment to zero. These
                // defaults are in input units and still go through ConvertVectorUnits.
                if (forceVector == null) forceVector = DynamoUnits.Vector.ByCoordinates(0.0, 0.0, -1000.0);
                if (momentVector == null) momentVector = DynamoUnits.Vector.ByCoordinates(0.0, 0.0, 0.0);
                // The force takes the "point" branch and the moment takes the "point2" branch. In
                // a metric document, meters-to-feet turns the default (0, 0, -1000) into about (0,
                // 0, -3280.84).
                forceVector = ConvertVectorUnits(forceVector, "point");
                momentVector = ConvertVectorUnits(momentVector, "point2");
                DynamoUnits.Vector dynamoForceVector = forceVector;
                DynamoUnits.Vector dynamoMomentVector = momentVector;
                // Passing false keeps the components as ConvertVectorUnits left them, with no
                // further length scaling by the conversion library.
                XYZ pointForceVector = dynamoForceVector.ToRevitType(false);
                XYZ pointMomentVector = dynamoMomentVector.ToRevitType(false);
                // TryParse is case-sensitive and its result is ignored. A string that names no
                // member leaves sel, and orient below, at the enum's default value with no
                // warning.
                AnalyticalElementSelector sel; Enum.TryParse(selector, out sel);
                LoadOrientTo orient; Enum.TryParse(orientTo, out orient);
                ElementId pointLoadTypeId = null; PointLoadType pointLoadTypeElem = null;

                // With no type given, only the existence of a project default is checked.
                // pointLoadTypeElem stays null, and that null is what PointLoad.Create receives.
                if (pointLoadType == null)
                {
                    pointLoadTypeId = dbDoc.GetDefaultElementTypeId(ElementTypeGroup.PointLoadType);

                    if (pointLoadTypeId == ElementId.InvalidElementId || pointLoadTypeId == null)
                    {
                        LogWarningMessageEvents.OnLogWarningMessage("Missing default Point Load Type in the project.");
                        return null;
                    }
                }
                else
                {
                    // A given type is looked up by its id and cast, so an element that is not a
                    // point load type throws InvalidCastException into the catch.
                    pointLoadTypeId = pointLoadType.InternalElement.Id;
                    pointLoadTypeElem = (PointLoadType)dbDoc.GetElement(pointLoadTypeId);
                }

                // The load case id is read before the load is created, so a null case creates nothing.
                ElementId lCaseId = lCase.Id;
                // Creation and the LoadCaseId and OrientTo assignments change the document, so
                // they must stay between EnsureInTransaction and TransactionTaskDone. A null host
                // throws at elem.Id after the transaction is opened, and ends in the catch.
                TransactionManager.Instance.EnsureInTransaction(dbDoc);
                PointLoad pointLoad = PointLoad.Create(dbDoc, elem.Id, sel, pointForceVector, pointMomentVector, pointLoadTypeElem);
                pointLoad.LoadCaseId = lCaseId;
                pointLoad.OrientTo = orient;
                TransactionManager.Instance.TransactionTaskDone();
                // Outputs
                return pointLoad.ToDSType(false);
            }
            catch (Exception e)
            {
                LogWarningMessageEvents.OnLogWarningMessage(e.Message);
                return null;
            }
        }

        [NodeCategory("Create")]
        public static Revit.Elements.Element HostedAreaLoad(
            Revit.Elements.Element hostElement,
            Revit.Elements.Element loadCase,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")]
            Autodesk.DesignScript.Geometry.Vector forceVector = null,
            string orientTo = "Project",
            bool isProjected = false,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] Revit.Elements.Element areaLoadType = null
            )
        {
            // The area node follows the same steps as HostedPointLoad but has no moment vector. It
            // also sets IsProjected.
            Protect.CheckVersion();

            try
            {
                Document dbDoc = DocumentManager.Instance.CurrentDBDocument;
                Element elem = hostElement == null ? null : hostElement.InternalElement;
                LoadCase lCase = loadCase == null ? null : (LoadCase)loadCase.InternalElement;
                if (forceVector == null) forceVector = DynamoUnits.Vector.ByCoordinates(0.0, 0.0, -1000.0);
                // Area forces take ConvertVectorUnits' fallback branch. In a metric document that
                // converts feet to meters, so the default (0, 0, -1000) becomes (0, 0, -304.8). In
                // an imperial document each component is divided by factor_kgs_to_lbs.
                forceVector = ConvertVectorUnits(forceVector, "area");
                DynamoUnits.Vector dynamoForceVector = forceVector;
                XYZ areaForceVector = dynamoForceVector.ToRevitType(false);
                LoadOrientTo orient; Enum.TryParse(orientTo, out orient);
                ElementId areaLoadTypeId = null; AreaLoadType areaLoadTypeElem = null;

                // As in the point node, the default type is only checked for existence, and a null
                // areaLoadTypeElem is passed on to AreaLoad.Create.
                if (areaLoadType == null)
                {
                    areaLoadTypeId = dbDoc.GetDefaultElementTypeId(ElementTypeGroup.AreaLoadType);

                    if (areaLoadTypeId == ElementId.InvalidElementId || areaLoadTypeId == null)
                    {
                        LogWarningMessageEvents.OnLogWarningMessage("Missing default Area Load Type in the project.");
                        return null;
                    }
                }
                else
                {
                    areaLoadTypeId = areaLoadType.InternalElement.Id;
                    areaLoadTypeElem = (AreaLoadType)dbDoc.GetElement(areaLoadTypeId);
                }

                // The load case id is read before the load is created, so a null case creates nothing.
                ElementId lCaseId = lCase.Id;
                // IsProjected is set after creation, inside the same transaction as the load case
                // and the orientation.
                TransactionManager.Instance.EnsureInTransaction(dbDoc);
                AreaLoad areaLoad = AreaLoad.Create(dbDoc, elem.Id, areaForceVector, areaLoadTypeElem);
                areaLoad.LoadCaseId = lCaseId;
                areaLoad.OrientTo = orient;
                areaLoad.IsProjected = isProjected;
                TransactionManager.Instance.TransactionTaskDone();
                // Outputs
                return areaLoad.ToDSType(false);
            }
            catch (Exception e)
            {
                LogWarningMessageEvents.OnLogWarningMessage(e.Message);
                return null;
            }
        }

        [NodeCategory("Create")]
        public static Revit.Elements.Element HostedLineLoad(
            Revit.Elements.Element hostElement,
            Revit.Elements.Element loadCase,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")]
            Autodesk.DesignScript.Geometry.Vector forceVector1 = null,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")]
            Autodesk.DesignScript.Geometry.Vector forceVector2 = null,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")]
            Autodesk.DesignScript.Geometry.Vector momentVector1 = null,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")]
            Autodesk.DesignScript.Geometry.Vector momentVector2 = null,
            string orientTo = "Project",
            bool isProjected = false,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] Revit.Elements.Element lineLoadType = null
            )
        {
            Protect.CheckVersion();

            try
            {
                Document dbDoc = DocumentManager.Instance.CurrentDBDocument;
                Element elem = hostElement == null ? null : hostElement.InternalElement;
                // Both ends default to the same downward force of 1000 and a zero moment, so
                // leaving out the second-end inputs gives equal values at both ends.
                if (forceVector1 == null) forceVector1 = DynamoUnits.Vector.ByCoordinates(0.0, 0.0, -1000.0);
                if (momentVector1 == null) momentVector1 = DynamoUnits.Vector.ByCoordinates(0.0, 0.0, 0.0);
                if (forceVector2 == null) forceVector2 = DynamoUnits.Vector.ByCoordinates(0.0, 0.0, -1000.0);
                if (momentVector2 == null) momentVector2 = DynamoUnits.Vector.ByCoordinates(0.0, 0.0, 0.0);
                // Unlike the point and area nodes, the vectors are converted only when the display
                // unit system is imperial. ConvertVectorUnits then divides each component by
                // factor_kgs_to_lbs, so 1.0 becomes about 14593.9. In any other unit system the
                // vectors reach ToRevitType unchanged.
                string unit = dbDoc.DisplayUnitSystem.ToString();
                if (unit.ToLower() == "imperial")
                {
                    forceVector1 = ConvertVectorUnits(forceVector1, "line");
                    momentVector1 = ConvertVectorUnits(momentVector1, "line");
                    forceVector2 = ConvertVectorUnits(forceVector2, "line");
                    momentVector2 = ConvertVectorUnits(momentVector2, "line");
                }
                DynamoUnits.Vector dynamoForceVector1 = forceVector1;
                DynamoUnits.Vector dynamoMomentVector1 = momentVector1;
                XYZ lineForceVector1 = dynamoForceVector1.ToRevitType(false);
                XYZ lineMomentVector1 = dynamoMomentVector1.ToRevitType(false);
                DynamoUnits.Vector dynamoForceVector2 = forceVector2;
                DynamoUnits.Vector dynamoMomentVector2 = momentVector2;
                XYZ lineForceVector2 = dynamoForceVector2.ToRevitType(false);
                XYZ lineMomentVector2 = dynamoMomentVector2.ToRevitType(false);
                // The load case is read here, after the vectors. A wrong element type fails the
                // cast and is logged as a warning.
                LoadCase lCase = loadCase == null ? null : (LoadCase)loadCase.InternalElement;
                LoadOrientTo orient; Enum.TryParse(orientTo, out orient);
                ElementId lineLoadTypeId = null; LineLoadType lineLoadTypeElem = null;

                // The line load type is resolved the same way as in the point and area nodes. With
                // no type given, a null lineLoadTypeElem goes to Create.
                if (lineLoadType == null)
                {
                    lineLoadTypeId = dbDoc.GetDefaultElementTypeId(ElementTypeGroup.LineLoadType);

                    if (lineLoadTypeId == ElementId.InvalidElementId || lineLoadTypeId == null)
                    {
                        LogWarningMessageEvents.OnLogWarningMessage("Missing default Line Load Type in the project.");
                        return null;
                    }
                }
                else
                {
                    lineLoadTypeId = lineLoadType.InternalElement.Id;
                    lineLoadTypeElem = (LineLoadType)dbDoc.GetElement(lineLoadTypeId);
                }

                // The load case id is read before the load is created, so a null case creates nothing.
                ElementId lCaseId = lCase.Id;
                TransactionManager.Instance.EnsureInTransaction(dbDoc);
                // Create takes only the first-end force and moment. The second-end values are
                // assigned afterwards through ForceVector2 and MomentVector2, within the same
                // transaction.
                LineLoad lineLoad = LineLoad.Create(dbDoc, elem.Id, lineForceVector1, lineMomentVector1, lineLoadTypeElem);
                lineLoad.LoadCaseId = lCaseId;
                lineLoad.OrientTo = orient;
                lineLoad.ForceVector2 = lineForceVector2;
                lineLoad.MomentVector2 = lineMomentVector2;
                lineLoad.IsProjected = isProjected;
                TransactionManager.Instance.TransactionTaskDone();
                // Outputs
                return lineLoad.ToDSType(false);
            }
            catch (Exception e)
            {
                LogWarningMessageEvents.OnLogWarningMessage(e.Message);
                return null;
            }
        }

        [NodeCategory("Query")]
        public static bool IsLineLoadUniform(Revit.Elements.Element lineLoad)
        {
            // There is no try block here, so a null input or an element that is not a LineLoad
            // throws to Dynamo instead of returning null with a warning.
            LineLoad load = lineLoad == null ? null : (LineLoad)lineLoad.InternalElement;
            return load.IsUniform;
        }

        [NodeCategory("Query")]
        public static bool IsLoadHosted(Revit.Elements.Element load)
        {
            // As with IsLineLoadUniform, a null input or a non-load element throws directly. The
            // cast to LoadBase accepts point, line and area loads alike.
            LoadBase lBase = load == null ? null : (LoadBase)load.InternalElement;
            return lBase.IsHosted;
        }

        /// <summary>
        /// Rescales each component by a rule chosen from the document's display unit system and
        /// from loadType, and returns a new vector. With metric, "point" converts meters to feet
        /// and "point2" divides by a product of three factors. Any other loadType converts feet to
        /// meters. With imperial, every loadType divides by factor_kgs_to_lbs. Any other unit
        /// system copies the components unchanged.
        /// </summary>
        private static Autodesk.DesignScript.Geometry.Vector ConvertVectorUnits(Autodesk.DesignScript.Geometry.Vector vector, string loadType)
        {
            double x = vector.X; double y = vector.Y; double z = vector.Z;
            // factor_m_to_ft and factor_kn_to_klbf are used only in the "point2" product. The
            // other branches use UnitUtils or factor_kgs_to_lbs alone.
            double factor_kgs_to_lbs = 0.00006852176585679177;
            double factor_m_to_ft = 0.3048;
            double factor_kn_to_klbf = 4448.2216152605;
            Document dbDoc = DocumentManager.Instance.CurrentDBDocument;
            // The enum name is lowercased before the comparisons, so they match whatever case
            // ToString returns.
            string unit = dbDoc.DisplayUnitSystem.ToString();
            if (unit.ToLower() == "metric")
            {
                if (loadType == "point")
                {
                    x = UnitUtils.Convert(x, UnitTypeId.Meters, UnitTypeId.Feet);
                    y = UnitUtils.Convert(y, UnitTypeId.Meters, UnitTypeId.Feet);
                    z = UnitUtils.Convert(z, UnitTypeId.Meters, UnitTypeId.Feet);
                }
                else if (loadType == "point2")
                {
                    // The divisor is the product of the three factors, about 0.0929, so a moment
                    // component of 1.0 becomes about 10.764.
                    x = (x * 1.0) / (factor_kgs_to_lbs * factor_m_to_ft * factor_kn_to_klbf);
                    y = (y * 1.0) / (factor_kgs_to_lbs * factor_m_to_ft * factor_kn_to_klbf);
                    z = (z * 1.0) / (factor_kgs_to_lbs * factor_m_to_ft * factor_kn_to_klbf);
                }
                else
                {
                    // This fallback serves "area" and "line" alike. In the shown callers only the
                    // area node reaches it, because the line node converts only in imperial
                    // documents.
                    x = UnitUtils.Convert(x, UnitTypeId.Feet, UnitTypeId.Meters);
                    y = UnitUtils.Convert(y, UnitTypeId.Feet, UnitTypeId.Meters);
                    z = UnitUtils.Convert(z, UnitTypeId.Feet, UnitTypeId.Meters);
                }
            }
            else if (unit.ToLower() == "imperial")
            {
                // Here loadType is not consulted: point forces, moments, area and line vectors are
                // all divided by the same factor.
                x = (x * 1.0) / factor_kgs_to_lbs;
                y = (y * 1.0) / factor_kgs_to_lbs;
                z = (z * 1.0) / factor_kgs_to_lbs;
            }
            Autodesk.DesignScript.Geometry.Vector result = Autodesk.DesignScript.Geometry.Vector.ByCoordinates(x, y, z);
            return result;
        }
    }
}
