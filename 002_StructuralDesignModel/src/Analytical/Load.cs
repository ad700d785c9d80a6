using System;

// Dynamo
using Dynamo.Graph.Nodes;
using Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Runtime;

// Revit
using Revit.GeometryConversion;
using Revit.Elements;

// Revit API
using Autodesk.Revit.DB.Structure;


namespace StructuralDesign.Model.Analytical
{
    /// <summary>
    /// Line loads on analytical sticks, created in Dynamo's managed transaction and assigned to a
    /// load case.
    /// </summary>
    public static class Load
    {
        /// <summary>
        /// Create a Line Load on an Analytical Model Stick.
        /// </summary>
        /// <param name="analyticalModelStick">Revit.Elements.Element</param>
        /// <param name="loadCase">Revit.Elements.Element</param>
        /// <param name="forceVector1">Autodesk.DesignScript.Geometry.Vector by the start of the stick.</param>
        /// <param name="momentVector1">Autodesk.DesignScript.Geometry.Vector by the start of the stick.</param>
        /// <param name="forceVector2">Autodesk.DesignScript.Geometry.Vector by the end of the stick.</param>
        /// <param name="momentVector2">Autodesk.DesignScript.Geometry.Vector by the end of the stick.</param>
        /// <param name="uniform">If true the force and moment vectors at the beginning and end of the stick will be the same.</param>
        [NodeCategory("Create")]
        private static void Line(Revit.Elements.Element analyticalModelStick, Revit.Elements.Element loadCase,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] Vector forceVector1 = null, [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] Vector momentVector1 = null,
            [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] Vector forceVector2 = null, [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] Vector momentVector2 = null,
            bool uniform = true)
        {
            // Version check
            Protect.CheckVersion();
            // Any exception is logged as a warning, so a failed load is reported to the graph.
            try
            {
                // Default vectors
                if (forceVector1 == null)
                    forceVector1 = Vector.ByCoordinates(0, 0, 0);
                // Any vector left null means no force or moment at that end, since it becomes a
                // zero vector.
                if (momentVector1 == null)
                    momentVector1 = Vector.ByCoordinates(0, 0, 0);
                if (forceVector2 == null)
                    forceVector2 = Vector.ByCoordinates(0, 0, 0);
                if (momentVector2 == null)
                    momentVector2 = Vector.ByCoordinates(0, 0, 0);

                // Get document
                Autodesk.Revit.DB.Document doc = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;

                // Get revit elements
                Autodesk.Revit.DB.Structure.AnalyticalModelStick stick = analyticalModelStick == null ? null : (Autodesk.Revit.DB.Structure.AnalyticalModelStick)analyticalModelStick.InternalElement;
                // A null load case throws here, and the catch below logs it without creating a load.
                Autodesk.Revit.DB.Structure.LoadCase lc = (Autodesk.Revit.DB.Structure.LoadCase)loadCase.InternalElement;

                // convert vectors to revit type
                Autodesk.Revit.DB.XYZ fv1 = GeometryPrimitiveConverter.ToRevitType(forceVector1, false);
                // Only the start vectors go to Create; the end vectors are set on the load after
                // it exists.
                Autodesk.Revit.DB.XYZ mv1 = GeometryPrimitiveConverter.ToRevitType(momentVector1, false);

                // Load type optional parameter
                Autodesk.Revit.DB.Structure.LineLoadType type = null;

                // Start transaction
                RevitServices.Transactions.TransactionManager.Instance.EnsureInTransaction(doc);

                // Create a new line load on the stick
                LineLoad ll = LineLoad.Create(doc, stick, fv1, mv1, type);

                // Set force and moment vectors at the end of members
                if (uniform)
                {
                    // When uniform, the end takes the start values, so any forceVector2 or
                    // momentVector2 passed in is ignored.
                    forceVector2 = forceVector1;
                    momentVector2 = momentVector1;
                }
                Autodesk.Revit.DB.XYZ fv2 = GeometryPrimitiveConverter.ToRevitType(forceVector2, false);
                Autodesk.Revit.DB.XYZ mv2 = GeometryPrimitiveConverter.ToRevitType(momentVector2, false);
                // For example, a start force of (0,0,-5) with uniform true gives (0,0,-5) at both
                // ends; with uniform false and a zero end force, the load tapers to zero along the
                // stick.
                ll.ForceVector2 = fv2;
                ll.MomentVector2 = mv2;

                // Set load case
                ll.LoadCaseId = lc.Id;

                // End transaction
                RevitServices.Transactions.TransactionManager.Instance.TransactionTaskDone();
                // Force close transaction to avoid editing errors
                RevitServices.Transactions.TransactionManager.Instance.ForceCloseTransaction();
            }
            catch (Exception e)
            {
                DynamoServices.LogWarningMessageEvents.OnLogWarningMessage(e.Message);
            }
        }
    }
}
