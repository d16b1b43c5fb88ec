// Stand-in for the CAD host's DentalData.ToothDir: a side of a tooth along the jaw.
namespace DentalData
{
    public enum ToothDir
    {
        Unknown,
        Mesial,
        Distal
    }
}
