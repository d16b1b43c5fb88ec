using GalaSoft.MvvmLight.Command;

namespace SylaNex.AIFeatures.ViewModels;

/// <summary>
/// Content of the AI feature bar, which the bar can close.
/// </summary>
internal interface IAIFeatureBarViewModel
{
    RelayCommand CloseCommand { get; }
}
