// Stand-in for the CAD host's DentalData.ImplantPlanningData.
using DentalBaseDotNet;

namespace DentalData;

public class ImplantPlanningData
{
    public CPlane JawPlane { get; set; }
    public Vec3 JawPlanePosition { get; set; }
    public Vec3 JawAxisLeft { get; set; }
    public Vec3 JawAxisFront { get; set; }
    public Vec3 JawAxisTop { get; set; }
    // The jaw or jaws the implants are planned in.
    public JawType SelectedJawForPlanning { get; set; }
    public bool IsDualJawPlanning { get; set; }
    public bool UpperJawBoneSegmentationWasSkippedByUser { get; set; }
    public bool LowerJawBoneSegmentationWasSkippedByUser { get; set; }
    public bool SinusCavityDefinitionWasSkippedByUser { get; set; }
    // The spline along the jaw ridge that the implants are planned on.
    public ViewerObject ImplantJawRidgeSplineCurve { get; set; }
    public bool JawRidgeSplineCurveAvailable => ImplantJawRidgeSplineCurve != null;
    public DicomRegistrationInformation RegistrationInformation { get; set; }
    public DicomRegistrationInformation RegistrationInformationForMovingJaw { get; set; }
    public IEnumerable<DentalHelperLib.BoneReductionMask> LowerJawBoneReductionMasks { get; set; }
    public IEnumerable<DentalHelperLib.BoneReductionMask> UpperJawBoneReductionMasks { get; set; }
    public bool LowerJawBoneReductionWasSkippedByUser { get; set; }
    public bool UpperJawBoneReductionWasSkippedByUser { get; set; }
    public List<DentalData.ImplantPlanning.ImplantPlanningGeneralReferencePlane> GeneralReferencePlaneObjects { get; } = new();
    public List<DentalData.ImplantPlanning.ImplantPlanningReferenceDirectionObject> ReferenceDirectionObjects { get; } = new();

    // The safety distances (mm) of the collision test around implants and around anchor pins.
    public double SafetyDistanceInvasiveParts { get; set; }
    public double SafetyDistanceAnchorPins { get; set; }

    // Whether the user accepted invasive parts outside the DICOM scan.
    public bool InvasivePartsOutsideOfDicomScanAcceptedByUser { get; set; }

    // The sleeves (tooth numbers) whose collision with the base mesh the user accepted.
    public List<string> SleeveHasCollisionWithPossibleBaseMeshButUserProceeds { get; set; } = new List<string>();
}
