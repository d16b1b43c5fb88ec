// Stand-in for the CAD host's DentalData.JawType: which jaw.
namespace DentalData
{
    public enum JawType
    {
        Upper,
        Lower
    }
}
