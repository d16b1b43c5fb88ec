/*
 * Exposes two bridge-split UI switches by reading the global ApplicationSettings on each access,
 * so changes there show at once.
 */
using DentalData.Config;
using DentalProcessors.ViewModels.Interface.BridgeSplit;

namespace DentalProcessors.ViewModels.BridgeSplit
{
  internal class BridgeSplitDirectionSelectionViewModelConfigService : IBridgeSplitDirectionSelectionViewModelConfigService
  {
    public bool IsSetFromViewEnabled => ApplicationSettings.BridgeSplitEnableSetInsertionFromView;
    public bool CanSetInsertionDirectionToDefault => ApplicationSettings.BridgeSplitDefaultButtonEnabled;
  }
}
