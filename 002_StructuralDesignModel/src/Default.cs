/*
 * Supplies null as the default for optional node inputs, which callers then replace.
 */
using Autodesk.DesignScript.Runtime;

namespace StructuralDesign.Model
{   
    public static class Default
    {
        [IsVisibleInDynamoLibrary(false)]
        public static object SetValue()
        {
            return null;
        }
    }
}
