// Stand-in for the CAD host's DentalData.Scanning.Metadata._2D.Common.ImageInfo (a 2D image of scan metadata).
namespace DentalData.Scanning.Metadata._2D.Common;

public class ImageInfo
{
}
