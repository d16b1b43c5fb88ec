// Stand-in for the CAD host's DentalHelperLib.DentalProcessorInfo: names a processor type that a tool list offers.
namespace DentalHelperLib;

public class DentalProcessorInfo
{
    public Type Type { get; set; }
}
