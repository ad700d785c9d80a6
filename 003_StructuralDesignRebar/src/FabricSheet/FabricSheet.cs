using Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Runtime;
using Dynamo.Graph.Nodes;
using Revit.Elements;
using Revit.GeometryConversion;
using RevitServices.Persistence;
using RevitServices.Transactions;
using DSElement = Revit.Elements.Element;
using RevitElement = Autodesk.Revit.DB.Element;
using RevitFabricSheet = Autodesk.Revit.DB.Structure.FabricSheet;


namespace StructuralDesign.Rebar.FabricSheet
{
#if RELEASE2020
	[SupressImportIntoVM]
	#endif
    public static class FabricSheet
    {
        /// <summary>
        /// This node will set fabric sheet solid in view.
        /// </summary>
        ///<param name="fabricSheet">The FabricSheet object.</param>
        ///<param name="view">The view where the Revit element appears.</param>
        ///<param name="solid">"True" to show rebar fill pattern, otherwise "False".</param>
        ///
        /// <returns>Elements</returns>
        public static DSElement SetSolidInView(
            DSElement fabricSheet,
            Revit.Elements.Views.View3D view,
            bool solid = true)
        {
            StructuralDesign.Rebar.Protection.CheckVersion();

            if (fabricSheet == null)
                return null;

            if (view == null)
                return null;

            Autodesk.Revit.DB.Document document = DocumentManager.Instance.CurrentDBDocument;
            var fs = (RevitFabricSheet)fabricSheet.InternalElement;
            var view3D = (Autodesk.Revit.DB.View3D)view.InternalElement;

            // Begin transaction
            TransactionManager.Instance.EnsureInTransaction(document);

            fs.SetSolidInView(view3D, solid);

            // End transaction
            TransactionManager.Instance.TransactionTaskDone();

            return ElementWrapper.ToDSType(fs, false);
        }

        /// <summary>
        /// This node will set fabric sheet unobscured in view.
        /// </summary>
        ///<param name="fabricSheet">The FabricSheet object.</param>
        ///<param name="view">The view where the Revit element appears.</param>
        ///<param name="unobscured">"True" to show rebar unobscured, otherwise "False".</param>
        ///
        /// <returns>Elements</returns>
        public static DSElement SetUnobscuredInView(
            DSElement fabricSheet,
            Revit.Elements.Views.View view,
            bool unobscured = true)
        {
            StructuralDesign.Rebar.Protection.CheckVersion();

            if (fabricSheet == null)
                return null;

            if (view == null)
                return null;

            Autodesk.Revit.DB.Document document = DocumentManager.Instance.CurrentDBDocument;
            var fs = (RevitFabricSheet)fabricSheet.InternalElement;
            var rview = (Autodesk.Revit.DB.View)view.InternalElement;

            // Begin transaction
            TransactionManager.Instance.EnsureInTransaction(document);

            fs.SetUnobscuredInView(rview, unobscured);

            // End transaction
            TransactionManager.Instance.TransactionTaskDone();

            return ElementWrapper.ToDSType(fs, false);
        }
    }
}
