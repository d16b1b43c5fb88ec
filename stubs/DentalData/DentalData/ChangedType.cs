// Stand-in for the CAD host's DentalData.ChangedType: what changed on a tooth part.
namespace DentalData
{
    [Flags]
    public enum ChangedType
    {
        None = 0,
        ColorChange = 1,
    }
}
