// Stand-in for the CAD host's ortho tooth-placement service client (DentalServices.OrthoFiposGenerator).
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DentalServices.Application;

namespace DentalServices
{
    public class OrthoFiposGenerator
    {
        // No segmentation run exists here.
        public IReadOnlyList<int> GetSegmentedToothNumbersFromLastRunFdi() => null;

        public Task RemoveTeeth(IReadOnlyCollection<SwitchToothNumberInstruction> instructions, CancellationToken cancellationToken, ServiceRequestReason reason)
            => Task.CompletedTask;

        public Task ChangeToothNumbersAsync(IReadOnlyList<SwitchToothNumberInstruction> instructions, CancellationToken cancellationToken, ServiceRequestReason reason)
            => Task.CompletedTask;
    }
}
