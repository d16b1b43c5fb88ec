namespace DentalProcessors.ViewModels.Interface.BridgeSplit;

public enum BridgeSplitterMovementMode
{
    Move,
    Rotate,
    // The names the views read for the same two modes.
    SplitBridge = Move,
    SplitBridgeAndPartVisibility = Rotate
}

/// <summary>
/// One selectable entry per movement mode. It declares PropertyChanged itself without implementing
/// INotifyPropertyChanged.
/// </summary>
public interface IBridgeSplitterMovementModeViewModel
{
    string DisplayName { get; }
    object IconSource { get; }
    BridgeSplitterMovementMode MovementType { get; }
    bool Selected { get; set; }

    event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
}
