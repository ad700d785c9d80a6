/*
 * Provides Dynamo nodes that read and change Revit rebar and the cover settings of elements that
 * host rebar. Several nodes first call Protection.CheckVersion, which throws when the running
 * Revit version is outside the accepted range. Each node then checks its input, unwraps the Dynamo
 * element to its Revit element, reads built-in parameters or calls the Revit rebar API, and wraps
 * the results back into Dynamo types. Lengths come from Revit in feet and are converted to
 * millimetres or inches according to the document's display unit system. For the input problems
 * they check, nodes log a warning and return a fallback such as null, false, 0.0 or -1.0. The
 * setter nodes make their one change inside Dynamo's managed transaction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Revit.Elements;
using Revit.GeometryConversion;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RevitServices.Persistence;
using RevitServices.Transactions;
using DynamoServices;
using Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Runtime;
using Dynamo.Graph.Nodes;

namespace StructuralDesign.Rebar
{
    using DB = Autodesk.Revit.DB;
    using Element = Revit.Elements.Element;
    using Curve = Autodesk.DesignScript.Geometry.Curve;
    using Rebar = Autodesk.Revit.DB.Structure.Rebar;

    /// <summary>
    /// Static node library: every public method becomes a Dynamo node, and the private helpers hold
    /// the shared validation and cover lookup.
    /// </summary>
    public static class Properties
    {
        // Validate cover parameter
        private static bool ValidateCoverParameter(Element element)
        {
            // A null input is rejected with a warning before InternalElement would be touched.
            if (element == null)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Input parameter is null.");
                return false;
            }

            DB.Element _ele = element.InternalElement;
            // Only the "other" clear cover parameter is probed; an element without it is treated
            // as unable to host rebar, even if it has top or bottom covers.
            DB.Parameter _testPar = _ele.get_Parameter(BuiltInParameter.CLEAR_COVER_OTHER);

            if(_testPar == null)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Make sure your input element can host rebar and has cover parameters.");
                return false;
            }

            return true;
        }

        // Validate rebar input
        private static bool ValidateRebarInput(Element rebar)
        {
            if (rebar == null)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Input parameter is null.");
                return false;
            }

            try
            {
                Autodesk.Revit.DB.Document doc = DocumentManager.Instance.CurrentDBDocument;
                DB.Element _internalRebar = rebar.InternalElement;

                // A missing bar-diameter parameter marks the element as not being rebar; throwing
                // here sends that case to the shared catch below.
                if (_internalRebar.get_Parameter(BuiltInParameter.REBAR_ELEM_BAR_DIAMETER) == null || rebar == null)
                    throw new ArgumentNullException();
            }
            catch (ArgumentNullException)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Make sure your input is Revit rebar element.");
                return false;
            }

            return true;
        }

        // Get cover value
        private static double GetCoverValue(Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.Parameter param)
        {
            double _value = 0.0;
            try
            {
                // The cover parameter holds the id of a RebarCoverType element, not a length, so
                // the element is fetched and cast to read its distance.
                ElementId _internalCoverId = param.AsElementId();

                Autodesk.Revit.DB.Element _tempEle = document.GetElement(_internalCoverId);
                RebarCoverType _coverType = (RebarCoverType)_tempEle;

                // The enum name is lowercased before comparing, so "METRIC" matches "metric".
                string _unit = document.DisplayUnitSystem.ToString();

                if (_unit.ToLower() == "metric")
                {
                    // CoverDistance is in Revit's internal feet; for example 0.1 ft becomes 30.48
                    // mm.
                    _value = UnitUtils.Convert(_coverType.CoverDistance, UnitTypeId.Feet, UnitTypeId.Millimeters);
                }
                else if (_unit.ToLower() == "imperial")
                {
                    // The same 0.1 ft becomes 1.2 in under the imperial display system.
                    _value = UnitUtils.Convert(_coverType.CoverDistance, UnitTypeId.Feet, UnitTypeId.Inches);
                }
            }
            catch (Exception)
            {
                // A null parameter, a missing cover element or a failed cast all end here, so one
                // missing cover yields -1.0 for that entry only.
                LogWarningMessageEvents.OnLogWarningMessage("Make sure your host has all Rebar covers defined.");
                return -1.0;
            }

            // If the display unit system is neither metric nor imperial, the value stays 0.0.
            return _value;
        }

        // Rebar host cover value
        [NodeCategory("Query")]
        [MultiReturn(new[] { "Top/Exterior", "Bottom/Interior", "Other" })]
        public static Dictionary<string, object> RebarHostCover(Element element)
        {
            // Throws for unsupported Revit versions before any input is examined.
            Protection.CheckVersion();

            // validate input parameter
            if (!ValidateCoverParameter(element) || element == null)
            {
                // All three keys are still returned, each null, so downstream Dynamo outputs keep
                // their ports.
                return new Dictionary<string, object> { { "Top/Exterior", null }, { "Bottom/Interior", null }, { "Other", null } };
            }

            Autodesk.Revit.DB.Document doc = DocumentManager.Instance.CurrentDBDocument;

            DB.Element _internalElement = element.InternalElement;

            Dictionary<string, object> _cover = new Dictionary<string, object>();

            Autodesk.Revit.DB.Parameter _param01 = _internalElement.get_Parameter(BuiltInParameter.CLEAR_COVER_TOP);
            Autodesk.Revit.DB.Parameter _param02 = _internalElement.get_Parameter(BuiltInParameter.CLEAR_COVER_EXTERIOR);
            // Top cover is tried first and exterior cover is the fallback, so one output serves
            // hosts that expose either pair of parameters.
            Autodesk.Revit.DB.Parameter _topExternalParameter = _param01 != null ? _param01 : _param02;
            // If neither parameter exists, GetCoverValue receives null, logs a warning and stores
            // -1.0 for this key.
            _cover.Add("Top/Exterior", GetCoverValue(document: doc, param: _topExternalParameter));

            Autodesk.Revit.DB.Parameter _param03 = _internalElement.get_Parameter(BuiltInParameter.CLEAR_COVER_BOTTOM);
            Autodesk.Revit.DB.Parameter _param04 = _internalElement.get_Parameter(BuiltInParameter.CLEAR_COVER_INTERIOR);
            // Bottom and interior follow the same fallback order as top and exterior.
            Autodesk.Revit.DB.Parameter _bottomExternalParameter = _param03 != null ? _param03 : _param04;
            _cover.Add("Bottom/Interior", GetCoverValue(document: doc, param: _bottomExternalParameter));

            Autodesk.Revit.DB.Parameter _otherParameter = _internalElement.get_Parameter(BuiltInParameter.CLEAR_COVER_OTHER);
            // This parameter was already checked by ValidateCoverParameter, so this entry is the
            // least likely to fail.
            _cover.Add("Other", GetCoverValue(document: doc, param: _otherParameter));

            return _cover;
        }

        // Rebar host element
        [NodeCategory("Query")]
        public static Element RebarHostElement(Element rebar)
        {
            // Version check comes before validation, so an unsupported version throws even for
            // null input.
            Protection.CheckVersion();

            // validate input parameter
            if (!ValidateRebarInput(rebar))
                return null;

            DB.Element _internalRebar = rebar.InternalElement;
            // The cast cannot fail here for elements that passed ValidateRebarInput's diameter
            // check only if those elements are Revit Rebar; any other type with that parameter
            // would throw an InvalidCastException, which is not caught.
            Autodesk.Revit.DB.Structure.Rebar _intRebarCast = (Autodesk.Revit.DB.Structure.Rebar)_internalRebar;

            // Get the host
            ElementId _hostId = _intRebarCast.GetHostId();
                // The host id is resolved in the current document, the same one the rebar lives
                // in.
                Autodesk.Revit.DB.Document doc = DocumentManager.Instance.CurrentDBDocument;
                DB.Element _hostElementTemp = doc.GetElement(_hostId);
                // Wrapped with the flag set to true, as in the other query nodes, while the setter
                // nodes pass false.
                Element _hostElementDS = ElementWrapper.ToDSType(_hostElementTemp, true);
                return _hostElementDS;
        }

        // Rebar diameter
        [NodeCategory("Query")]
        public static double RebarDiameter(Element rebar)
        {
            // Version check runs before the document is read and before input validation.
            Protection.CheckVersion();
            Autodesk.Revit.DB.Document doc = DocumentManager.Instance.CurrentDBDocument;
            // validate input parameter
            if (!ValidateRebarInput(rebar))
                return 0.0;

            DB.Element _internalRebar = rebar.InternalElement;
            Autodesk.Revit.DB.Parameter _rebarDiameterParam = _internalRebar.get_Parameter(BuiltInParameter.REBAR_ELEM_BAR_DIAMETER);
            // The diameter comes back in feet.
            double _diameter = _rebarDiameterParam.AsDouble();
            string _unit = doc.DisplayUnitSystem.ToString();

            if (_unit.ToLower() == "metric")
            {
                // For example 0.0524934 ft converts to about 16 mm.
                return UnitUtils.Convert(_diameter, UnitTypeId.Feet, UnitTypeId.Millimeters);
            }
            else if(_unit.ToLower() == "imperial")
            {
                return UnitUtils.Convert(_diameter, UnitTypeId.Feet, UnitTypeId.Inches);
            }

            // Also reached when the display unit system is neither metric nor imperial, so 0.0 can
            // mean bad input or an unhandled unit system.
            return 0.0;
        }

        // Rebar properties
        [NodeCategory("Query")]
        [MultiReturn(new[] { "Rebar Style", "Rebar Bar Type", "Rebar Hook Type At Start", "Rebar Hook Type At End", "Rebar Hook Orientation At Start", "Rebar Hook Orientation At End", "Rebar Shape" })]
        public static Dictionary<string, object> RebarProperties(Element rebar)
        {
            Protection.CheckVersion();
            Autodesk.Revit.DB.Document doc = DocumentManager.Instance.CurrentDBDocument;
            // validate input parameter
            if (!ValidateRebarInput(rebar))
            {
                // Every key is present with a null value so the seven Dynamo output ports always
                // exist.
                return new Dictionary<string, object>
                {
                    {"Rebar Style", null },
                    {"Rebar Bar Type", null },
                    {"Rebar Hook Type At Start", null },
                    {"Rebar Hook Type At End", null },
                    {"Rebar Hook Orientation At Start", null },
                    {"Rebar Hook Orientation At End", null },
                    {"Rebar Shape", null }
                };
            }

            DB.Element _internalRebar = rebar.InternalElement;
            Autodesk.Revit.DB.Structure.Rebar _intRebarCast = (Autodesk.Revit.DB.Structure.Rebar)_internalRebar;

            Dictionary<string, object> _rebarData = new Dictionary<string, object>();

            Autodesk.Revit.DB.Parameter _styleParameter = ((Autodesk.Revit.DB.Element)_intRebarCast).get_Parameter(BuiltInParameter.REBAR_ELEM_HOOK_STYLE);
            // The hook style is returned as Revit's display string rather than an element.
            _rebarData.Add("Rebar Style", _styleParameter.AsValueString());

            Autodesk.Revit.DB.Parameter _barTypeParameter = ((Autodesk.Revit.DB.Element)_intRebarCast).get_Parameter(BuiltInParameter.REBAR_BAR_TYPE);
            // The parameter stores an element id; GetElement returns null for an invalid id, and a
            // cast of null stays null, so the check on the next line covers a missing type.
            RebarBarType _barType = (RebarBarType)doc.GetElement(_barTypeParameter.AsElementId());
            _rebarData.Add("Rebar Bar Type", _barType != null ? ElementWrapper.ToDSType(_barType, true) : null);

            Autodesk.Revit.DB.Parameter _hookTypeStartParameter = ((Autodesk.Revit.DB.Element)_intRebarCast).get_Parameter(BuiltInParameter.REBAR_HOOK_TYPE_AT_START);
            // A bar end with no hook gives an id that resolves to null, which is stored as null
            // rather than wrapped.
            RebarHookType _hookTypeStart = (RebarHookType)doc.GetElement(_hookTypeStartParameter.AsElementId());
            _rebarData.Add("Rebar Hook Type At Start", _hookTypeStart != null ? ElementWrapper.ToDSType(_hookTypeStart, true) : null);

            DB.Parameter _hookTypeEndParameter = ((Autodesk.Revit.DB.Element)_intRebarCast).get_Parameter(BuiltInParameter.REBAR_HOOK_TYPE_AT_END);
            RebarHookType _hookTypeEnd = (RebarHookType)doc.GetElement(_hookTypeEndParameter.AsElementId());
            _rebarData.Add("Rebar Hook Type At End", _hookTypeEnd != null ? ElementWrapper.ToDSType(_hookTypeEnd, true) : null);

            // Index 0 is the start of the bar and 1 is the end, matching the hook type parameters
            // above.
            _rebarData.Add("Rebar Hook Orientation At Start", _intRebarCast.GetHookOrientation(0));
            _rebarData.Add("Rebar Hook Orientation At End", _intRebarCast.GetHookOrientation(1));

            Autodesk.Revit.DB.Parameter _shapeParameter = ((Autodesk.Revit.DB.Element)_intRebarCast).get_Parameter(BuiltInParameter.REBAR_SHAPE);
            RebarShape _shape = (RebarShape)doc.GetElement(_shapeParameter.AsElementId());
            // The shape element is wrapped like the bar and hook types, giving Dynamo element
            // outputs for everything except style and orientation.
            _rebarData.Add("Rebar Shape", _shape != null ? ElementWrapper.ToDSType(_shape, true) : null);

            return _rebarData;
        }

        // Rebar center line curves
        [NodeCategory("Query")]
        public static IList<Curve> RebarCenterlineCurves(Element rebar, bool adjustForSelfIntersection = false, bool suppressHooks = true, bool suppressBendRadius = true, bool multiplanarOption = true, int barPositionIndex = 0)
        {
            Protection.CheckVersion();

            // validate input parameter
            if (!ValidateRebarInput(rebar))
                return null;

            // A non-rebar element that reaches this cast throws InvalidCastException, which this
            // node does not catch.
            Rebar _rebar = (Rebar)rebar.InternalElement;

            // True maps to IncludeOnlyPlanarCurves and false to IncludeAllMultiplanarCurves, so
            // the default keeps only the planar curves.
            DB.Structure.MultiplanarOption _option = multiplanarOption == true ? MultiplanarOption.IncludeOnlyPlanarCurves : MultiplanarOption.IncludeAllMultiplanarCurves;
            // The remaining flags and barPositionIndex are passed straight to Revit, which decides
            // how an out-of-range index is handled.
            IList<DB.Curve> _centerlineCurves = _rebar.GetCenterlineCurves(adjustForSelfIntersection, suppressHooks, suppressBendRadius, _option, barPositionIndex);
            IList<Curve> _converted = new List<Curve>();
            foreach (DB.Curve _tempCurve in _centerlineCurves)
            {
                // Host unit conversion turns Revit's feet into the document's units so the Dynamo
                // curves match the model's scale.
                _converted.Add(RevitToProtoCurve.ToProtoType(curve: _tempCurve, performHostUnitConversion: true));
            }
            return _converted; 
        }

        // Get Rotation Angle
        [NodeCategory("Query")]
        public static double GetHookRotationAngle(Element rebar, int rebarEnd = 0)
        {
            try
            {
                // Throwing here lets the shared catch blocks below produce the warning and the
                // -1.0 result.
                if (rebarEnd != 0 && rebarEnd != 1) throw new ArgumentOutOfRangeException("rebarEnd", "rebarEnd must be 0 or 1.");
                // A null element is sent down the same path as any other null reference.
                if (rebar is null) throw new NullReferenceException();

                Rebar _rebar = (Rebar)rebar.InternalElement;
                double _rotationAngleRadians = (double)_rebar.GetHookRotationAngle(rebarEnd);
                // Radians to degrees: π/2 gives 90 and π gives 180.
                double _rotationAngle = 180 / Math.PI * _rotationAngleRadians;

                return _rotationAngle;
            }
            catch (InvalidCastException)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Make sure your element is a rebar.");
                // -1.0 is the failure result for every caught case in this node.
                return -1.0;
            }
            catch (ArgumentOutOfRangeException)
            {
                LogWarningMessageEvents.OnLogWarningMessage("rebarEnd must be 0 or 1.");
                return -1.0;
            }
            catch (NullReferenceException)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Input parameters cannot be null.");
                return -1.0;
            }

        }

        // Set Rotation Angle
        public static Element SetHookRotationAngle(Element rebar, double hookRotationAngle, int rebarEnd = 0)
        {
            try
            {
                Autodesk.Revit.DB.Document doc = DocumentManager.Instance.CurrentDBDocument;

                if (rebarEnd != 0 && rebarEnd != 1) throw new ArgumentOutOfRangeException("rebarEnd", "rebarEnd must be 0 or 1.");
                if (rebar is null) throw new NullReferenceException();

                // The element is cast before the transaction opens, so a wrong element type fails
                // without starting any change.
                Rebar _rebar = (Rebar)rebar.InternalElement;
                

                // The angle is taken into 0 to 360° and then to radians, so it keeps its side of
                // the turn. For example, 270° becomes 3π/2 and -45° becomes 315°, that is 7π/4.
                hookRotationAngle = (2 * Math.PI / 360) * ((hookRotationAngle % 360 + 360) % 360);

                // Revit only allows the rebar to change inside an open transaction;
                // EnsureInTransaction opens or joins Dynamo's one, and TransactionTaskDone marks
                // this node's part finished.
                TransactionManager.Instance.EnsureInTransaction(doc);
                _rebar.SetHookRotationAngle(hookRotationAngle, rebarEnd);
                TransactionManager.Instance.TransactionTaskDone();

                // The same Revit rebar is wrapped again, so the output refers to the element that
                // was changed.
                Element _rebarOut = ElementWrapper.ToDSType(_rebar, false);
                return _rebarOut;
            }
            catch (InvalidCastException)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Make sure your element is a rebar.");
                return null;
            }
            catch (ArgumentOutOfRangeException)
            {
                LogWarningMessageEvents.OnLogWarningMessage("rebarEnd must be 0 or 1.");
                return null;
            }
            catch (NullReferenceException)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Input parameters cannot be null.");
                return null;
            }
        }

        // Set End Treatment
        public static Element SetEndTreatment(Element rebar, Element endTreatmentType, int rebarEnd = 0)
        {
            try
            {
                Autodesk.Revit.DB.Document doc = DocumentManager.Instance.CurrentDBDocument;
                if (rebarEnd != 0 && rebarEnd != 1) throw new ArgumentOutOfRangeException("rebarEnd", "rebarEnd must be 0 or 1.");
                if (rebar is null) throw new NullReferenceException("Input parameters 'rebar' cannot be null.");

                Rebar _rebar = (Rebar)rebar.InternalElement;
                // A null end treatment is allowed and means clearing it; a non-null element of
                // another type throws InvalidCastException before the transaction opens.
                EndTreatmentType _endTreatmentType = endTreatmentType == null ? null : (EndTreatmentType)endTreatmentType.InternalElement;

                TransactionManager.Instance.EnsureInTransaction(doc);

                // An id of -1 is Revit's invalid element id, used here to remove the end treatment
                // at the chosen end.
                ElementId _noneTypeId = new ElementId(-1);

                // rebarEnd was checked to be 0 or 1, so only the start or the end is ever changed.
                if (endTreatmentType == null)
                    _rebar.SetEndTreatmentTypeId(rebarEnd, _noneTypeId);
                else
                    _rebar.SetEndTreatmentTypeId(rebarEnd, _endTreatmentType.Id);

                TransactionManager.Instance.TransactionTaskDone();

                // Returns the changed rebar so later nodes can chain on it.
                Element _rebarOut = ElementWrapper.ToDSType(_rebar, false);
                return _rebarOut;
            }
            catch (InvalidCastException)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Make sure your element is a rebar.");
                return null;
            }
            catch (ArgumentOutOfRangeException)
            {
                LogWarningMessageEvents.OnLogWarningMessage("rebarEnd must be 0 or 1.");
                return null;
            }
            catch (NullReferenceException)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Input parameters cannot be null.");
                return null;
            }
        }

        // Set Hook Override
        public static Element EnableHookLengthOverride(Element rebar, bool enable = true)
        {
            try
            {
                if (rebar is null) throw new NullReferenceException();

                // Unlike the rotation and end treatment setters, no end index is taken; the
                // override is switched for the whole bar.
                Rebar _rebar = (Rebar)rebar.InternalElement;

                Autodesk.Revit.DB.Document doc = DocumentManager.Instance.CurrentDBDocument;

                TransactionManager.Instance.EnsureInTransaction(doc);
                // Passing false turns the override off, so the same node both enables and disables
                // it.
                _rebar.EnableHookLengthOverride(enable);
                TransactionManager.Instance.TransactionTaskDone();

                Element _rebarOut = ElementWrapper.ToDSType(_rebar, false);
                return _rebarOut;
            }
            catch (InvalidCastException)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Make sure your element is a rebar.");
                return null;
            }
            catch (NullReferenceException)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Input parameters cannot be null.");
                return null;
            }
        }

        // Get Hook Override
        [NodeCategory("Query")]
        public static bool IsHookLengthOverrideEnabled(Element rebar)
        {
            try
            {
                if (rebar is null) throw new NullReferenceException();

                Rebar _rebar = (Rebar)rebar.InternalElement;
                // Reads the flag without a transaction, since nothing is changed.
                return _rebar.IsHookLengthOverrideEnabled();
            }
            catch (InvalidCastException)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Make sure your element is a rebar.");
                // On bad input the result is false as well, so the logged warning marks a failure.
                return false;
            }
            catch (NullReferenceException)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Input parameters cannot be null.");
                return false;
            }
        }


        /// <summary>
        /// Collects the name of every parameter on the element, in the order Revit enumerates them;
        /// names that occur more than once are kept.
        /// </summary>
        [NodeCategory("Query")]
        private static IList<string> ListOfParameters(Element element)
        {
            Protection.CheckVersion();

            DB.Element _ele = element.InternalElement;
            IList<string> _list = new List<string>();

            foreach (DB.Parameter _param in _ele.Parameters)
            {
                // Definition.Name is the display name of the parameter, which is what the list
                // holds rather than the values.
                _list.Add(_param.Definition.Name);
            }
            return _list;
        }


    }

    /// <summary>
    /// Version gate shared by the nodes that call CheckVersion before doing any work.
    /// </summary>
    internal static class Protection
    {
        public static void CheckVersion()
        {
            Autodesk.Revit.UI.UIApplication _uiApp = DocumentManager.Instance.CurrentUIApplication;
            // VersionNumber is a string such as "2022", which converts to 2022.0 and passes the
            // check below.
            double _revitVersion = Convert.ToDouble(_uiApp.Application.VersionNumber);

            // The accepted range includes 2019 and excludes 2024, so 2023 passes and 2024 throws.
            if (_revitVersion < 2019.0 || _revitVersion >= 2024.0)
            {
                var _ex = new Exception($"Apparently, you are trying to use the Structural Design package with the {_revitVersion} version of Revit that is not supported. " +
                    $"Please contact with Jan Nowak to get support, you can find him on Twitter @jnowak_dev.");
                // The exception is not caught in any node shown, so it reaches Dynamo and stops
                // the calling node.
                throw _ex;
            }
        }
    }

}
