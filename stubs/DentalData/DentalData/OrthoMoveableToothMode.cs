// Stand-in for the CAD host's DentalData.OrthoMoveableToothMode: whether ortho may move a tooth (a tooth parameter).
namespace DentalData;

public enum OrthoMoveableToothMode
{
    Default,
    NotMoveable,
    Moveable,
    FixedToothRoot,
    FixedToothCrown,
    OVERLAY_MODE,
    // The names the ortho virtual setup gives the same modes.
    Auto = Default,
    True = Moveable,
    AllowMoving = Moveable,
    False = NotMoveable,
}
