using DentalProcessors.Models.Interface.BridgeSplit.Models;

namespace DentalProcessors.Models.Interface
{
    public interface IBridgeSplitProcessor : IIProcessor
    {
        /// <summary>
        /// Sets whether non-SLM restorations are accepted as input parts. 
        /// Default: false, meaning only SLM generated restorations are accepted. 
        /// When Set to True, this allows the user to split MillingBlocks and all other Object-Types. 
        /// However a warning will be displayed once this is set to true to signal the user to be careful.
        /// </summary>
        public bool AcceptsNonSLMPart { get; set; }
        /// <summary>
        /// SplitModel has no setter here, so consumers can read and bind to it but cannot replace
        /// the instance through this interface.
        /// </summary>
        BridgeSplitModel SplitModel { get; }
        void UndoAction(bool keepSplitter);
    }
}
