namespace DentalProcessors.Models.Interface.Services;

/// <summary>
/// Feature-level identifiers tested against the application license.
/// </summary>
public enum LicensableFeature
{
    /// <summary>
    /// No module.
    /// </summary>
    Undefined = 0,
    /// <summary>
    /// License module for PointClouds.
    /// </summary>
    PointClouds = 1,
    /// <summary>
    /// License module for ScanManager.
    /// </summary>
    ScanManager = 2,
    /// <summary>
    /// License module for Nesting.
    /// </summary>
    Nesting = 3,
    /// <summary>
    /// License module for NestingQueue.
    /// </summary>
    NestingQueue = 4,
    /// <summary>
    /// License module for NestingInCad.
    /// </summary>
    NestingInCad = 5,
    /// <summary>
    /// License module for NestingImport.
    /// </summary>
    NestingImport = 6,
    /// <summary>
    /// License module for NestingInterop2.
    /// </summary>
    NestingInterop2 = 7,
    /// <summary>
    /// License module for PreparationMarginDetector.
    /// </summary>
    PreparationMarginDetector = 8,
    /// <summary>
    /// License module for Articulator.
    /// </summary>
    Articulator = 9,
    /// <summary>
    /// License module for AbutmentBottom.
    /// </summary>
    AbutmentBottom = 10,
    /// <summary>
    /// License module for AbutmentMarker.
    /// </summary>
    AbutmentMarker = 11,
    /// <summary>
    /// License module for AbutmentTop.
    /// </summary>
    AbutmentTop = 12,
    /// <summary>
    /// License module for Bars.
    /// </summary>
    Bars = 13,
    /// <summary>
    /// License module for Telescopes.
    /// </summary>
    Telescopes = 14,
    /// <summary>
    /// License module for Overpress.
    /// </summary>
    Overpress = 15,
    /// <summary>
    /// License module for Inlays.
    /// </summary>
    Inlays = 16,
    /// <summary>
    /// License module for Crowns.
    /// </summary>
    Crowns = 17,
    /// <summary>
    /// License module for Waxup.
    /// </summary>
    Waxup = 18,
    /// <summary>
    /// License module for Situ.
    /// </summary>
    Situ = 19,
    /// <summary>
    /// License module for GingivaModelling.
    /// </summary>
    GingivaModelling = 20,
    /// <summary>
    /// License module for ImplantPlanningSupport.
    /// </summary>
    ImplantPlanningSupport = 21,
    /// <summary>
    /// License module for JawSegmentation.
    /// </summary>
    JawSegmentation = 22,
    /// <summary>
    /// License module for Experimental.
    /// </summary>
    Experimental = 23,
    /// <summary>
    /// License module for Premanufactured.
    /// </summary>
    Premanufactured = 24,
    /// <summary>
    /// License module for Attachments.
    /// </summary>
    Attachments = 25,
    /// <summary>
    /// License module for SollaDor.
    /// </summary>
    SollaDor = 26,
    /// <summary>
    /// License module for BiteSplint.
    /// </summary>
    BiteSplint = 27,
    /// <summary>
    /// License module for ProvisionalCrowns.
    /// </summary>
    ProvisionalCrowns = 28,
    /// <summary>
    /// License module for ModelBuilder.
    /// </summary>
    ModelBuilder = 29,
    /// <summary>
    /// License module for Prepassist.
    /// </summary>
    Prepassist = 30,
    /// <summary>
    /// License module for ImplantPlanning.
    /// </summary>
    ImplantPlanning = 31,
    /// <summary>
    /// License module for Prosthetic.
    /// </summary>
    Prosthetic = 32,
    /// <summary>
    /// License module for OrthoStudyModel.
    /// </summary>
    OrthoStudyModel = 33,
    /// <summary>
    /// License module for Endocrown.
    /// </summary>
    Endocrown = 34,
    /// <summary>
    /// License module for Chairside.
    /// </summary>
    Chairside = 35,
    /// <summary>
    /// License module for Drillguide.
    /// </summary>
    Drillguide = 36,
    /// <summary>
    /// License module for SmileDesign.
    /// </summary>
    SmileDesign = 37,
    /// <summary>
    /// License module for OrthoVirtualToothSetup.
    /// </summary>
    OrthoVirtualToothSetup = 38,
    /// <summary>
    /// License module for OrthoBrackets.
    /// </summary>
    OrthoBrackets = 39,
    /// <summary>
    /// License module for PartialFramework.
    /// </summary>
    PartialFramework = 40,
    /// <summary>
    /// License module for ScanFinalizationMode.
    /// </summary>
    ScanFinalizationMode = 41,
    /// <summary>
    /// License module for MockupTooth.
    /// </summary>
    MockupTooth = 42,
    /// <summary>
    /// License module for PreoperativeRestorativePlanning.
    /// </summary>
    PreoperativeRestorativePlanning = 43,
    /// <summary>
    /// License module for SolverenOrtho.
    /// </summary>
    SolverenOrtho = 44,
    /// <summary>
    /// License module for ThimbleCrown.
    /// </summary>
    ThimbleCrown = 45,
    DenMotion = 46,
    ImplantMatching_AbutmentMarkerProcessor = 47,
    ModuleCADImplantClinic = 48,
    ModuleCADImplantDevelopment = 49,
    Ortho = 50,
    SmileVidFeature = 51
}
