// Stand-in for the CAD host's DentalData.ToothAlignmentEngine: the engine that plans the ortho tooth movement.
namespace DentalData;

public enum ToothAlignmentEngine
{
    DEFAULT,
    ChairSide,
    Libra,
    Model,
    GO,
    GO_PLUS,
    COMPREHENSIVE,
}
