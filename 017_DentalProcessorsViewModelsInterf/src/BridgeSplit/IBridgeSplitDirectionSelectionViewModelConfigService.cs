/*
 * Configuration switches for the default and from-view insertion direction options.
 */
namespace DentalProcessors.ViewModels.Interface.BridgeSplit;

public interface IBridgeSplitDirectionSelectionViewModelConfigService
{
    bool CanSetInsertionDirectionToDefault { get; }
    bool IsSetFromViewEnabled { get;  }
}
