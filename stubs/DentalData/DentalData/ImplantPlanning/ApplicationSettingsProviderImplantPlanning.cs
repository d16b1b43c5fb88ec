// Stand-in for the CAD host's implant planning settings (DentalData.ImplantPlanning.ApplicationSettingsProviderImplantPlanning).
namespace DentalData.ImplantPlanning
{
    public class ApplicationSettingsProviderImplantPlanning
    {
        public static ApplicationSettingsProviderImplantPlanning Instance { get; } = new ApplicationSettingsProviderImplantPlanning();

        public int BestFitIterations { get; set; }

        public bool ExtractSurgicalGuideBottomProcessorUseAutoDetection { get; set; }
        public bool SurgicalGuideAddRemoveStructuresProcessorShowPrinterPresetsTab { get; set; }
        public double SurgicalGuideModelAttachmentMinimumWallThicknessForSocketComponent { get; set; }
        public int JawBoneSegmentationMinimumTriangleCount { get; set; }
        public double DefaultSuggestionDensityBone { get; set; }
        public double DefaultSuggestionDensityTissue { get; set; }
        public int SinusSegmentationMinimumTriangleCount { get; set; }
        public bool SaveImplantPlanningViewUserArrangement { get; set; }

        // Degrees a structure turns per arrow key press.
        public double SurgicalGuideAddRemoveStructureManualRotationValue { get; set; }

        // Opacity of the spheres that mark the points of a reference object.
        public double DefineReferenceObjectsSphereControlPointsOpacity { get; set; }

        // The implant positioning: parallelizing to implants of other teeth from the context menu, its widgets, choosing the
        // implant in the popup dialog, and placing the first implants under model teeth.
        public bool AllowParallelizationContextMenuForOtherApplicableImplants { get; set; }
        public bool DisableImplantPositioningWidgets { get; set; }
        public bool UseImplantSelectionDialogPopup { get; set; }
        public bool UseInitialImplantPlacementUnderModelTeethByDefault { get; set; }
    }
}
