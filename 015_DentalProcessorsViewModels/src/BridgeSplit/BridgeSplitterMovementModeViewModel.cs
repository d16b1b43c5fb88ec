/*
 * Defines two selectable movement modes for the bridge splitter, move and rotate, for a list the
 * user picks from. Each reports its mode value, a translated label and an icon. They differ only
 * in the mode value and translation key. Selection is held per instance and announced through
 * property-change notification.
 */
using DentalConfig;
using DentalHelperLib;
using DentalProcessors.ViewModels.Interface.BridgeSplit;

namespace DentalProcessors.ViewModels.BridgeSplit
{
  public class BridgeSplitterMovementModeMoveViewModel : ViewModel, IBridgeSplitterMovementModeViewModel
  {
    internal ITranslationProvider Translation { get; }
    internal DentalConfig.IIconProvider Icon { get; }

    private bool _selected;

    public BridgeSplitterMovementModeMoveViewModel(ITranslationProvider translationProvider, DentalConfig.IIconProvider iconProvider)
    {
      Translation = translationProvider;
      Icon = iconProvider;
    }

    public BridgeSplitterMovementMode MovementType => BridgeSplitterMovementMode.Move;
    /// <summary>
    /// Looked up through the translation provider on every read rather than cached.
    /// </summary>
    public string DisplayName => Translation["MoveBridgeSplitter"];
    public object IconSource => Icon["RotateModel"];

    public bool Selected
    {
      get => _selected;
      // Raises PropertyChanged on every assignment, even when the value does not change.
      set
      {
        _selected = value;
        RaisePropertyChanged(nameof(Selected));
      }
    }
  }

  public class BridgeSplitterMovementModeRotateViewModel : ViewModel, IBridgeSplitterMovementModeViewModel
  {
    internal ITranslationProvider Translation { get; }
    internal DentalConfig.IIconProvider Icon { get; }

    private bool _selected;

    public BridgeSplitterMovementModeRotateViewModel(ITranslationProvider translationProvider, DentalConfig.IIconProvider iconProvider)
    {
      Translation = translationProvider;
      Icon = iconProvider;
    }

    public BridgeSplitterMovementMode MovementType => BridgeSplitterMovementMode.Rotate;
    /// <summary>
    /// Same per-read lookup as the move mode, with its own key.
    /// </summary>
    public string DisplayName => Translation["RotateBridgeSplitter"];
    public object IconSource => Icon["RotateModel"];

    public bool Selected
    {
      get => _selected;
      set
      {
        _selected = value;
        RaisePropertyChanged(nameof(Selected));
      }
    }
  }
}
