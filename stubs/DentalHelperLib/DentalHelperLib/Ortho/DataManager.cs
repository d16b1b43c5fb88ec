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

    public static ToothPart GetOrthoReducedToothTargetRestorativePart(Tooth tooth, ToothPart partToModify, bool? visibleOnly = null) => null;

    public static OrthoMoveableToothMode GetCurrentOrthoMoveableToothModeFromToothParameters(Tooth tooth) => Mode(tooth);

    public static void LogGetCurrentOrthoMoveableToothModeFromToothParameters(IEnumerable<Tooth> teeth, bool onlyMoved)
    {
        foreach (var tooth in teeth)
            DentalConfig.ErrorReporting.AddSessionEvent($"OrthoMoveableToothMode(Tooth={tooth.ToothNumber}, Mode={Mode(tooth)})");
    }

    // Whether the tooth moved in the ortho setup; the stand-in keeps no ortho movement, so unknown.
    public static bool? HasOrthoToothBeenMoved(Tooth tooth) => null;

    public static bool? HasOrthoToothBeenMoved(ToothPart part) => part?.Tooth == null ? null : HasOrthoToothBeenMoved(part.Tooth);

    // Places the part as the ortho movement of its tooth says; the stand-in keeps no ortho movement, so it stays.
    public static void MakeMatrixToWorldEqualToTheOrthoMovement(ToothPart part)
    {
    }

    // Keeps the steps in the mesh data of the parts (the host's; RestoreStepsFromMeshData reads them back).
    public void StoreStepsInMeshData(IEnumerable<IntermediateStep> steps)
    {
    }

    private static OrthoMoveableToothMode Mode(Tooth tooth) => tooth.GetConstructionParamAsEnum(ConstructionParam.ORTHO_MOVEABLE_TOOTH_MODE, OrthoMoveableToothMode.Default);
}
