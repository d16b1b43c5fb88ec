// Stand-in for the CAD host's tooth model editor processor (DentalProcessors.ProstheticToothModelEditor): edits the library
// tooth models of a prosthetic (or, in its other mode, a non-prosthetic) tooth library. The mesh checks, repairs and
// mesh files are the host kernel's.
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors
{
    public class ProstheticToothModelEditor : DentalHelperLib.IProcessor
    {
        public static bool UseNestingIntegration { get; set; }

        // Which library the editor works on, as the host starts it: the non-prosthetic mode edits a tooth bow's library models.
        public bool IsNonProstheticLibraryToothEditorMode { get; set; }

        public ToothPartType LibraryToothPartType => IsNonProstheticLibraryToothEditorMode ? ToothPartType.LibraryToothModel : ToothPartType.PROSTHETIC;

        public ReconstructionType LibraryToothReconstructionType => IsNonProstheticLibraryToothEditorMode ? ReconstructionType.Prosthesis : ReconstructionType.ProstheticTooth;

        // The problems a check of the tooth models found; true when there is any.
        public class ValidationResult
        {
            public class Issue
            {
                public string TranslationId { get; set; }
                public string Message { get; set; }
            }

            public List<Issue> Errors { get; } = new List<Issue>();

            public static implicit operator bool(ValidationResult result) => result != null && result.Errors.Count > 0;
        }

        // A part mirrored from the tooth of the other quadrant carries the number of its source tooth in its meta data.
        public static bool IsMirroredTooth(ToothPart part) => !string.IsNullOrEmpty(part?.GetMeshData_String("ProstheticToothModelEditor_MirroredFrom"));

        // Mirroring the mesh of the source tooth is the host kernel's; the part keeps its mesh here.
        public static void UpdateToothModelFromMirroredTooth(ToothPart part)
        {
        }

        // The host kernel's mesh checks (manifold, holes, self-intersections); it finds nothing here.
        public static ValidationResult CheckToothModels(List<ModelTooth> models, AsyncOperationWatchDog watchDog) => new ValidationResult();

        // The host kernel's search of the feature labels a tooth model must carry on its vertices; it finds none missing here.
        public static ValidationResult CheckFeatureLabelRequirements(ToothPart part, List<FeatureLabel> labels) => new ValidationResult();

        // The host kernel's search for self-intersections and mesh problems, shown on the meshes; it finds none here.
        public static ValidationResult FindProblemRegions(List<ToothPart> parts, bool selfIntersections, bool meshProblems, bool visualize, AsyncOperationWatchDog watchDog) => new ValidationResult();

        // The host kernel's repair of the problem regions; the meshes stay as they are here.
        public static RetVal RepairToothModels(List<ToothPart> parts, bool selfIntersections, bool meshProblems, AsyncOperationWatchDog watchDog) => RetVal.OK;

        // The host kernel's edge-collapse optimization of the meshes; the meshes stay as they are here.
        public static RetVal OptimizeToothModels(List<ToothPart> parts, AsyncOperationWatchDog watchDog, float p1, float p2, float p3, float p4, float p5, float p6, float p7, float p8, float p9, float p10) => RetVal.OK;

        // Writing the mesh file is the host kernel's (its mesh format); nothing is written here.
        public RetVal SaveToothModelToFile(ToothPart part, string fileName) => RetVal.OK;
    }
}
