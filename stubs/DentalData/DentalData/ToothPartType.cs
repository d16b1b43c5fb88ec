// Stand-in for the CAD host's DentalData.ToothPartType: the kind of a tooth part (members are added as callers come into the build).
namespace DentalData
{
    public enum ToothPartType
    {
        None
    }
}
