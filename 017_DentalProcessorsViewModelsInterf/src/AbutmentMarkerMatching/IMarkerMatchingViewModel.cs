/*
 * Rough and full marker matching commands, with flags for whether a distance map is available and
 * whether a full match is pending.
 */
using System.Windows.Input;
using DentalConfig.ViewModels;

namespace DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;

public interface IMarkerMatchingViewModel : IViewModelWithModel
{
    object AsyncAwaitHelper { get; set; }
    bool IsDistanceMapAvailable { get; }
    bool IsFullMatchingPending { get; }

    ICommand RoughMatchingCommand { get; }
    ICommand FullMatchingCommand { get; }
}
