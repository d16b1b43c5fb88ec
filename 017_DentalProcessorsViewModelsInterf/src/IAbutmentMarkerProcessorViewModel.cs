/*
 * Top-level abutment marker processor view model. It holds the tooth selection, matching scene and
 * matching view models, commands to step between teeth and download libraries, and a flag with a
 * command about incompatibility with the model creator.
 */
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using System.Windows.Input;

namespace DentalProcessors.ViewModels.Interface;

public interface IAbutmentMarkerProcessorViewModel
{
    IToothSelectionViewModel ToothSelectionViewModel { get; }
    IMarkerMatchingSceneViewModel MarkerMatchingSceneViewModel { get; }
    IMarkerMatchingViewModel MarkerMatchingViewModel { get; }
    bool EnableLibraryDownload { get; }
    ICommand DownloadMoreLibrariesCommand { get; }
    ICommand PreviousToothCommand { get; }
    ICommand NextToothCommand { get; }
     bool IsIncompatibleWithModelCreator { get; }
    ICommand ShowMoreInfoAboutModelCreatorImcompatibilityCommand { get; }
}
