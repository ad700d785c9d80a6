using System;
using System.Collections.Generic;

using Dynamo.Graph.Nodes;
using DynamoServices;

using Revit.Elements;
using Autodesk.DesignScript.Geometry;
using Revit.GeometryConversion;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB;
using RevitServices.Persistence;
using RevitServices.Transactions;
using Revit.Elements.Views;

using Element = Revit.Elements.Element;
using Curve = Autodesk.DesignScript.Geometry.Curve;

namespace StructuralDesign.Rebar
{
    public static class Create
    {
        /// <summary>
        /// Creates a Rebar element from a given curve, rebar style, rebar bar type, rebar host element, start hook type, end hook type, start hook orientation, end hook orientation, and vector.
        /// </summary>
        /// <param name="curve">The base curve of the rebar element, whether it is a line, polycurve or ellipse</param>
        /// <param name="rebarStyle">The style of the rebar element ["Standard" or "StirrupTie"]</param>
        /// <param name="rebarBarType">The rebar bar type to use.</param>
        /// <param name="hostElement">The rebar host element to attach the rebar element to.</param>
        /// <param name="startHookType">The rebar hook type to use at the start of the rebar element.</param>
        /// <param name="endHookType">The rebar hook type to use at the end of the rebar element.</param>
        /// <param name="startHookOrientation">The orientation of the start hook.</param>
        /// <param name="endHookOrientation">The orientation of the end hook.</param>
        /// <param name="vector">A vector estimating the plane of the base curve.</param>
        /// <returns name="Rebar">Generated Rebar element.</returns>
        [NodeCategory("Create")]
        public static Element FromCurve(Curve curve, string rebarStyle, Element rebarBarType, Element startHookType, Element endHookType, string startHookOrientation, string endHookOrientation, Element hostElement, Vector vector)
        {
            Protection.CheckVersion();

            if(curve == null) { return null; }

            try
            {
                Autodesk.Revit.DB.Document doc = DocumentManager.Instance.CurrentDBDocument;
                Autodesk.Revit.DB.Structure.RebarStyle rebarStyleParse;
                
                // The return value of TryParse is ignored, so a null or unrecognised style string
                // silently leaves rebarStyleParse at the enum's zero value and creation proceeds
                // with that style.
                Enum.TryParse(rebarStyle, out rebarStyleParse);  

                Autodesk.Revit.DB.Structure.RebarBarType rebarBarTypeRev = rebarBarType == null
                    ? null
                    : (Autodesk.Revit.DB.Structure.RebarBarType)rebarBarType.InternalElement;
                Autodesk.Revit.DB.Structure.RebarHookType startHookRev = startHookType == null
                    ? null
                    : (Autodesk.Revit.DB.Structure.RebarHookType)startHookType.InternalElement;
                Autodesk.Revit.DB.Structure.RebarHookType endHookRev = endHookType == null
                    ? null
                    : (Autodesk.Revit.DB.Structure.RebarHookType)endHookType.InternalElement;
                Autodesk.Revit.DB.Element hostElementType = hostElement == null
                    ? null
                    : hostElement.InternalElement;

                // vector is converted without a null check; a null vector throws here inside the
                // try, so the node logs a warning and returns null instead of creating anything.
                XYZ normal = vector.ToRevitType(false);

                // The single input curve is wrapped in a one-element list because CreateFromCurves
                // takes a list of curves; the true argument is passed to the geometry conversion
                // for every curve this class converts.
                IList<Autodesk.Revit.DB.Curve> curves = new List<Autodesk.Revit.DB.Curve>() { curve.ToRevitType(true) };

                RebarHookOrientation startHookOrientationApi;
                RebarHookOrientation endHookOrientationApi;
                // TryParse results are ignored: an unrecognised or null orientation string yields
                // the zero value of RebarHookOrientation rather than an error, for both hooks
                // independently.
                Enum.TryParse(startHookOrientation, out startHookOrientationApi);
                Enum.TryParse(endHookOrientation, out endHookOrientationApi);
               
                // These two flags are fixed rather than exposed as node inputs, so every rebar
                // made by FromCurve and FromCurves uses uniform spacing and orientation along the
                // rebar.
                bool uniformSpacing = true;
                bool orientationAlongRebar = true;

                // The transaction is opened only after all inputs are converted, so a bad cast or
                // conversion above fails before any document change is started.
                TransactionManager.Instance.EnsureInTransaction(doc);

                Autodesk.Revit.DB.Structure.Rebar rebar = Autodesk.Revit.DB.Structure.Rebar.CreateFromCurves(doc,
                                                                  rebarStyleParse,
                                                                  rebarBarTypeRev,
                                                                  startHookRev,
                                                                  endHookRev,
                                                                  hostElementType,
                                                                  normal,
                                                                  curves,
                                                                  startHookOrientationApi,
                                                                  endHookOrientationApi,
                                                                  uniformSpacing,
                                                                  orientationAlongRebar);
                // TransactionTaskDone is skipped when CreateFromCurves throws; the exception goes
                // straight to the catch below.
                TransactionManager.Instance.TransactionTaskDone();

                // The result is not null-checked here, unlike FromCurvesAndShape; a null rebar
                // would throw and be reported through the catch as a warning.
                Element newRebar = rebar.ToDSType(false);
                return newRebar;
            }
            catch (Exception e)
            {
                // Any failure, including invalid casts of the input elements to the expected Revit
                // types, is reported as a Dynamo warning and the node outputs null rather than
                // raising.
                LogWarningMessageEvents.OnLogWarningMessage(e.Message);
                return null;
            }

        }

