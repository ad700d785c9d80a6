/*
 * Stops any node when the running Revit version lies outside a supported range by throwing an
 * exception.
 */
using System;
using RevitServices;
using RevitServices.Persistence;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using Autodesk.Revit.UI;

using UnitUtils = Autodesk.Revit.DB.UnitUtils;
using ForgeTypeId = Autodesk.Revit.DB.ForgeTypeId;
using Dynamo.Graph.Nodes;

namespace StructuralDesign.Model
{
    internal static class Protect
    {
        
        public static void CheckVersion()
        {
            UIApplication uiApp = DocumentManager.Instance.CurrentUIApplication;            
            // VersionNumber is a string parsed as a number; the check lets 2019 through 2023 pass
            // and rejects, for example, 2018 or 2024 with a general Exception that names the
            // version.
            double version = Convert.ToDouble(uiApp.Application.VersionNumber);

            if (version < 2019 || version >= 2024)
            {
                var ex = new Exception($"Apparently, you are trying to use the Structural Design package with the {version} version of Revit that is not supported. Please contact with Jan Kowal to get support, you can find him on Twitter @jkowal.");
                throw ex;
            }
        }
    }
}
