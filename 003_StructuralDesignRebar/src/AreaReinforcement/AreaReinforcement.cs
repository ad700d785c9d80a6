/*
 * Exposes Dynamo nodes that create and edit Revit area reinforcement. One node builds the element
 * on a host with default types, then writes each layer's active flag, bar type, spacing, line
 * count and the layout rule. Other nodes set hooks, call Revit's RemoveAreaReinforcementSystem,
 * and set solid or unobscured display in a view. Every public node reads the current document from
 * DocumentManager and wraps its Revit edits between EnsureInTransaction and TransactionTaskDone.
 * The four layers are top and bottom in a major and a minor direction, mapped to the DIR_1 and
 * DIR_2 parameters. Spacings pass through ConvertUserUnits into feet before they are written.
 */
using System.Collections.Generic;

using Revit.Elements; using Revit.GeometryConversion; using Revit.Elements.Views;
using Autodesk.DesignScript.Runtime;
using Autodesk.DesignScript.Geometry; using Dynamo.Graph.Nodes;
using RevitServices.Persistence; using DSQuadByArea = Autodesk.DesignScript.Geometry.Surface;
using DSPoint= Autodesk.DesignScript.Geometry.Point;
using System; using System.Linq;
using RevitServices.Transactions;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace StructuralDesign.Rebar.AreaReinforcement
{
    public static class AreaReinforcement
    {

        /// <summary>
        /// Creates the element first through the private CreateBasedOnHost, which closes its own
        /// transaction, then opens a new transaction to write the layer settings. With the defaults
        /// in a metric document, each layer gets 300 mm spacing and four lines.
        /// </summary>
        [NodeCategory("Create")]
        public static Revit.Elements.Element CreateBasedOnHost(
            Revit.Elements.Element hostElement,
            Autodesk.DesignScript.Geometry.Vector majorDirection,
            bool layoutRule = true,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] Revit.Elements.Element topMajorBarType = null,
            double topMajorSpacing = 300,
            double topMajorNumberLines = 4,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] Revit.Elements.Element topMinorBarType = null,
            double topMinorSpacing = 300,
            double topMinorNumberLines = 4,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] Revit.Elements.Element bottomMajorBarType = null,
            double bottomMajorSpacing = 300,
            double bottomMajorNumberLines = 4,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] Revit.Elements.Element bottomMinorBarType = null,
            double bottomMinorSpacing = 300,
            double bottomMinorNumberLines = 4
            )
        {
            Protection.CheckVersion();
            var doc = DocumentManager.Instance.CurrentDBDocument;
            // Binds to the private overload because the document is the first argument, and gets
            // back the Revit element rather than a Dynamo wrapper.
            var areaReinforcement = CreateBasedOnHost(doc, hostElement, majorDirection);

            TransactionManager.Instance.EnsureInTransaction(doc);
            // The same four bar type inputs decide two things: whether each layer's active
            // parameter gets 0 (no bar type) or 1, and which bar type that layer uses.
            SetDirectionParameter(areaReinforcement, BuiltInParameter.REBAR_SYSTEM_ACTIVE_TOP_DIR_1, topMajorBarType);
            SetDirectionParameter(areaReinforcement, BuiltInParameter.REBAR_SYSTEM_ACTIVE_TOP_DIR_2, topMinorBarType);
            SetDirectionParameter(areaReinforcement, BuiltInParameter.REBAR_SYSTEM_ACTIVE_BOTTOM_DIR_1, bottomMajorBarType);
            SetDirectionParameter(areaReinforcement, BuiltInParameter.REBAR_SYSTEM_ACTIVE_BOTTOM_DIR_2, bottomMinorBarType);

            // A null bar type writes nothing, so that layer keeps the default bar type chosen at
            // creation.
            SetRebarType(areaReinforcement, BuiltInParameter.REBAR_SYSTEM_BAR_TYPE_TOP_DIR_1, topMajorBarType);
            SetRebarType(areaReinforcement, BuiltInParameter.REBAR_SYSTEM_BAR_TYPE_TOP_DIR_2, topMinorBarType);
            SetRebarType(areaReinforcement, BuiltInParameter.REBAR_SYSTEM_BAR_TYPE_BOTTOM_DIR_1, bottomMajorBarType);
            SetRebarType(areaReinforcement, BuiltInParameter.REBAR_SYSTEM_BAR_TYPE_BOTTOM_DIR_2, bottomMinorBarType);

            // Spacings are in the document's display units, so 300 in a metric document becomes
            // 300 / 304.8 ≈ 0.984 ft. Zero or negative values keep the current spacing.
            SetSpacingParameter(areaReinforcement, BuiltInParameter.REBAR_SYSTEM_SPACING_TOP_DIR_1, topMajorSpacing);
            SetSpacingParameter(areaReinforcement, BuiltInParameter.REBAR_SYSTEM_SPACING_TOP_DIR_2, topMinorSpacing);
            SetSpacingParameter(areaReinforcement, BuiltInParameter.REBAR_SYSTEM_SPACING_BOTTOM_DIR_1, bottomMajorSpacing);
            SetSpacingParameter(areaReinforcement, BuiltInParameter.REBAR_SYSTEM_SPACING_BOTTOM_DIR_2, bottomMinorSpacing);

            SetNumberOfLinesParameter(areaReinforcement, BuiltInParameter.REBAR_SYSTEM_NUMBER_OF_LINES_TOP_DIR_1, topMajorNumberLines);
            SetNumberOfLinesParameter(areaReinforcement, BuiltInParameter.REBAR_SYSTEM_NUMBER_OF_LINES_TOP_DIR_2, topMinorNumberLines);
            SetNumberOfLinesParameter(areaReinforcement, BuiltInParameter.REBAR_SYSTEM_NUMBER_OF_LINES_BOTTOM_DIR_1, bottomMajorNumberLines);
            SetNumberOfLinesParameter(areaReinforcement, BuiltInParameter.REBAR_SYSTEM_NUMBER_OF_LINES_BOTTOM_DIR_2, bottomMinorNumberLines);

            // True writes 3 to the layout rule parameter and false writes 2.
            SetLayoutRule(areaReinforcement, BuiltInParameter.REBAR_SYSTEM_LAYOUT_RULE, layoutRule);
            TransactionManager.Instance.TransactionTaskDone();
            // Besides marking the task done, this node force-closes the transaction, while the
            // other public nodes only mark the task done.
            TransactionManager.Instance.ForceCloseTransaction();

            return areaReinforcement.ToDSType(false);
        }


        /// <summary>
        /// Expects an element wrapping a Revit AreaReinforcement, and the cast throws
        /// InvalidCastException for any other element. Hook types are written before orientations.
        /// A null hook type writes InvalidElementId for that layer and skips its orientation.
        /// </summary>
        public static Revit.Elements.Element SetHooks(
            Revit.Elements.Element areaReinforcement,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] Revit.Elements.Element topMajorHookType = null,
            bool topMajorHookOrientation = false,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] Revit.Elements.Element topMinorHookType = null,
            bool topMinorHookOrientation = false,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] Revit.Elements.Element bottomMajorHookType = null,
            bool bottomMajorHookOrientation = true,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] Revit.Elements.Element bottomMinorHookType = null,
            bool bottomMinorHookOrientation = true
            )
        {
            Protection.CheckVersion();
            var doc = DocumentManager.Instance.CurrentDBDocument;
            var bar = (Autodesk.Revit.DB.Structure.AreaReinforcement)areaReinforcement.InternalElement;

            TransactionManager.Instance.EnsureInTransaction(doc);

            SetBarHookType(bar, BuiltInParameter.REBAR_SYSTEM_HOOK_TYPE_TOP_DIR_1, topMajorHookType);
            SetBarHookType(bar, BuiltInParameter.REBAR_SYSTEM_HOOK_TYPE_TOP_DIR_2, topMinorHookType);
            SetBarHookType(bar, BuiltInParameter.REBAR_SYSTEM_HOOK_TYPE_BOTTOM_DIR_1, bottomMajorHookType);
            SetBarHookType(bar, BuiltInParameter.REBAR_SYSTEM_HOOK_TYPE_BOTTOM_DIR_2, bottomMinorHookType);

            // The hook type is passed here only so its null test can be made. By default the
            // bottom orientations are true and the top ones are false.
            SetBarHookOrientation(bar, BuiltInParameter.REBAR_SYSTEM_HOOK_ORIENT_TOP_DIR_1, topMajorHookType, topMajorHookOrientation);
            SetBarHookOrientation(bar, BuiltInParameter.REBAR_SYSTEM_HOOK_ORIENT_TOP_DIR_2, topMinorHookType, topMinorHookOrientation);
            SetBarHookOrientation(bar, BuiltInParameter.REBAR_SYSTEM_HOOK_ORIENT_BOTTOM_DIR_1, bottomMajorHookType, bottomMajorHookOrientation);
            SetBarHookOrientation(bar, BuiltInParameter.REBAR_SYSTEM_HOOK_ORIENT_BOTTOM_DIR_2, bottomMinorHookType, bottomMinorHookOrientation);
            TransactionManager.Instance.TransactionTaskDone();

            return bar.ToDSType(false);

        }

        /// <summary>
        /// Runs Revit's RemoveAreaReinforcementSystem inside a transaction task. Then, outside that
        /// task, it looks up and wraps the element for each id the call returns, keeping the order
        /// of the ids.
        /// </summary>
        public static IList<Revit.Elements.Element> RemoveAreaReinforcementSystem(Revit.Elements.Element areaReinforcement)
        {
            Protection.CheckVersion();
            var doc = DocumentManager.Instance.CurrentDBDocument;
            var bar = (Autodesk.Revit.DB.Structure.AreaReinforcement)areaReinforcement.InternalElement;
            TransactionManager.Instance.EnsureInTransaction(doc);
            var ids = Autodesk.Revit.DB.Structure.AreaReinforcement.RemoveAreaReinforcementSystem(doc, bar);
            TransactionManager.Instance.TransactionTaskDone();

            IList<Revit.Elements.Element> deletedElements = new List<Revit.Elements.Element>();

            foreach (var id in ids)
            {
                deletedElements.Add(doc.GetElement(id).ToDSType(false));
            }
            return deletedElements;
        }


        public static Revit.Elements.Element SetSolidInView(Revit.Elements.Element areaReinforcement, Revit.Elements.Views.View3D view, bool solid = true)
        {
            Protection.CheckVersion();
            // Null inputs return null before the document is read or a transaction is opened.
            if (areaReinforcement == null) return null;
            if (view == null) return null;
            var doc = DocumentManager.Instance.CurrentDBDocument;
            var bar = (Autodesk.Revit.DB.Structure.AreaReinforcement)areaReinforcement.InternalElement;
            // Only 3D views are accepted here, while SetUnobscuredInView takes any View.
            var rView = (Autodesk.Revit.DB.View3D)view.InternalElement;

            TransactionManager.Instance.EnsureInTransaction(doc);
            bar.SetSolidInView(rView, solid);
            TransactionManager.Instance.TransactionTaskDone();

            return bar.ToDSType(false);

        }

        public static Revit.Elements.Element SetUnobscuredInView(Revit.Elements.Element areaReinforcement, Revit.Elements.Views.View view, bool unobscured = true)
        {
            Protection.CheckVersion();

            // Null inputs return null before the document is read or a transaction is opened.
            if (areaReinforcement == null) return null;
            if (view == null) return null;

            var doc = DocumentManager.Instance.CurrentDBDocument;
            var bar = (Autodesk.Revit.DB.Structure.AreaReinforcement)areaReinforcement.InternalElement;
            var rView = (Autodesk.Revit.DB.View)view.InternalElement;

            TransactionManager.Instance.EnsureInTransaction(doc);
            bar.SetUnobscuredInView(rView, unobscured);
            TransactionManager.Instance.TransactionTaskDone();

            return bar.ToDSType(false);

        }


        /// <summary>
        /// Chooses the types and creates the element in one transaction task, then force-closes it
        /// so that the caller's parameter edits run in a separate transaction. A null host element
        /// is passed on to Create as a null host. The direction is converted to a Revit vector.
        /// </summary>
        private static Autodesk.Revit.DB.Structure.AreaReinforcement CreateBasedOnHost(
            Autodesk.Revit.DB.Document document,
            Revit.Elements.Element hostElement,
            Autodesk.DesignScript.Geometry.Vector majorDirection)
        {
            var rhost = hostElement == null ? null : hostElement.InternalElement;
            var norm = majorDirection.ToRevitType(false);

            TransactionManager.Instance.EnsureInTransaction(document);
            // Uses the document's default rebar bar type, and creates one when the default id is
            // invalid or null. This bar type stays on any layer for which no bar type is supplied
            // later.
            ElementId barTypeId = document.GetDefaultElementTypeId(ElementTypeGroup.RebarBarType);
            if (barTypeId == ElementId.InvalidElementId || barTypeId == null)
                barTypeId = Autodesk.Revit.DB.Structure.RebarBarType.CreateDefaultRebarBarType(document);
            // InvalidElementId gives the new element no hook type. Hooks are set only through
            // SetHooks.
            ElementId hookTypeId = ElementId.InvalidElementId;
            var areaReinforcementTypeId = document.GetDefaultElementTypeId(ElementTypeGroup.AreaReinforcementType);
            // An id of zero or less counts as having no default area reinforcement type, and a
            // default one is created.
            if (areaReinforcementTypeId.IntegerValue <= 0)
            {
                areaReinforcementTypeId = Autodesk.Revit.DB.Structure.AreaReinforcementType.CreateDefaultAreaReinforcementType(document);

            }
            var areaReinforcement = Autodesk.Revit.DB.Structure.AreaReinforcement.Create(document, rhost, norm, areaReinforcementTypeId, barTypeId, hookTypeId);
            TransactionManager.Instance.TransactionTaskDone();

            TransactionManager.Instance.ForceCloseTransaction();


            return areaReinforcement;
        }

        /// <summary>
        /// Writes 3 only when layoutRule is true and the parameter exists and is writable. Every
        /// other case goes to the branch that writes 2.
        /// </summary>
        private static void SetLayoutRule(Autodesk.Revit.DB.Structure.AreaReinforcement areaReinforcement, BuiltInParameter parameterName, bool layoutRule)
        {
            var param = areaReinforcement.get_Parameter(parameterName);
            if (param != null && !param.IsReadOnly && layoutRule)
            {
                param.Set(3);
            }
            else
            {
                param.Set(2);
            }
        }

        /// <summary>
        /// Writes 0 only when no bar type is given and the parameter exists and is writable. Every
        /// other case goes to the branch that writes 1.
        /// </summary>
        private static void SetDirectionParameter(Autodesk.Revit.DB.Structure.AreaReinforcement areaReinforcement, BuiltInParameter parameterName, Revit.Elements.Element barType)
        {
            var param = areaReinforcement.get_Parameter(parameterName);
            if (param != null && !param.IsReadOnly && barType == null)
            {
                param.Set(0);
            }
            else
            {
                param.Set(1);
            }
        }

        /// <summary>
        /// Writes only when a bar type is given. The cast to RebarBarType throws if the element is
        /// another kind.
        /// </summary>
        private static void SetRebarType(Autodesk.Revit.DB.Structure.AreaReinforcement areaReinforcement, BuiltInParameter parameterName, Revit.Elements.Element barType)
        {
            var param = areaReinforcement.get_Parameter(parameterName);
            var rBarType = barType == null ? null : (RebarBarType)barType.InternalElement;
            if (param != null && !param.IsReadOnly && rBarType != null)
            {
                param.Set(rBarType.Id);
            }
        }

        private static void SetSpacingParameter(Autodesk.Revit.DB.Structure.AreaReinforcement areaReinforcement, BuiltInParameter parameterName, double spacing)
        {
            var param = areaReinforcement.get_Parameter(parameterName);
            // Conversion comes before the positive test. Both unit conversions scale by a positive
            // factor, so the sign of the input still decides whether anything is written.
            spacing = ConvertUserUnits(spacing);
            if (param != null && !param.IsReadOnly && spacing > 0d)
            {
                param.Set(spacing);
            }
        }

        private static void SetNumberOfLinesParameter(Autodesk.Revit.DB.Structure.AreaReinforcement areaReinforcement, BuiltInParameter parameterName, double number)
        {
            var param = areaReinforcement.get_Parameter(parameterName);
            // The line count is taken as a double and written as the whole number the integer
            // parameter holds, and a zero or negative value keeps the existing count.
            if (param != null && !param.IsReadOnly && number > 0d)
            {
                // Convert.ToInt32 rounds halves to the nearest even number, so 2.5 becomes 2, 3.5
                // becomes 4 and 4.2 becomes 4.
                param.Set(Convert.ToInt32(number));
            }
        }


        /// <summary>
        /// Writes the hook type's id when one is given, or InvalidElementId when none is given. A
        /// missing or read-only parameter is left untouched. The cast to RebarHookType throws for
        /// any other element type.
        /// </summary>
        private static void SetBarHookType(Autodesk.Revit.DB.Structure.AreaReinforcement areaReinforcement, BuiltInParameter parameterName, Revit.Elements.Element barhookType)
        {
            var param = areaReinforcement.get_Parameter(parameterName);
            var hookType = barhookType == null ? null : (RebarHookType)barhookType.InternalElement;
            if (param != null && !param.IsReadOnly && hookType != null)
            {
                param.Set(hookType.Id);
            }
            else if (param != null && !param.IsReadOnly && hookType == null)
            {
                param.Set(ElementId.InvalidElementId);
            }
        }

        /// <summary>
        /// With a hook type given, true writes 0 and false writes 2. Without a hook type nothing is
        /// written, so the orientation input is ignored.
        /// </summary>
        private static void SetBarHookOrientation(Autodesk.Revit.DB.Structure.AreaReinforcement areaReinforcement, BuiltInParameter parameterName, Revit.Elements.Element barhookType, bool barhookOrientation)
        {
            var param = areaReinforcement.get_Parameter(parameterName);
            if (param != null && !param.IsReadOnly && barhookType != null && barhookOrientation)
            {
                param.Set(0);
            }
            else if (param != null && !param.IsReadOnly && barhookType != null && barhookOrientation == false)
            {
                param.Set(2);

            }
        }

        /// <summary>
        /// Reads the document's display unit system name in lower case. "metric" values are taken
        /// as millimetres and "imperial" values as inches, and both are converted to feet. Any
        /// other name returns the value unchanged. Examples: imperial 12 gives 1 ft, and metric 300
        /// gives about 0.984 ft.
        /// </summary>
        private static double ConvertUserUnits(double value)
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;
            var systemUnit = doc.DisplayUnitSystem.ToString();

            if (systemUnit.ToLower() == "metric")
            {
                value = UnitUtils.Convert(value,
                    UnitTypeId.Millimeters,
                    UnitTypeId.Feet
                   );
            }
            else if (systemUnit.ToLower() == "imperial")
            {
                value = UnitUtils.Convert(value,
                    UnitTypeId.Inches,
                    UnitTypeId.Feet
                    );
            }

            return value;

        }

    }
}