        /// <summary>
        /// Creates a Rebar element from a given list of coupled curves, rebar style, rebar bar type, rebar host element, start hook type, end hook type, start hook orientation, end hook orientation and vector.
        /// </summary>
        /// <param name="curves">The base curves of the rebar element, whether it is a line, polycurve or ellipse</param>
        /// <param name="rebarStyle">The style of the rebar element ["Standard" or "StirrupTie"]</param>
        /// <param name="rebarBarType">The rebar bar type to use.</param>
        /// <param name="hostElement">The rebar host element to attach the rebar element to.</param>
        /// <param name="startHookType">The rebar hook type to use at the start of the rebar element.</param>
        /// <param name="endHookType">The rebar hook type to use at the end of the rebar element.</param>
        /// <param name="startHookOrientation">The orientation of the start hook.</param>
        /// <param name="endHookOrientation">The orientation of the end hook.</param>
        /// <param name="vector">A vector estimating the plane of the base curves.</param>
        /// <returns name="Rebar">Generated Rebar element.</returns> 
        [NodeCategory("Create")]
        public static Element FromCurves(IList<Curve> curves, string rebarStyle, Element rebarBarType, Element startHookType, Element endHookType, string startHookOrientation, string endHookOrientation, Element hostElement, Vector vector)
        {
            Protection.CheckVersion();

            // Only an empty list short-circuits; a null list throws here before the try block, so
            // it is not turned into a warning like other failures.
            if (curves.Count == 0) { return null; }

            try
            {
                Autodesk.Revit.DB.Document doc = DocumentManager.Instance.CurrentDBDocument;

                Autodesk.Revit.DB.Structure.RebarStyle rebarStyleParse;

                Enum.TryParse(rebarStyle, out rebarStyleParse);

                Autodesk.Revit.DB.Structure.RebarBarType rebarBarTypeRev = rebarBarType == null
                    ? null
                    : (Autodesk.Revit.DB.Structure.RebarBarType)rebarBarType.InternalElement;
                Autodesk.Revit.DB.Structure.RebarHookType startHookRev = startHookType == null
                    ? null
                    : (Autodesk.Revit.DB.Structure.RebarHookType)startHookType.InternalElement;
                Autodesk.Revit.DB.Structure.RebarHookType endHookRev = endHookType == null
                    ? null
                    : (Autodesk.Revit.DB.Structure.RebarHookType)endHookType.InternalElement;
                Autodesk.Revit.DB.Element hostElementType = hostElement == null
                    ? null
                    : hostElement.InternalElement;

                XYZ normal = vector.ToRevitType(false);

                IList<Autodesk.Revit.DB.Curve> curvesRev = new List<Autodesk.Revit.DB.Curve>();
                // Curves are converted in input order, which CreateFromCurves uses as the order of
                // the connected rebar segments.
                foreach (Curve curve in curves)
                {
                    curvesRev.Add(curve.ToRevitType(true));
                }

                RebarHookOrientation startHookOrientationApi;
                RebarHookOrientation endHookOrientationApi;
                Enum.TryParse(startHookOrientation, out startHookOrientationApi);
                Enum.TryParse(endHookOrientation, out endHookOrientationApi);

                bool uniformSpacing = true;
                bool orientationAlongRebar = true;

                TransactionManager.Instance.EnsureInTransaction(doc);

                Autodesk.Revit.DB.Structure.Rebar rebar = Autodesk.Revit.DB.Structure.Rebar.CreateFromCurves(doc, 
                                                rebarStyleParse, 
                                                rebarBarTypeRev,
                                                startHookRev,
                                                endHookRev,
                                                hostElementType,
                                                normal,
                                                curvesRev,
                                                startHookOrientationApi,
                                                endHookOrientationApi,
                                                uniformSpacing,
                                                orientationAlongRebar);

                TransactionManager.Instance.TransactionTaskDone();

                Element newRebar = rebar.ToDSType(false);
                return newRebar;
            }
            catch (Exception e)
            {
                LogWarningMessageEvents.OnLogWarningMessage(e.Message);
                return null;
            }

        }

