/*
 * Reconstruction variants: default, straight or angulated screw channel, or cemented without a
 * screw hole.
 */
namespace DentalProcessorControls.NestingControls
{
    public enum ReconstructionFeatureSelection
    {
        Default,
        WithScrewChannelStraight,
        WithScrewChannelAngulated,
        CementedNoScrewHole
    }
}
