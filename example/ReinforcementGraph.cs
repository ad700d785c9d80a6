using Autodesk.Revit.DB;

namespace StructuralDesign.Example
{
    public static class ReinforcementGraph
    {
        public static void Run(Document doc, SampleModel model)
        {
        }
    }
}