        /// <summary>
        /// Creates a Rebar element from a given curve representing the rebar path, a rebar shape and the rebar host element. It is recommended to use the "Autodesk.Rebar.Create.ByCurve" node when possible.
        /// </summary>
        /// <param name="curve">The base curve of the rebar element, whether it is a line, polycurve or ellipse</param>
        /// <param name="rebarShape">The rebar shape defining the rebar element</param>
        /// <param name="rebarBarType">The rebar bar type to use.</param>
        /// <param name="hostElement">The rebar host element to attach the rebar element to.</param>
        /// <param name="startHookType">The rebar hook type to use at the start of the rebar element.</param>
        /// <param name="endHookType">The rebar hook type to use at the end of the rebar element.</param>
        /// <param name="startHookOrientation">The orientation of the start hook.</param>
        /// <param name="endHookOrientation">The orientation of the end hook.</param>
        /// <param name="vector">The orientation of the host being used by the shape to be oriented in the model.</param>
        /// <returns name="Rebar">Generated Rebar element.</returns> 
        [NodeCategory("Create")]

        public static Element FromCurvesAndShape(Curve curve, Element rebarShape, Element rebarBarType, Element startHookType, Element endHookType, string startHookOrientation, string endHookOrientation, Element hostElement, Vector vector)
        {
            Protection.CheckVersion();

            // doc is read outside the try, unlike the other creation nodes; the rest of the work
            // stays inside it so failures become warnings.
            if (curve == null) { return null; }
            Autodesk.Revit.DB.Document doc = DocumentManager.Instance.CurrentDBDocument;
            try
            {

                // A null rebarShape is passed on as null, leaving CreateFromCurvesAndShape to
                // reject it; its exception is caught below.
                Autodesk.Revit.DB.Structure.RebarShape rebarShapeRev = rebarShape == null
                    ? null
                    : (Autodesk.Revit.DB.Structure.RebarShape)rebarShape.InternalElement;
                Autodesk.Revit.DB.Structure.RebarBarType rebarBarTypeRev = rebarBarType == null
                    ? null
                    : (Autodesk.Revit.DB.Structure.RebarBarType)rebarBarType.InternalElement;
                Autodesk.Revit.DB.Structure.RebarHookType startHookRev = startHookType == null
                    ? null
                    : (Autodesk.Revit.DB.Structure.RebarHookType)startHookType.InternalElement;
                Autodesk.Revit.DB.Structure.RebarHookType endHookRev = endHookType == null
                    ? null
                    : (Autodesk.Revit.DB.Structure.RebarHookType)endHookType.InternalElement;
                Autodesk.Revit.DB.Element hostElementType = hostElement == null
                    ? null
                    : hostElement.InternalElement;

                XYZ normal = vector.ToRevitType(false);

                IList<Autodesk.Revit.DB.Curve> curves = new List<Autodesk.Revit.DB.Curve>() { curve.ToRevitType(true) };

                RebarHookOrientation startHookOrientationApi;
                RebarHookOrientation endHookOrientationApi;
                Enum.TryParse(startHookOrientation, out startHookOrientationApi);
                Enum.TryParse(endHookOrientation, out endHookOrientationApi);

                TransactionManager.Instance.EnsureInTransaction(doc);

                Autodesk.Revit.DB.Structure.Rebar rebar = Autodesk.Revit.DB.Structure.Rebar.CreateFromCurvesAndShape(doc,
                                                                  rebarShapeRev,
                                                                  rebarBarTypeRev,
                                                                  startHookRev,
                                                                  endHookRev,
                                                                  hostElementType,
                                                                  normal,
                                                                  curves,
                                                                  startHookOrientationApi,
                                                                  endHookOrientationApi);


                TransactionManager.Instance.TransactionTaskDone();

                // This is the only creation node that guards a null result, returning null without
                // a warning when no rebar is produced.
                Element newRebar = rebar != null ? rebar.ToDSType(false) : null;
                return newRebar;
            }
            catch (Exception e)
            {
                LogWarningMessageEvents.OnLogWarningMessage(e.Message);
                return null;
            }

        }

