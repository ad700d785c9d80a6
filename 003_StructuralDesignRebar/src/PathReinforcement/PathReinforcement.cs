using System.Collections.Generic;
using Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Runtime;
using Dynamo.Graph.Nodes;
using Revit.Elements;
using Revit.GeometryConversion;
using RevitServices.Persistence;
using RevitServices.Transactions;
using DSElement = Revit.Elements.Element;
using RevitElement = Autodesk.Revit.DB.Element;
using RevitPathReinforcement = Autodesk.Revit.DB.Structure.PathReinforcement;

namespace StructuralDesign.Rebar.PathReinforcement
{
#if RELEASE2020
	[SupressImportIntoVM]
	#endif
    public static class PathReinforcement
    {
        /// <summary>
        /// This node will create a PathReinforcement object based on wires or curves within a host element.
        /// A 3d spline path or multiple curves can be used to describe the geometry of the path.
        /// Note that hook settings are not applied with this node.
        /// For hook settings, please use the `PathReinforcement.SetHooks` node.
        /// </summary>
        /// <param name="hostElement">The Revit Element that is the host for PathReinforcement.</param>
        /// <param name="curvesPath">A list of path curves, or a 3d spline to represent the rebar path.</param>
        /// <param name="layoutRule">True to use maximum spacing.</param>
        /// <param name="flip">
        /// If using wires instead of curves, True to indicate that they are oriented outwards from 
        ///  the host that contains the rebar. 
        ///  False to indicate that they are oriented inwards.
        /// </param>
        /// <param name="face">True for rebars on front face, false for back face.</param>
        /// <param name="primaryBarType">The type of bar used for the primary path.</param>
        /// <param name="primaryBarShape">Code of rebar shape.</param>
        /// <param name="primarySpacing">(Optional) The spacing between primary rebar lines.</param>
        /// <param name="primaryNumberLines">(Optional) The number of lines in Primary Rebar set.</param>
        /// <param name="primaryBarLength">(Optional) The length of Primary Bars.</param>
        /// <param name="alternatingBarType">The type of bar used for the alternating path.</param>
        /// <param name="alternatingBarShape">Code of rebar shape.</param>
        /// <param name="alternatingBarLength">(Optional) The length of Alternating Bars.</param>
        /// <param name="alternatingBarOffset">(Optional) The offset distance between line 1 of primary rebar and the line 1 of alternating rebar.</param>
        ///
        /// <returns>Rebar</returns>
        [NodeCategory("Create")]
		public static DSElement CreateByCurveAndShapeCode(
            DSElement hostElement,
            IList<Curve> curvesPath,
            bool layoutRule = true,
            bool flip = true,
            bool face = true,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] DSElement primaryBarType = null,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] DSElement primaryBarShape = null,
            double primarySpacing = 300.0,
            int primaryNumberLines = 4,
            double primaryBarLength = 2000,

            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] DSElement alternatingBarType = null,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] DSElement alternatingBarShape = null,
            double alternatingBarLength = 2000,
            double alternatingBarOffset = 0.0
        )
        {
            StructuralDesign.Rebar.Protection.CheckVersion();

            Autodesk.Revit.DB.Document document = DocumentManager.Instance.CurrentDBDocument;
            RevitPathReinforcement pathReinforcement = CreateByCurveAndShapeCode(document, hostElement, curvesPath, flip);

            // Begin transaction
            TransactionManager.Instance.EnsureInTransaction(document);

            SetLayoutRule(pathReinforcement, Autodesk.Revit.DB.BuiltInParameter.REBAR_ELEM_LAYOUT_RULE, layoutRule);
            SetFace(pathReinforcement, Autodesk.Revit.DB.BuiltInParameter.PATH_REINF_FACE, face);

            SetBarType(pathReinforcement, Autodesk.Revit.DB.BuiltInParameter.PATH_REINF_BAR_TYPE_1, primaryBarType);
            SetBarShape(document, pathReinforcement, Autodesk.Revit.DB.BuiltInParameter.PATH_REINF_SHAPE_1, primaryBarShape);

            SetDoubleParameter(pathReinforcement, Autodesk.Revit.DB.BuiltInParameter.PATH_REINF_SPACING, primarySpacing);
            SetDoubleParameter(pathReinforcement, Autodesk.Revit.DB.BuiltInParameter.PATH_REINF_LENGTH_1, primaryBarLength);
            SetNumberOfLinesParameter(pathReinforcement, Autodesk.Revit.DB.BuiltInParameter.PATH_REINF_NUMBER_OF_BARS, primaryNumberLines);

            if (alternatingBarType != null)
            {
                pathReinforcement.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.PATH_REINF_ALTERNATING).Set(1);

                SetBarType(pathReinforcement, Autodesk.Revit.DB.BuiltInParameter.PATH_REINF_BAR_TYPE_2, alternatingBarType);
                SetBarShape(document, pathReinforcement, Autodesk.Revit.DB.BuiltInParameter.PATH_REINF_SHAPE_2, alternatingBarShape);

                SetDoubleParameter(pathReinforcement, Autodesk.Revit.DB.BuiltInParameter.PATH_REINF_LENGTH_2, alternatingBarLength);
                SetDoubleParameter(pathReinforcement, Autodesk.Revit.DB.BuiltInParameter.PATH_REINF_ALT_OFFSET, alternatingBarOffset);
            }

            // End transaction
            TransactionManager.Instance.TransactionTaskDone();
            TransactionManager.Instance.ForceCloseTransaction();

            return ElementWrapper.ToDSType(pathReinforcement, false);
        }

        /// <summary>
        /// This node will change the parameters of the hooks on a given PathReinforcement system.
        /// </summary>
        /// <param name="pathReinforcement">The given PathReinforcement object.</param>
        /// <param name="primaryBarStartHookType">Type of hook at the start of primary rebar set.</param>
        /// <param name="primaryBarEndtHookType">Type of hook at the end of primary rebar set.</param>
        /// <param name="alternatingBarStartHookType">Type of hook at the start of alternating rebar set.</param>
        /// <param name="alternatingBarEndtHookType">Type of hook at the end of alternating rebar set.</param>
        ///
        /// <returns>Rebar</returns>
        public static DSElement SetHooks(
            DSElement pathReinforcement,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] DSElement primaryBarStartHookType = null,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] DSElement primaryBarEndtHookType = null,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] DSElement alternatingBarStartHookType = null,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] DSElement alternatingBarEndtHookType = null)
        {
            StructuralDesign.Rebar.Protection.CheckVersion();

            Autodesk.Revit.DB.Document document = DocumentManager.Instance.CurrentDBDocument;
            var rebar = (RevitPathReinforcement)pathReinforcement.InternalElement;

            // Begin transaction
            TransactionManager.Instance.EnsureInTransaction(document);

            // Set the rebar hook parameters
            SetBarHookType(rebar, Autodesk.Revit.DB.BuiltInParameter.PATH_REINF_HOOK_TYPE_1, primaryBarStartHookType);
            SetBarHookType(rebar, Autodesk.Revit.DB.BuiltInParameter.PATH_REINF_END_HOOK_TYPE_1, primaryBarEndtHookType);
            SetBarHookType(rebar, Autodesk.Revit.DB.BuiltInParameter.PATH_REINF_HOOK_TYPE_2, alternatingBarStartHookType);
            SetBarHookType(rebar, Autodesk.Revit.DB.BuiltInParameter.PATH_REINF_END_HOOK_TYPE_2, alternatingBarEndtHookType);

            // End transaction
            TransactionManager.Instance.TransactionTaskDone();

            return rebar.ToDSType(false);
        }

        /// <summary>
        /// This node will remove a pathreinforcement system and related element.
        /// </summary>
        /// <param name="pathReinforcement">The PathReinforcement object.</param>
        ///
        /// <returns>Elements</returns>
        public static IList<DSElement> RemovePathReinforcementSystem(
            DSElement pathReinforcement)
        {
            StructuralDesign.Rebar.Protection.CheckVersion();

            Autodesk.Revit.DB.Document document = DocumentManager.Instance.CurrentDBDocument;
            var pr = (RevitPathReinforcement)pathReinforcement.InternalElement;

            // Begin transaction
            TransactionManager.Instance.EnsureInTransaction(document);

            var deleteElementIds = Autodesk.Revit.DB.Structure.PathReinforcement
                .RemovePathReinforcementSystem(document, pr);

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
        /// This node will set path reinforcement solid in view.
        /// </summary>
        ///<param name="pathReinforcement">The PathReinforcement object.</param>
        ///<param name="view">The view where the Revit element appears.</param>
        ///<param name="solid">"True" to show rebar fill pattern, otherwise "False".</param>
        ///
        /// <returns>Elements</returns>
        public static DSElement SetSolidInView(
            DSElement pathReinforcement,
            Revit.Elements.Views.View3D view,
            bool solid = true)
        {
            StructuralDesign.Rebar.Protection.CheckVersion();

            if (pathReinforcement == null)
                return null;

            if (view == null)
                return null;

            Autodesk.Revit.DB.Document document = DocumentManager.Instance.CurrentDBDocument;
            var pr = (RevitPathReinforcement)pathReinforcement.InternalElement;
            var view3d = (Autodesk.Revit.DB.View3D)view.InternalElement;

            // Begin transaction
            TransactionManager.Instance.EnsureInTransaction(document);

            pr.SetSolidInView(view3d, solid);

            // End transaction
            TransactionManager.Instance.TransactionTaskDone();

            return ElementWrapper.ToDSType(pr, false);
        }

        /// <summary>
        /// This node will set path reinforcement unobscured in view.
        /// </summary>
        ///<param name="pathReinforcement">The PathReinforcement object.</param>
        ///<param name="view">The view where the Revit element appears.</param>
        ///<param name="unobscured">"True" to show rebar unobscured, otherwise "False".</param>
        ///
        /// <returns>Elements</returns>
        public static DSElement SetUnobscuredInView(
            DSElement pathReinforcement,
            Revit.Elements.Views.View view,
            bool unobscured = true)
        {
            StructuralDesign.Rebar.Protection.CheckVersion();

            if (pathReinforcement == null)
                return null;

            if (view == null)
                return null;

            Autodesk.Revit.DB.Document document = DocumentManager.Instance.CurrentDBDocument;
            var pr = (RevitPathReinforcement)pathReinforcement.InternalElement;
            var rview = (Autodesk.Revit.DB.View)view.InternalElement;

            // Begin transaction
            TransactionManager.Instance.EnsureInTransaction(document);

            pr.SetUnobscuredInView(rview, unobscured);

            // End transaction
            TransactionManager.Instance.TransactionTaskDone();

            return ElementWrapper.ToDSType(pr, false);
        }

        private static RevitPathReinforcement CreateByCurveAndShapeCode(
            Autodesk.Revit.DB.Document document,
            DSElement hostElement,
            IList<Curve> pathCurves,
            bool flip)
        {
            RevitElement hostRevitElement = hostElement == null ? null : hostElement.InternalElement;

            // Begin transaction
            TransactionManager.Instance.EnsureInTransaction(document);

            var pathTypeId = GetDefaultPathTypeId(document);
            var barTypeId = GetDefaultBarTypeId(document);
            var invalidId = Autodesk.Revit.DB.ElementId.InvalidElementId;

            var pathReinforcement = RevitPathReinforcement.Create(document, hostRevitElement,
                GetRevitCurves(pathCurves), flip, pathTypeId, barTypeId, invalidId, invalidId);

            // End transaction
            TransactionManager.Instance.TransactionTaskDone();
            TransactionManager.Instance.ForceCloseTransaction();

            return pathReinforcement;
        }

        private static IList<Autodesk.Revit.DB.Curve> GetRevitCurves(IList<Curve> pathCurves)
        {
            IList<Autodesk.Revit.DB.Curve> revitCurves = new List<Autodesk.Revit.DB.Curve>();
            foreach (var pathCurve in pathCurves)
            {
                Autodesk.Revit.DB.Curve revitCurve = pathCurve.ToRevitType(true);
                revitCurves.Add(revitCurve);
            }

            return revitCurves;
        }

        private static Autodesk.Revit.DB.ElementId GetDefaultPathTypeId(Autodesk.Revit.DB.Document document)
        {
            Autodesk.Revit.DB.ElementId id = document.GetDefaultElementTypeId(Autodesk.Revit.DB.ElementTypeGroup.PathReinforcementType);
            if (id.IntegerValue < 1)
            {
                id = Autodesk.Revit.DB.Structure.PathReinforcementType.CreateDefaultPathReinforcementType(document);
            }
            return id;
        }

        private static Autodesk.Revit.DB.ElementId GetDefaultBarTypeId(Autodesk.Revit.DB.Document document)
        {
            Autodesk.Revit.DB.ElementId id = document.GetDefaultElementTypeId(Autodesk.Revit.DB.ElementTypeGroup.RebarBarType);
            if (id == Autodesk.Revit.DB.ElementId.InvalidElementId || id == null)
                id = Autodesk.Revit.DB.Structure.RebarBarType.CreateDefaultRebarBarType(document);

            return id;
        }

        private static void SetLayoutRule(
            RevitPathReinforcement pathReinforcement,
            Autodesk.Revit.DB.BuiltInParameter parameterName,
            bool layoutRule)
        {
            Autodesk.Revit.DB.Parameter parameter = pathReinforcement.get_Parameter(parameterName);
            if (parameter != null && !parameter.IsReadOnly && layoutRule)
            {
                parameter.Set(3);
            }
            else
            {
                parameter.Set(2);
            }
        }

        private static void SetBarType(
            RevitPathReinforcement pathReinforcement,
            Autodesk.Revit.DB.BuiltInParameter parameterName,
            DSElement barType)
        {
            Autodesk.Revit.DB.Parameter parameter = pathReinforcement.get_Parameter(parameterName);
            Autodesk.Revit.DB.Structure.RebarBarType bt = barType == null ? null : (Autodesk.Revit.DB.Structure.RebarBarType)barType.InternalElement;
            if (parameter != null && !parameter.IsReadOnly && bt != null)
            {
                parameter.Set(bt.Id);
            }
        }

        private static void SetBarShape(Autodesk.Revit.DB.Document document, RevitPathReinforcement pathReinforcement,
            Autodesk.Revit.DB.BuiltInParameter parameterName,
            DSElement barShape)
        {
            Autodesk.Revit.DB.Parameter parameter = pathReinforcement.get_Parameter(parameterName);
            Autodesk.Revit.DB.Structure.RebarShape rebarShape = barShape == null ? null : (Autodesk.Revit.DB.Structure.RebarShape)barShape.InternalElement;

            bool bIsvalid = false;
            if (rebarShape != null)
            {
                bIsvalid = RevitPathReinforcement.IsValidRebarShapeId(document, rebarShape.Id);
                if (!bIsvalid)
                    DynamoServices.LogWarningMessageEvents.OnLogWarningMessage("Please use valid rebar shape.");
            }
            if (parameter != null && !parameter.IsReadOnly && rebarShape != null && bIsvalid)
            {
                parameter.Set(rebarShape.Id);
            }
        }

        private static void SetDoubleParameter(RevitPathReinforcement pathReinforcement, Autodesk.Revit.DB.BuiltInParameter parameterName, double spacing)
        {
            Autodesk.Revit.DB.Parameter parameter = pathReinforcement.get_Parameter(parameterName);
            spacing = ConvertUserUnits(spacing);
            if (parameter != null && !parameter.IsReadOnly && spacing > 0)
            {
                parameter.Set(spacing);
            }
        }

        private static void SetNumberOfLinesParameter(RevitPathReinforcement pathReinforcement, Autodesk.Revit.DB.BuiltInParameter parameterName, int number)
        {
            Autodesk.Revit.DB.Parameter parameter = pathReinforcement.get_Parameter(parameterName);
            if (parameter != null && !parameter.IsReadOnly && number > 0)
            {
                parameter.Set(number);
            }
        }

        private static void SetBarHookType(RevitPathReinforcement pathReinforcement, Autodesk.Revit.DB.BuiltInParameter parameterName, DSElement barhookType)
        {
            Autodesk.Revit.DB.Parameter parameter = pathReinforcement.get_Parameter(parameterName);
            Autodesk.Revit.DB.Structure.RebarHookType rht = barhookType == null ? null : (Autodesk.Revit.DB.Structure.RebarHookType)barhookType.InternalElement;
            if (parameter != null && !parameter.IsReadOnly && rht != null)
            {
                parameter.Set(rht.Id);
            }
            else if (parameter != null && !parameter.IsReadOnly && rht == null)
            {
                parameter.Set(Autodesk.Revit.DB.ElementId.InvalidElementId);
            }
        }

        private static void SetFace(RevitPathReinforcement pathReinforcement, Autodesk.Revit.DB.BuiltInParameter parameterName, bool face)
        {
            Autodesk.Revit.DB.Parameter parameter = pathReinforcement.get_Parameter(parameterName);
            if (parameter != null && !parameter.IsReadOnly && face)
            {
                parameter.Set(0);
            }
            else if (parameter != null && !parameter.IsReadOnly && !face)
            {
                parameter.Set(1);
            }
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
