// Stand-in for the CAD host's DentalNesting.GreenBody: reads a blank file into a viewer object.
using DentalBaseDotNet;

namespace DentalNesting
{
    public static class GreenBody
    {
        public static ViewerObject LoadFromFile(object scene, string fileName, bool loadMesh, bool loadMetaData)
        {
            return null;
        }
    }
}