        /// <summary>
        /// Creates a Free Form Rebar element from a given curve list representing the rebar path. This list must be in the form [[curve 1, curve 2],[]]. 
        /// </summary>
        /// <param name="hostElement">The rebar host element to attach the rebar element to.</param>
        /// <param name="rebarBarType">The rebar bar type to use.</param>
        /// <param name="curves">The coupled base curves of the rebar element, whether it is a line, polycurve or ellipse</param>
        /// <returns name="Rebar">Generated Rebar element.</returns> 
        [NodeCategory("Create")]
        public static Element FreeFormRebar(Element rebarBarType, Element hostElement, IList<IList<Curve>> curves)
        {
            Protection.CheckVersion();

            // An empty outer list returns null; null inner lists or curves throw inside the try
            // and become a warning.
            if (curves.Count == 0) { return null; }

            try
            {
                Autodesk.Revit.DB.Document doc = DocumentManager.Instance.CurrentDBDocument;

                Autodesk.Revit.DB.Structure.RebarBarType rebarBarTypeRev = rebarBarType == null
                    ? null
                    : (Autodesk.Revit.DB.Structure.RebarBarType)rebarBarType.InternalElement;
                Autodesk.Revit.DB.Element hostElementType = hostElement == null
                    ? null
                    : hostElement.InternalElement;
                // The nested structure is kept as is: each inner list stays a separate curve set,
                // in the same order, when passed to CreateFreeForm.
                IList<IList<Autodesk.Revit.DB.Curve>> curvesRev = new List<IList<Autodesk.Revit.DB.Curve>>();
                foreach (IList<Curve> curveList in curves)
                {
                    IList<Autodesk.Revit.DB.Curve> curvesTemp = new List<Autodesk.Revit.DB.Curve>();
                    foreach (Curve curve in curveList)
                    {
                        curvesTemp.Add(curve.ToRevitType(true));
                    }
                    curvesRev.Add(curvesTemp);
                }


                TransactionManager.Instance.EnsureInTransaction(doc);

                // The validation result from CreateFreeForm is received but never read, so a
                // failed validation surfaces only as an exception or a null rebar.
                Autodesk.Revit.DB.Structure.Rebar rebar = Autodesk.Revit.DB.Structure.Rebar.CreateFreeForm(doc,
                                                                  rebarBarTypeRev,
                                                                  hostElementType,
                                                                  curvesRev, out Autodesk.Revit.DB.Structure.RebarFreeFormValidationResult rebarFreeFormValidationResult);

                TransactionManager.Instance.TransactionTaskDone();

                Element newRebar = rebar.ToDSType(false);
                return newRebar;
            }
            catch (Exception e)
            {
                LogWarningMessageEvents.OnLogWarningMessage(e.Message);
                return null;
            }

        }
        /// <summary>
        /// Sets the shape driven rebar's rebar shape. The shape driven rebar accessor must exist for this call to execute.
        /// </summary>
        /// <param name="rebar">The rebar element.</param>
        /// <param name="rebarShape">The rebar shape of the shape driven rebar accessor.</param>
        /// <returns name="Rebar">The rebar element, or null if the operation failed.</returns>
        public static Element SetRebarShapeId(Element rebar, Element rebarShape)
        {
            Protection.CheckVersion();

            if (rebar == null) { return null; }
            // The casts run outside any try block, so a non-rebar element, a non-shape element or
            // a null rebarShape throws to the caller instead of returning null as the summary
            // describes.
            Autodesk.Revit.DB.Structure.Rebar internalRebar = (Autodesk.Revit.DB.Structure.Rebar)rebar.InternalElement;
            Autodesk.Revit.DB.Structure.RebarShape internalRebarShape = (Autodesk.Revit.DB.Structure.RebarShape)rebarShape.InternalElement;
            ElementId shapeId = internalRebarShape.Id;

            // This node uses the Start/End pair around the change instead of the
            // TransactionManager pattern used by the other nodes.
            Revit.Transaction.Transaction.Start(internalRebar);
            // GetShapeDrivenAccessor is not checked first; for a rebar with no shape-driven
            // accessor the call fails with an exception.
            internalRebar.GetShapeDrivenAccessor().SetRebarShapeId(shapeId);
            Revit.Transaction.Transaction.End(internalRebar);

            return rebar;
        }
        
