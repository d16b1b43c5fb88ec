/*
 * Declares a factory that builds a bridge split model for a given processor.
 */
namespace DentalProcessors.Models.Interface.BridgeSplit.Services;

public interface IBridgeModelFactoryService
{
    BridgeSplitModel CreateBridgeSplitModelForProcessor(IIProcessor processor);
}
