// Stand-in for the CAD host's DentalHelperLib.IDistanceToAntagonists, the colouring of distances between a jaw's parts.
using DentalData;

namespace DentalHelperLib
{
    public interface IDistanceToAntagonists
    {
        bool IgnorePartVisibilityDuringUpdates { get; set; }

        bool IsSpecialMode { get; }

        // The part types each mode colours from and to.
        ToothPartTypeCollection SituPreOpTo { get; }
        ToothPartTypeCollection BarDistanceToAnatomicVisualizeFrom { get; }
        ToothPartTypeCollection BarDistanceToAnatomicVisualizeTo { get; }
        ToothPartTypeCollection DistanceToScanDataVisualizeFrom { get; }
        ToothPartTypeCollection DistanceToScanDataVisualizeTo { get; }
        ToothPartTypeCollection DistanceToAbutmentVisualizeFrom { get; }
        ToothPartTypeCollection DistanceToAbutmentVisualizeTo { get; }

        // The situation scan of the tooth, or null.
        ToothPart FindPossibleSituScanForTooth(Tooth tooth);

        // Whether the jaw's data asks for ortho or preparation planning parts; the host's planning modes are absent, so none is expected here.
        static bool SolverenOrthoOrPreparationPlanningPartsExpectedOrPossible(Jaw jaw) => false;
        // Raised when the active distance-to-antagonists control or its mode changes.
        static event Action<IDistanceToAntagonists, IDistanceToAntagonistVisualizationMode> OnDistanceToAntagonistsModeChanged;
    }
}
