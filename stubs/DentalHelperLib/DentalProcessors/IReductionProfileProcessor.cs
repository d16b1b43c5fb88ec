// Stand-in for the CAD host's DentalProcessors.IReductionProfileProcessor: a processor that reduces bone by the masks of its profile controller.
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public interface IReductionProfileProcessor
    {
        ToothPartType ReductionInputToothPartType { get; }

        ReductionProfileController ProfileController { get; }

        RetVal RunReduction(ToothPart input, bool isLowerJaw, AsyncOperationWatchDog watchDog);

        void RevertReduction(JawType jaw);
    }
}
