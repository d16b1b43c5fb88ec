// Stand-in for the CAD host's DentalBaseDotNet.FreeformType: what a freeform stroke does.
namespace DentalBaseDotNet
{
    public enum FreeformType
    {
        none,
        changeTriangleData,
        dragVertexPositionData,
        AdaptivMinErrorErrorFunction,
        Translate,
        FreeformRelativeToMovementGroup,
        JustMove,
        Any,
        Rotate,
        Scale,
        ScaleAxial,
        RotateAroundPoint,
        RotateTranslate,
        NORMAL,
        TryNone,
        ImageMove
    }
}
