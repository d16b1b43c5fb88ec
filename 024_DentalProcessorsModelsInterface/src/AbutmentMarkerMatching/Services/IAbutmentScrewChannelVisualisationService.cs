/*
 * Declares two screw channel display calls: one that works on a given tooth, and one argument-free
 * reset whose cleared state lives in the implementer.
 */
using DentalData;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services
{
    public interface IAbutmentScrewChannelVisualisationService
    {
        void DisplayDefaultScrewChannelIfAngulated(Tooth tooth);

        void ResetIsScrewChannelDirectionOutOfAngulationPlaneErrorMessageSuppressed();
    }
}
