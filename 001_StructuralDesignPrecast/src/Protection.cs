/*
 * Reads the running Revit version through the Dynamo document manager and throws unless it is
 * supported; both Computation methods call it before doing any work.
 */
using System;
using RevitServices.Persistence;

namespace StructuralDesign.Precast
{
    internal static class Protection
    {
        public static void CheckVersion()
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;
            var dynamoRevitUIApplication = DocumentManager.Instance.CurrentUIApplication;
            var application = dynamoRevitUIApplication.Application;
            double version;

            // The version string, such as "2020", is parsed into a number so it can be
            // range-checked.
            version = Convert.ToDouble(application.VersionNumber);

            // Allowed range is 2019 inclusive to 2021 exclusive: 2020 passes, 2021 throws.
            if (version < 2019 || version >= 2021)
            {
                var exception = new Exception($"Apparently, you are trying to use the Structural Design package with the {version} version of Revit that is not supported. Please contact with Jane Doe to get support, you can find her on Twitter @janedoe.");

                throw exception;
            }
        }
    }
}
