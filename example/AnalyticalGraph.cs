using Autodesk.Revit.DB;

namespace StructuralDesign.Example
{
    public static class AnalyticalGraph
    {
        public static void Run(Document doc, SampleModel model)
        {
        }
    }
}
