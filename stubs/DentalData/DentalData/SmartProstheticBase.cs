// Stand-in for the CAD host's DentalData.SmartProstheticBase: a prosthetic base the host rebuilds from the tissue it was made from.
using DentalHelperLib;

namespace DentalData
{
    public class SmartProstheticBase : ProstheticBase
    {
        public enum IgnoredReason
        {
            None,
            Ignored,
        }

        public IgnoredReason asIgnored { get; set; }

        // The tooth the base belongs to.
        public Tooth Owner { get; set; }

        // The tissue part the base was made from; the host finds it in the owner's scan, none is found here.
        public ToothPart GetSourceTissue(Tooth owner, ToothProcessorException processorException) => null;
    }
}
