// Stand-in for the CAD host's DentalData.IDistanceToAntagonistVisualizationMode, what the distance visualization colours.
namespace DentalData;

public enum IDistanceToAntagonistVisualizationMode
{
    None,
    IntersectionsOnly,
    IntersectionsOnly_WithBarEdit,
    Proximity,
    FreeMode,
    DistanceToScanData,
    ReducedParts,
    SituPreOp,
    Thicknesses,
    OrthoToothReductionVisualization,
    AnglesToAxis,
    BarDistanceToAnatomic,
    DistanceToAbutment,
    Scale,
    Veneers,
    FractionToAntagonistAreaStatistics,
}
