// Stand-in for the CAD host's DentalData.OcclusalRimEditInterface, the editor of an occlusal rim.
namespace DentalData;

public class OcclusalRimEditInterface
{
}
