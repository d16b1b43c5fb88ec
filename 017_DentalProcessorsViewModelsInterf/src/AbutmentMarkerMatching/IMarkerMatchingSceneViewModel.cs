/*
 * The marker matching scene. It adds a settable marker clip ratio, a separate maximal ratio, a
 * pending completion flag and a workflow flag to the shared preview members.
 */
using DentalConfig.ViewModels;

namespace DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;

public interface IMarkerMatchingSceneViewModel : IViewModelWithModel, ILibraryPreviewViewModel
{
    double MarkerClipRatio { get; set; }
    double MaximalMarkerClipRatio { get; }
    bool IsNotificationForCompletionPending { get; set; }
    bool UsesImplantReferenceWorkflow { get; }
}
