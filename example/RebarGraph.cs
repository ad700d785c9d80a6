using Autodesk.Revit.DB;

namespace StructuralDesign.Example
{
    public static class RebarGraph
    {
        public static void Run(Document doc, SampleModel model)
        {
        }
    }
}
