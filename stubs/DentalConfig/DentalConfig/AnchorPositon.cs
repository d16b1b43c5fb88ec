// Stand-in for the CAD host's DentalConfig.AnchorPositon: where a satellite window sits at its owner.
namespace DentalConfig
{
    public enum AnchorPositon
    {
        Flexible,
        RightBottom,
        Bottom_Right,
        CenterCenter,
        TopLeft,
        LeftTop,
        RightTop,
    }
}
