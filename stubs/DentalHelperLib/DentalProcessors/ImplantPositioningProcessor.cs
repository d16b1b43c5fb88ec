// Stand-in for the CAD host's DentalProcessors.ImplantPositioningProcessor: the step that places and positions the implants
// (loading implant meshes, the collision test and the panoramic meshes are the host's geometry).
using DentalBaseDotNet;
using DentalData;
using DentalData.ImplantPlanning;
using DentalHelperLib;

namespace DentalProcessors
{
    public class ImplantPositioningProcessor : ImplantPlanningProcessorBase
    {
        public override string ControlTypeName => "DentalProcessorControls.ImplantPositioningProcessorControl";

        // The slice thickness of the secondary views while implants are positioned (the host's setting; none here).
        public static double ImplantPositioningProcessorSliceThickness { get; set; }

        // Collision detection is the geometry kernel's: the stand-in finds no colliding parts.
        public static IEnumerable<ToothPart> RunCollisionDetectionAndColorToothPartsAccordingly(ToothPartTypeCollection partTypes, Jaw jaw) => new List<ToothPart>();

        // No collision is found, so there is nothing to tell the user and the caller may go on.
        public static bool RunCollisionDetectionAndInformUserAboutResult(Jaw jaw) => true;

        public ImplantPlanningCollisionDetection CollisionDetection { get; } = new ImplantPlanningCollisionDetection();

        // Set while the implants may not be changed (imported with a precise registration).
        public bool LockInvasivePartsModificationMode { get; set; }

        // The tooth the step ended on.
        public Tooth LastToothWorkedOn { get; set; }

        // Below these safety distances (mm) the user is warned on accept; the host's settings (none here).
        public double CollisionDetectionSafetyDistanceWarningThreshold { get; set; }
        public double CollisionDetectionSafetyDistanceWarningThresholdImplants { get; set; }

        // The mesh visualization the implants are shown with.
        public ImplantMeshVisualizationMode ImplantMeshVisualizationMode { get; set; }

        // The implants of the applicable teeth.
        public List<PlanningImplant> ApplicableImplants => ApplicableTeeth.Select(t => t[ToothPartType.Implant] as PlanningImplant).Where(i => i != null).ToList();

        // The jaw's (first) DICOM scan.
        public DicomScan DicomObject => GetJaw()?.DicomHeadScans.FirstOrDefault();

        // Helper objects shown while an implant is moved.
        public List<ViewerObject> Helping3DObjects { get; } = new List<ViewerObject>();

        public void RemoveHelping3DObjects()
        {
            foreach (var obj in Helping3DObjects)
                obj.Dispose();
            Helping3DObjects.Clear();
        }

        // The undo information of each tooth the step works on.
        public Dictionary<Tooth, UndoRedoControlInformation> m_UndoRedoControlInformations { get; } = new Dictionary<Tooth, UndoRedoControlInformation>();

        public void InitializeUndoRedoControlInformation(Tooth tooth) => m_UndoRedoControlInformations[tooth] = new UndoRedoControlInformation();

        public void ReinitializeUndoRedoControlInformationOfTooth(Tooth tooth) => InitializeUndoRedoControlInformation(tooth);

        // The safety distances (mm) of the collision test, kept in the jaw's planning data.
        public void SetSafetyDistanceForImplants(double distance)
        {
            if (GetJaw()?.ImplantPlanningData != null)
                GetJaw().ImplantPlanningData.SafetyDistanceInvasiveParts = distance;
        }

        public void SetSafetyDistanceForAnchorPins(double distance)
        {
            if (GetJaw()?.ImplantPlanningData != null)
                GetJaw().ImplantPlanningData.SafetyDistanceAnchorPins = distance;
        }

        // Shows or hides the implants and their additional parts (with onlyInactive: all but the focused one).
        public void ChangeVisibilityOfImplantsAndAdditionalParts(bool visible, bool onlyInactive)
        {
            foreach (var implant in ApplicableImplants)
                if (!onlyInactive || !ReferenceEquals(implant, ImplantPlanningHelper.FocusedImplant))
                    implant.Visible = visible;
        }

        // Loading the implant meshes is the host's: the stand-in adds a planning implant part at the location to the tooth.
        public PlanningImplant CreateImplantAndAdditionalParts(Tooth tooth, Vec3 location, Matrix4 rotation, ImplantConfig implantConfig, ImplantConfig abutmentConfig, ImplantConfig interfaceConfig)
        {
            var implant = new PlanningImplant { PartType = ToothPartType.Implant, MatrixToWorld = rotation };
            tooth.AddPart(implant);
            if (tooth.ImplantConfigs != null)
            {
                tooth.ImplantConfigs.ImplantForImplantPlanningConfig = implantConfig;
                tooth.ImplantConfigs.StockAbutmentConfig = abutmentConfig;
                tooth.ImplantConfigs.AbutmentInterfaceConfig = interfaceConfig;
            }
            return implant;
        }

        // Turning the implant's marker to mesial is the host's geometry.
        public void RotateImplantWithMarkerInMesialDirection(PlanningImplant implant, ImplantConfig config) { }

        // The panoramic copies of the implant and its superstructure are the host's geometry.
        public void UpdatePanoramaMappedImplantAndSuperstructureMeshes(PlanningImplant implant, bool updateNormals = true, bool forceUpdate = false) { }

        // Aligning implants (parallel, to a plane, mirrored) is the host's geometry.
        public void AlignImplants(ImplantAlignmentParameterSet parameterSet) { }
    }
}
