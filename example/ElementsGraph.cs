using Autodesk.Revit.DB;

namespace StructuralDesign.Example
{
    public static class ElementsGraph
    {
        public static void Run(Document doc, SampleModel model)
        {
        }
    }
}
