// Stand-in for the CAD host's DentalData.ProstheticToothScalingMode: whether a prosthetic tooth of a library may be scaled.
namespace DentalData
{
    public enum ProstheticToothScalingMode
    {
        Undefined,
        NotScalable,
        OptionallyScalable,
        Removed,
    }
}
