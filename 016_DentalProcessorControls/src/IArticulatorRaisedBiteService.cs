/*
 * Contract for applying and reverting a raised bite for an articulator processor, checking whether
 * one is applied, and telling which tooth parts it ignores. The revert methods take optional
 * view-transform and prompt flags.
 */
using DentalData;
using DentalProcessors.Models.Interface;

namespace DentalProcessorControls
{
    public interface IArticulatorRaisedBiteService
    {
        bool ApplyRaisedBite(IArticulatorProcessor proc, bool forceDontAsk);
        bool IsRaisedBiteApplied();
        bool IsToothPartIgnoredInArticulatorRaisedBite(ToothPart tp);
        void RevertRaisedBiteAndClearArticulatorResultsOnDemand(bool transformView, bool askUser = true);
        void RevertRaisedBite(bool transformView = false, bool ignoreModelBuilderResults = false);
    }
}
