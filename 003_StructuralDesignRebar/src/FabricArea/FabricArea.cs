using Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Runtime;
using Dynamo.Graph.Nodes;
using Revit.Elements;
using Revit.GeometryConversion;
using RevitServices.Persistence;
using RevitServices.Transactions;
using System;
using System.Collections.Generic;
using DSElement = Revit.Elements.Element;
using RevitElement = Autodesk.Revit.DB.Element;
using RevitFabricArea = Autodesk.Revit.DB.Structure.FabricArea;

namespace StructuralDesign.Rebar.FabricArea
{
#if RELEASE2020
	[SupressImportIntoVM]
	#endif
    public static class FabricArea
    {
        /// <summary>
        /// This node will create a FabricArea object to model fabric sheet in Revit.
        /// </summary>
        ///
        /// <param name="hostElement">The Revit Element that is the host for FabricSheet Creation.</param>
        /// <param name="majorDirection">Unit vector that defines the major direction.</param>
        /// <param name="fabricSheetTypeId">Fabric sheet type. This determines the reinforcement type that will be used for this FabricArea.</param>
        /// <param name="location">Which side of the fabric's host element layer at which the fabric is located.</param>
        /// <param name="lapSplicePosition">Position of the lap-splice</param>
        /// <param name="additionalCoverOffset">A positive or negative value that describes the distance at which the fabric set should project from the face of the center of the host element.</param>
        ///
        /// <returns>FabricSheets</returns>
        [NodeCategory("Create")]
        public static DSElement Create(
            DSElement hostElement,
            Vector majorDirection,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] DSElement fabricSheetTypeId = null,
            string location = "TopOrExternal",
            string lapSplicePosition = "Aligned",
            double additionalCoverOffset = 0
        )
        {
            StructuralDesign.Rebar.Protection.CheckVersion();

            Autodesk.Revit.DB.Document document = DocumentManager.Instance.CurrentDBDocument;
            var host = hostElement == null ? null : hostElement.InternalElement;
            var majorDir = majorDirection.ToRevitType(false);

            Autodesk.Revit.DB.Structure.FabricLocation location_type;
            if (location == "BottomOrInternal")
                location_type = Autodesk.Revit.DB.Structure.FabricLocation.BottomOrInternal;
            else if (location == "TopOrExternal")
                location_type = Autodesk.Revit.DB.Structure.FabricLocation.TopOrExternal;
            else
            {
                DynamoServices.LogWarningMessageEvents.OnLogWarningMessage("Invalid location parameter.");
                return null;
            }

            var lapSplice_Position = StringToFabricLapSplicePosition(lapSplicePosition);

            // Begin transaction
            TransactionManager.Instance.EnsureInTransaction(document);

            Autodesk.Revit.DB.ElementId fabricSheetTypeId_;
            if (fabricSheetTypeId == null)
            {
                fabricSheetTypeId_ = document.GetDefaultElementTypeId(Autodesk.Revit.DB.ElementTypeGroup.FabricSheetType);
                if (fabricSheetTypeId_ == Autodesk.Revit.DB.ElementId.InvalidElementId || fabricSheetTypeId_ == null)
                    fabricSheetTypeId_ = Autodesk.Revit.DB.Structure.FabricSheetType.CreateDefaultFabricSheetType(document);
            }
            else
            {
                fabricSheetTypeId_ = fabricSheetTypeId.InternalElement.Id;
            }

            Autodesk.Revit.DB.ElementId fabricAreaTypeId = document.GetDefaultElementTypeId(Autodesk.Revit.DB.ElementTypeGroup.FabricAreaType);
            if (fabricAreaTypeId.IntegerValue < 1)
            {
                fabricAreaTypeId = Autodesk.Revit.DB.Structure.FabricAreaType.CreateDefaultFabricAreaType(document);
            }

            var fabricArea = RevitFabricArea.Create(document, host, majorDir, fabricAreaTypeId, fabricSheetTypeId_);
            fabricArea.FabricLocation = location_type;
            fabricArea.LapSplicePosition = lapSplice_Position;
            fabricArea.CoverOffset = ConvertUserUnits(additionalCoverOffset);

            // End transaction
            TransactionManager.Instance.TransactionTaskDone();
            TransactionManager.Instance.ForceCloseTransaction();

            return ElementWrapper.ToDSType(fabricArea, false);
        }

        /// <summary>
        /// This node will remove a fabric reinforcement and related element.
        /// </summary>
        ///<param name="fabricArea">The FabricArea object.</param>
        ///
        /// <returns>Elements</returns>
        public static IList<DSElement> RemoveFabricReinforcementSystem(DSElement fabricArea)
        {
            StructuralDesign.Rebar.Protection.CheckVersion();

            Autodesk.Revit.DB.Document document = DocumentManager.Instance.CurrentDBDocument;
            var fa = (RevitFabricArea)fabricArea.InternalElement;

            // Begin transaction
            TransactionManager.Instance.EnsureInTransaction(document);

            var deleteElementIds = RevitFabricArea.RemoveFabricReinforcementSystem(document, fa);

            // End transaction
            TransactionManager.Instance.TransactionTaskDone();

            IList<DSElement> dsElements = new List<DSElement>();
            foreach (var elementId in deleteElementIds)
            {
                dsElements.Add(ElementWrapper.ToDSType(document.GetElement(elementId), false));
            }

            return dsElements;
        }

