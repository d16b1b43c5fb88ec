// Stand-in for the CAD host's DentalData.IJaw: a jaw and its teeth.
using DentalBaseDotNet;

namespace DentalData;

public interface IJaw
{
    List<Tooth> Teeth { get; }
    List<Tooth> UpperTeeth { get; }
    List<Tooth> LowerTeeth { get; }
    List<Tooth> TeethOfSameJaw(bool upper);
    Scene SceneOfFirstPart { get; }
    List<DicomScan> DicomHeadScans { get; }
    ImplantPlanningData ImplantPlanningData { get; }
    bool? SmileDesignWasStartedOnce { get; }
    List<ToothPart> AllParts { get; }
    void RemovePart(ToothPart part);
    List<ToothPart> AllPartsOfType(ToothPartType type);
    List<ToothPart> AllPartsOfType(IEnumerable<ToothPartType> types);
    List<ToothPart> AllPartsOfType(IEnumerable<ToothPartType> types, bool flags);
    List<ToothPart> AllPartsOfTypes(params ToothPartType[] types);
    List<ToothPart> AllPartsOfTypes(IEnumerable<ToothPartType> types);
    List<ToothPart> AllPartsOfOneJaw(bool lower);
    void TiltProject(Matrix4 matrix, string reason);
    void SmileDesignHelpersTransformAllToothRelated(Matrix4 matrix, bool includeImages);
    bool ProjectDirSetCurrentDirectoryToCheckWriteAccess(bool showMessage);
    string ProjectDir { get; }
    Tooth this[int toothNumber] { get; }
    DentalData.SolverenOrtho.RxFormDataModel RxFormDataModel { get; set; }
    ArticulatorMode IsArticulatorActive { get; }
    string PatientIdForSolverenOrthoBackend { get; set; }
    bool PatientIdForSolverenOrthoBackendOverwritten { get; set; }
    DentalData.Midas.PlanningId PlanningId { get; }
    List<DentalData.SmileDesign.Helpers.SmileVideoGeneratedVideoMetaData> SmileVideoGeneratedVideoData { get; set; }
    void SmileVideoGeneratedVideoDataAdded();
}
