// Stand-in for the CAD host's handler of mesh changes of a viewer object.
using DentalBaseDotNet;

namespace DentalData
{
    public delegate void MeshChangedHandler(ViewerObject objThatChanged, bool meshCoordinateSystemTransformationChanged, bool vertexPositionDataChanged, bool triangleIndexDataChanged, int meshChangeIdentifier, ref bool sendLaterAgainPlease);
}