        /// <summary>
        /// This node will set fabric sheet solid in view.
        /// </summary>
        ///<param name="fabricArea">The FabricArea object.</param>
        ///<param name="view">The view where the Revit element appears.</param>
        ///<param name="solid">"True" to show rebar fill pattern, otherwise "False".</param>
        ///
        /// <returns>Elements</returns>
        public static DSElement SetSolidInView(
            DSElement fabricArea,
            Revit.Elements.Views.View3D view,
            bool solid = true)
        {
            StructuralDesign.Rebar.Protection.CheckVersion();

            if (fabricArea == null)
                return null;

            if (view == null)
                return null;

            Autodesk.Revit.DB.Document document = DocumentManager.Instance.CurrentDBDocument;
            var fa = (RevitFabricArea)fabricArea.InternalElement;
            var view3d = (Autodesk.Revit.DB.View3D)view.InternalElement;
            var rebarSheetIds = fa.GetFabricSheetElementIds();

            // Begin transaction
            TransactionManager.Instance.EnsureInTransaction(document);

            foreach (var rebarSheetId in rebarSheetIds)
            {
                var elem = (Autodesk.Revit.DB.Structure.FabricSheet)document.GetElement(rebarSheetId);
                elem.SetSolidInView(view3d, solid);
            }

            // End transaction
            TransactionManager.Instance.TransactionTaskDone();

            return ElementWrapper.ToDSType(fa, false);
        }

        /// <summary>
        /// This node will set fabric sheet unobscured in view.
        /// </summary>
        ///<param name="fabricArea">The FabricArea object.</param>
        ///<param name="view">The view where the Revit element appears.</param>
        ///<param name="unobscured">"True" to show rebar unobscured, otherwise "False".</param>
        ///
        /// <returns>Elements</returns>
        public static DSElement SetUnobscuredInView(
            DSElement fabricArea,
            Revit.Elements.Views.View view,
            bool unobscured = true)
        {
            StructuralDesign.Rebar.Protection.CheckVersion();

            if (fabricArea == null)
                return null;

            if (view == null)
                return null;

            Autodesk.Revit.DB.Document document = DocumentManager.Instance.CurrentDBDocument;
            var fa = (RevitFabricArea)fabricArea.InternalElement;
            var rview = (Autodesk.Revit.DB.View)view.InternalElement;
            var fsheetIds = fa.GetFabricSheetElementIds();

            // Begin transaction
            TransactionManager.Instance.EnsureInTransaction(document);

            foreach (var fsheetId in fsheetIds)
            {
                var fs = (Autodesk.Revit.DB.Structure.FabricSheet)document.GetElement(fsheetId);
                fs.SetUnobscuredInView(rview, unobscured);
            }

            // End transaction
            TransactionManager.Instance.TransactionTaskDone();

            return ElementWrapper.ToDSType(fa, false);
        }

        private static Autodesk.Revit.DB.Structure.FabricLapSplicePosition StringToFabricLapSplicePosition(string strLapSplicePosition)
        {
            Autodesk.Revit.DB.Structure.FabricLapSplicePosition position;
            switch (strLapSplicePosition)
            {
                case "Aligned":
                    position = Autodesk.Revit.DB.Structure.FabricLapSplicePosition.Aligned;
                    break;
                case "MajorHalfwayStagger":
                    position = Autodesk.Revit.DB.Structure.FabricLapSplicePosition.MajorHalfwayStagger;
                    break;
                case "MajorPassingStagger":
                    position = Autodesk.Revit.DB.Structure.FabricLapSplicePosition.MajorPassingStagger;
                    break;
                case "MinorHalfwayStagger":
                    position = Autodesk.Revit.DB.Structure.FabricLapSplicePosition.MinorHalfwayStagger;
                    break;
                case "MinorPassingStagger":
                    position = Autodesk.Revit.DB.Structure.FabricLapSplicePosition.MinorPassingStagger;
                    break;
                default:
                    DynamoServices.LogWarningMessageEvents.OnLogWarningMessage("Invalid lapSplicePosition parameter.");
                    position = Autodesk.Revit.DB.Structure.FabricLapSplicePosition.Aligned;
                    break;
            }

            return position;
        }

        private static double ConvertUserUnits(double value)
        {
            Autodesk.Revit.DB.Document document = DocumentManager.Instance.CurrentDBDocument;

            string unit = document.DisplayUnitSystem.ToString();
            if (unit.ToLower() == "metric")
            {
                value = Autodesk.Revit.DB.UnitUtils.Convert(value,
                    Autodesk.Revit.DB.UnitTypeId.Millimeters,
                    Autodesk.Revit.DB.UnitTypeId.Feet);
            }
            else if (unit.ToLower() == "imperial")
            {
                value = Autodesk.Revit.DB.UnitUtils.Convert(value,
                    Autodesk.Revit.DB.UnitTypeId.Inches,
                    Autodesk.Revit.DB.UnitTypeId.Feet);
            }

            return value;
        }
    }
}