        /// <summary>
        /// Use this node to make a rebar visible in all views. It will only be visible in views that are parallel to the plane of the rebar. Setting this value to false will revert the rebar to it default appearance setting.
        /// </summary>
        /// <param name="rebar">The rebar element.</param>
        /// <param name="view">The 3D view to check.</param>
        /// <param name="solid">If true the rebar will solid for any 3D view in which it is viewed in plane, else false.</param>
        /// <returns name="Rebar">The rebar element, or null if the operation failed.</returns>
        public static Element SetSolidInView(Element rebar, Revit.Elements.Views.View3D view, bool solid = true)
        {
            Protection.CheckVersion();

            if (rebar == null) { return null; }

            // Unlike SetUnobscuredInView, a null view is checked and yields null instead of a
            // null-reference exception.
            if (view == null) { return null; }

            Autodesk.Revit.DB.Document doc = DocumentManager.Instance.CurrentDBDocument;

            // The cast requires a Revit 3D view; any other view type throws because there is no
            // try block here.
            Autodesk.Revit.DB.View3D viewRevit = (Autodesk.Revit.DB.View3D)view.InternalElement;

            Autodesk.Revit.DB.Structure.Rebar rebarRevit = (Autodesk.Revit.DB.Structure.Rebar)rebar.InternalElement;

            // EnsureInTransaction joins an already open transaction if there is one, so several
            // nodes can change the document within the same transaction.
            TransactionManager.Instance.EnsureInTransaction(doc);
            rebarRevit.SetSolidInView(viewRevit, solid);
            TransactionManager.Instance.TransactionTaskDone();

            return rebar;
        }

        /// <summary>
        /// Use this node to make a rebar always visible in the given view. This method works for any type of view, including approximate views such as plan and perspective 3D views. Setting this value to false will revert the rebar to it default appearance setting.
        /// </summary>
        /// <param name="rebar">The rebar element.</param>
        /// <param name="view">The view to check.</param>
        /// <param name="unobscured">If true the rebar will always completely visible in this view, else false.</param>
        /// <returns name="Rebar">The rebar element, or null if the operation failed.</returns>
        public static Element SetUnobscuredInView(Element rebar, Revit.Elements.Views.View view, bool unobscured = true)
        {
            Protection.CheckVersion();

            if(rebar == null) { return null; }

            Autodesk.Revit.DB.Document doc = DocumentManager.Instance.CurrentDBDocument;

            // view is not null-checked, so a null view throws here rather than returning null.
            Autodesk.Revit.DB.View viewRevit = (Autodesk.Revit.DB.View)view.InternalElement;

            Autodesk.Revit.DB.Structure.Rebar rebarRevit = (Autodesk.Revit.DB.Structure.Rebar)rebar.InternalElement;

            TransactionManager.Instance.EnsureInTransaction(doc);
            rebarRevit.SetUnobscuredInView(viewRevit, unobscured);
            TransactionManager.Instance.TransactionTaskDone();

            // The same wrapper that was passed in is returned so the node can be chained, not a
            // new wrapper of the changed element.
            return rebar;
        }
    }

}
