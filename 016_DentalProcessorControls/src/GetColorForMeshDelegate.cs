/*
 * Callback that returns the BrushingMeshColors to use for one viewer mesh.
 */
using DentalBaseDotNet;

namespace DentalProcessorControls
{
    public delegate BrushingMeshColors GetColorForMeshDelegate(ViewerObject mesh);
}
