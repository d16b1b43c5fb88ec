// Stand-in for the CAD host's DentalProcessors.SurgicalGuideFreeformProcessorBase: the processor that base of the surgical guide freeform steps (the kernel is the host's).
namespace DentalProcessors
{
    public class SurgicalGuideFreeformProcessorBase : FreeformProcessor
    {
        // Intersection checks of the guide are the host's geometry kernel: none is found here.
        public bool HasIntersectionWithClearance() => false;

        public List<DentalData.ToothPart> CollidingToothPartsWithInvasiveParts() => new List<DentalData.ToothPart>();
    }
}
