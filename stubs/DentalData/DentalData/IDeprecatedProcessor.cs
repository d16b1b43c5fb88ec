// Stand-in for the CAD host's DentalData.IDeprecatedProcessor, the mark of a processor that is no longer offered.
namespace DentalData;

public interface IDeprecatedProcessor
{
}
