// Stand-in for the CAD host's DentalProcessors.ExternalAntagonistLoadingSettings: what loading an external antagonist for a simulation needs.
namespace DentalProcessors
{
    public class ExternalAntagonistLoadingSettings
    {
        public ExternalAntagonistLoadingSettings(bool needsAntagonist, bool hasFreeformStackingData)
        {
            NeedsAntagonist = needsAntagonist;
            HasFreeformStackingData = hasFreeformStackingData;
        }

        public bool NeedsAntagonist { get; }

        public bool HasFreeformStackingData { get; }
    }
}
