// Stand-in for the CAD host's DentalData.SmileDesign.SmileLines: the smile lines the smile photo service finds on a photo
// (their angles come in degrees).
namespace DentalData.SmileDesign;

public class SmileLines
{
    public SmileLines CloneDeep() => (SmileLines)MemberwiseClone();

    // The stand-in holds no lines, so there is no angle to convert.
    public void ConvertAnglesFromDegToRad()
    {
    }
}
