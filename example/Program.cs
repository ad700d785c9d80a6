using System;
using System.Collections;
using System.Linq;
using Autodesk.Revit.DB;
using DynamoServices;

namespace StructuralDesign.Example
{
    /// <summary>
    /// Does Dynamo's part: opens a stand-in Revit 2020 session with a metric document, prints each
    /// warning a node logs, and runs nodes of each part in a small graph, printing their outputs.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            LogWarningMessageEvents.LogWarningMessage += message => Console.WriteLine($"  warning: {message}");
            Document doc = Host.OpenSession("2020", DisplayUnitSystem.METRIC);
            var model = new SampleModel(doc);

            PrecastGraph.Run();
            FrameGraph.Run();
            ElementsGraph.Run(doc, model);
            AnalyticalGraph.Run(doc, model);
            RebarGraph.Run(doc, model);
            ReinforcementGraph.Run(doc, model);
        }

        /// <summary>Prints a node's output, lists in brackets.</summary>
        public static void Print(string label, object value) => Console.WriteLine($"{label}: {Show(value)}");

        private static string Show(object value) =>
            value is string || !(value is IEnumerable items) ? Convert.ToString(value ?? "null", System.Globalization.CultureInfo.InvariantCulture)
                : "[" + string.Join(", ", items.Cast<object>().Select(Show)) + "]";
    }
}
