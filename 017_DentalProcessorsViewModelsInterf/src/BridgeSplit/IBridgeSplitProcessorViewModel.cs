/*
 * Bridge splitting. A splitter is picked by name and a movement mode is chosen, then the current
 * bridge is split or the split is undone, with flags for split state and an unknown splitter
 * library. Methods handle preparation and the updates after mouse interaction or free rotation of
 * the splitter.
 */
using DentalData;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace DentalProcessors.ViewModels.Interface.BridgeSplit;

public interface IBridgeSplitProcessorViewModel : INotifyPropertyChanged
{
    object Model { get; }
    bool IsSplit { get; }
    bool IsSplitterActive { get; }
    IEnumerable<IBridgeSplitterMovementModeViewModel> MovementModes { get; }
    /// <summary>
    /// Nullable, so a selected movement mode may be absent.
    /// </summary>
    BridgeSplitterMovementMode? SelectedMovementMode { get; }
    string SelectedSplitter { get; set; }
    ICommand SplitBridgeCommand { get; }
    IEnumerable<string> Splitters { get;}
    ICommand UndoSplitCommand { get; }
    ToothPart CurrentBridge { get; }
    bool IsSplitWithoutReapply { get; }
    bool AppliedSplitterLibraryIsUnknown { get; }
    void PrepareControlAction();
    void SetSplitterWasRotatedFreely();
    void UpdateSplitterAfterMouseInteraction();
}
