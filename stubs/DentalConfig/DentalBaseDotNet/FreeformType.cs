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
        ImageMove,
        None = none,
        // Moving and rotating a whole object; the tooth model editor combines them.
        Movement = 1 << 8,
        Rotation = 1 << 9,
        Direct_NewLaplace_PassiveDeformationRebuildChanges_NoEnvelopeSpheres,
        None_Default,
        ObjectLocal,
    }
}
