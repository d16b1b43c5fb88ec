// Stand-in for the CAD host's DentalHelperLib.Util.AnchorPositon: where a satellite window sits at its owner.
namespace DentalHelperLib.Util
{
    public enum AnchorPositon
    {
        Flexible,
        RightBottom,
    }
}
