// Stand-in for the CAD host's DentalHelperLib.Ortho.DataManager: ortho data read from the tooth parameters.
using DentalData;

namespace DentalHelperLib.Ortho;

public class DataManager
{
    // The steps the host keeps in the mesh data of the given parts; the stand-in's parts carry no mesh data, so none.
    public List<IntermediateStep> RestoreStepsFromMeshData(IEnumerable<ToothPart> parts) => new();

    public static bool HasNonMovableToothMode(Tooth tooth) => Mode(tooth) == OrthoMoveableToothMode.NotMoveable;

    public static bool HasMovableToothMode(Tooth tooth) => Mode(tooth) == OrthoMoveableToothMode.Moveable;

    public static ToothPart GetSegmentedToothPart(Tooth tooth) => tooth[ToothPartType.SegmentedTooth];

    // The restorative part the ortho reduction of the tooth aims at; the stand-in's ortho reduced part types are empty, so none.
    public static ToothPart GetOrthoReducedToothTargetRestorativePart(Tooth tooth) => null;

    private static OrthoMoveableToothMode Mode(Tooth tooth) => tooth.GetConstructionParamAsEnum(ConstructionParam.ORTHO_MOVEABLE_TOOTH_MODE, OrthoMoveableToothMode.Default);
}
