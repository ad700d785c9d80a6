namespace StructuralDesign.Example
{
    public static class FrameGraph
    {
        public static void Run()
        {
        }
    }
}
