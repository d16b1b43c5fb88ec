// Stand-in for the CAD host's DentalProcessors.AbutmentEditInterface, the editable abutment part of a tooth; its mesh is
// built by the host's geometry kernel, so here it has no triangles and nothing is rebuilt.
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors
{
    public class AbutmentEditInterface : ToothPart
    {
        public AbutmentEditInterface(Scene scene, Tooth tooth, int implementationVersion, int implementationVersionMaxSupported, CancellationToken cancelToken)
            : base(ToothPartType.AUTOMATED_PATIENT_ABUTMNET_V2, scene)
        {
            ImplementationVersion = implementationVersion;
            tooth?.AddPart(this);
        }

        public int ImplementationVersion { get; }

        // The design implementation version the tooth uses or is planned to use; the stand-in knows only the first.
        public static int GetAbutmentDesignVersionThatIsCurrentlyUsedOrPlannedToBeUsed(Tooth tooth)
        {
            return 1;
        }

        // Builds the abutment of the tooth from the design; the kernel is absent, so nothing is built (null).
        public static AbutmentEditInterface createAbutmentFromList(object globalErrorLogObject, AbutmentDesign design, Tooth tooth, Jaw jaw, string unsolvableErrorFilename, AsyncOperationWatchDog watchDog)
        {
            return null;
        }

        public string AbutmentDesignCurrentName { get; set; }

        public bool CurrentMeshWasCreatedFastForInteractivity { get; set; }

        // The control point being dragged, negative when none.
        public int ActiveControlPointID { get; set; } = -1;

        public long LastChangedTimeInMs { get; set; }

        public bool IsEditEnabled { get; set; }

        public bool DistanceVisualizationEnabled { get; set; }

        public ViewerObject VisualizeDistanceOnThisObject { get; set; }

        // Rebuilds the mesh at full quality; the kernel is absent, so the mesh stays as it is but is no longer a fast one.
        public void UpdateVisuals(int level)
        {
            CurrentMeshWasCreatedFastForInteractivity = false;
        }

        // Whether the screw channel cuts through the emergence profile; measured by the kernel, so never here.
        public bool ScrewChannelIntersectsEmergenceProfile { get; set; }

        // The axis line is drawn by the host's viewer.
        public void UpdateAbutmentTopAxis()
        {
        }

        // Stores the edit state in the processor's part; true when stored.
        public bool StoreAbutmentEditInformationInToothPart(ToothPart target)
        {
            return target != null;
        }
    }
}
