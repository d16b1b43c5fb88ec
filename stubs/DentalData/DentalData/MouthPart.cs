// Stand-in for the CAD host's DentalData.MouthPart: the mouth cut out of the smile photo.
namespace DentalData;

public class MouthPart : ToothPart
{
    // Whether the mouth casts its shadow onto the teeth behind it.
    public bool CastShadow { get; set; }
}
