// Stand-in for the CAD host's DentalData.ImplantMeshVisualizationMode, how implant meshes are shown.
namespace DentalData
{
    public enum ImplantMeshVisualizationMode
    {
        Standard,
        NaturalTexturing,
        ThresholdVisualization,
        BothHideToothParts
    }
}
