/*
 * Exposes a material block entry plus a descriptor-derived and a settable nullable
 * support-disconnect-after-milling percentage.
 */
namespace DentalProcessorControls
{
    using DentalNesting;

    public interface IProductionUnit
    {
        MaterialBlockLibraryEntry MaterialBlockLibraryEntry { get; }
        double? SupportDisconnectAfterMillingPercentageFromMaterialDescriptor { get; }
        double? SupportDisconnectAfterMillingPercentage { get; set; }
    }
}
