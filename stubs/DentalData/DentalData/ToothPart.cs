// Stand-in for the CAD host's DentalData.ToothPart (one part of a tooth, e.g. its crown or its preparation).
namespace DentalData
{
    public class ToothPart
    {
    }
}
