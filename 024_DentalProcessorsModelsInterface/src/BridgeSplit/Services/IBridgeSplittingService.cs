/*
 * Declares splitting a bridge under a watchdog with a result value, checking whether a model is
 * already split, and validating its part.
 */
namespace DentalProcessors.Models.Interface.BridgeSplit.Services;

public interface IBridgeSplittingService
{
    RetVal SplitBridge(BridgeSplitModel splitModel, AsyncOperationWatchDog watchDog);

    bool IsSplit(BridgeSplitModel splitModel);
        
    bool PartIsValidForBridgeSplit(BridgeSplitModel model);
}
