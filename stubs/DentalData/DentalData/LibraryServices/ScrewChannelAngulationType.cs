// Stand-in for the CAD host's DentalData.LibraryServices.ScrewChannelAngulationType.
namespace DentalData.LibraryServices;

public enum ScrewChannelAngulationType
{
    Straight,
    Angled,
}
