// Stand-in for the CAD host's DentalProcessors.UpdateAdditionalExtractionAreaManaged, which updates the extra extraction area of a virtual extraction.
namespace DentalProcessors
{
    public class UpdateAdditionalExtractionAreaManaged
    {
    }
}
