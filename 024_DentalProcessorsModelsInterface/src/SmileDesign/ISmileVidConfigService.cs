/*
 * Declares the wizard priority for the smile video processor and a per-jaw check of whether an
 * upload could be possible.
 */
namespace DentalProcessors.Models.Interface.SmileDesign;

public interface ISmileVidConfigService
{
    int SmileVideoWizardProcessorPriority { get; }

    bool SmileVideoUploadCouldBePossible(IJaw jaw);
}
