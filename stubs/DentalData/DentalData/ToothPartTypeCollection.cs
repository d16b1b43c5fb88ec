// Stand-in for the CAD host's DentalData.ToothPartTypeCollection, a set of part types with the host's named groups.
namespace DentalData;

public class ToothPartTypeCollection : List<ToothPartType>
{
    public ToothPartTypeCollection() { }
    public ToothPartTypeCollection(params ToothPartType[] types) : base(types) { }
    public ToothPartTypeCollection(IEnumerable<ToothPartType> types) : base(types) { }

    public ToothPartTypeCollection Join(ToothPartTypeCollection other) => new(this.Union(other).ToArray());
    public ToothPartTypeCollection Intersection(ToothPartTypeCollection other) => new(this.Intersect(other).ToArray());
    public static explicit operator ToothPartTypeCollection(ToothPartType type) => new(type);
    public ToothPartTypeCollection CreateListWithDuplicatesRemoved() => new(this.Distinct().ToArray());
    public ToothPartTypeCollection Minus(ToothPartTypeCollection other) => new(this.Except(other).ToArray());
    public ToothPartTypeCollection Minus(ToothPartType type) => new(this.Where(t => t != type).ToArray());
    public void RemoveCollection(ToothPartTypeCollection other) => RemoveAll(other.Contains);

    // The parts built with the radial manufacturing offset: the host's list is not known here, so a new empty list on each call.
    public static ToothPartTypeCollection SurgicalGuideManufacturingParametersProcessorRadialOffsetDependantParts => new();

    // The minimum thickness markers and the parts relevant to the segmentation preference: the host's lists are not known
    // here, so a new empty list on each call.
    public static ToothPartTypeCollection MinThicknessMarkers => new();
    public static ToothPartTypeCollection ToothMassLossVisualizationHelperParts => new();
    public static ToothPartTypeCollection SegmentationPreferenceRelevant => new();
    // The part types of the tooth models and the abutment part types: the host's lists are not known here, so new empty lists.
    public static ToothPartTypeCollection ToothModelToothPartTypes => new();
    // The bite template parts a changed occlusal plane or bite opening makes invalid (the base plates stay).
    public static ToothPartTypeCollection ProstheticBiteTemplatePartsMinusBasePlates => new(ToothPartType.ProstheticBiteTemplateTop);
    public static ToothPartTypeCollection TestForCollisionsInImplantPlanning => new();
    public static ToothPartTypeCollection AbutmentParts => new();
    public static ToothPartTypeCollection ProstheticProductionBlankAlignmentParts => new();
    public static ToothPartTypeCollection BaseMeshPartTypesForBoneSupportedSurgicalGuides => new();
    // The parts the attachment placement ignores for collision: the host's list is not known here, so a new empty list.
    public static ToothPartTypeCollection SurgicalGuideAddRemoveStructuresProcessorToothPartsForCollisionDetection => new();
    public static ToothPartTypeCollection BlockingPartsForBoneReduction => new();
    public static ToothPartTypeCollection Pontics => new(ToothPartType.Pontic);
    public static ToothPartTypeCollection RestorativePartsUsedForSmileCreatorReport => new(ToothPartType.Crown, ToothPartType.Veneer, ToothPartType.MasterCrown, ToothPartType.MasterVeneer);
    public static ToothPartTypeCollection OrthoPlanRestorativeToothModels => new(ToothPartType.OrthoPlanRestorativeToothModel);
    // The patient's segmented teeth the smile design's gingiva is generated around: as scanned and as the ortho plan places them.
    public static ToothPartTypeCollection SmileDesignGingivaPatientInitialSegmentedTeeth => new(ToothPartType.SegmentedTooth);
    public static ToothPartTypeCollection SmileDesignGingivaPatientOrthoPlannedTeeth => new(ToothPartType.OrthodonticPlanSegmentedModel);
    public static ToothPartTypeCollection RestorativeToothModelsBeforeAdaptation => new(ToothPartType.RestorativeToothModelBeforeAdaptation);
    public static ToothPartTypeCollection SegmentedToothPartTypes => new(ToothPartType.SegmentedTooth);
    // The stand-in knows no separate ortho plan types, so the initial type is kept.
    public static ToothPartType GetOrthoPlanRestorativeToothModelTypeFromInitialModelType(ToothPartType initialType) => initialType;
    public static ToothPartTypeCollection AnatomicParts => new(ToothPartType.Crown);
    public static ToothPartTypeCollection ReducedParts => new();
    public static ToothPartTypeCollection OrthoReducedParts => new();
    // The part types of the surfaces extracted from DICOM data: the host's list is not known here, so a new empty list.
    public static ToothPartTypeCollection MeshesExtractedFromDicomData => new();
    public static ToothPartTypeCollection All => new(Enum.GetValues<ToothPartType>());
    public static ToothPartTypeCollection ScanData => new(ToothPartType.ScanData, ToothPartType.JawScan);
    public static ToothPartTypeCollection ScanTypesThatDefineJaws => new(ToothPartType.ScanData, ToothPartType.JawScan);
    // The elements that sit on a bar: attachments, locking elements (bolts) and retention elements.
    public static ToothPartTypeCollection BarAttachedParts => new(ToothPartType.BarAttachment, ToothPartType.BarLocking, ToothPartType.BarRetentionElement);
    public static ToothPartTypeCollection MeasuringPoints => new(ToothPartType.MeasuringPoints);
    public static ToothPartTypeCollection PrefabricatedParts => new(ToothPartType.ModelWelnodor);
    public static ToothPartTypeCollection ProstheticBiteTemplateParts => new(ToothPartType.ProstheticBiteTemplateTop);
    public static ToothPartTypeCollection ScanDataOfJaw => new(ToothPartType.JawScan, ToothPartType.ScanData);
    public static ToothPartTypeCollection AbutmentSupports => new(ToothPartType.ABUTMENTSUPPORT, ToothPartType.ImplantAbutmentSupport);
    public static ToothPartTypeCollection ImplantPartsToLoadFromLibrary => new(ToothPartType.ImplantAbutment, ToothPartType.ImplantAbutment2ndPart, ToothPartType.ImplantAbutmentBlank, ToothPartType.ImplantAbutmentBlank2ndPart, ToothPartType.ImplantScanAbutment, ToothPartType.ImplantRotationalLock, ToothPartType.AbutmentAnalogModel, ToothPartType.ConnectionCylinder, ToothPartType.ConnectionCylinder2ndPart);
    public static ToothPartTypeCollection SplitDentureInputPartsForCurve => new(ToothPartType.Waxup, ToothPartType.WaxupBase, ToothPartType.WaxupMerged, ToothPartType.WaxupBaseMerged);
    public static ToothPartTypeCollection Reconstructions => new(ToothPartType.Waxup, ToothPartType.WaxupMerged, ToothPartType.WaxupBase, ToothPartType.WaxupBaseMerged);
    public static ToothPartTypeCollection Preparations => new(ToothPartType.Preparation, ToothPartType.Support, ToothPartType.ABUTMENTSUPPORT);
    public static ToothPartTypeCollection Bottoms => new(ToothPartType.CrownBottom, ToothPartType.WaxupBottom, ToothPartType.AbutmentBottom);
    public static ToothPartTypeCollection MergedPartsAndPartsThatAreSavedWithoutMerging => MergedParts;
    public static ToothPartTypeCollection FaceScans => new(ToothPartType.FaceScan);
    public static ToothPartTypeCollection WaxupSituScans => new(ToothPartType.WaxupSituScan);
    public static ToothPartTypeCollection MergedParts => new(ToothPartType.WaxupMerged, ToothPartType.WaxupBaseMerged, ToothPartType.USER_MERGE);
    public static ToothPartTypeCollection MoveableObjects => new(ToothPartType.ImportedModel, ToothPartType.ToothLibraryModel);
    public static ToothPartTypeCollection ModelBuilderHelperParts => new(ToothPartType.WaxKey);
    // No merged part type above is an abutment.
    public static ToothPartTypeCollection MergedPartsExcludingAbutments => MergedParts;
    // The host's model builder result types; none of the stand-in's part types is known to be one.
    public static ToothPartTypeCollection ModelBuilderResults => new();
    public static ToothPartTypeCollection ImportedMarginsOfAllTypes => new(ToothPartType.MarginLineAndPointsImportedOrthoAnalyzerAll, ToothPartType.MarginLineAndPointsImportedOrthoAnalyzerLower, ToothPartType.MarginLineAndPointsImportedOrthoAnalyzerUpper, ToothPartType.MarginLineAndPointsImportedOrthoAnalyzerOfTooth);
    public static ToothPartTypeCollection ExcludedFromUndoRedo => new(ToothPartType.Image2D, ToothPartType.SmileDesignPhoto);
    public static ToothPartTypeCollection SmileDesignHelperRelatedParts => new(ToothPartType.SmileDesignPhoto, ToothPartType.Image2D);
    public static ToothPartTypeCollection SegmentedToothPartTypesIncludingOrthoPlannedTooth => new(ToothPartType.Tooth, ToothPartType.OrthoplanTooth);
    public static ToothPartTypeCollection PartsCreatedFromLibraryModelWithoutReduced => new(ToothPartType.ToothLibraryModel);
    public static ToothPartTypeCollection PartTypesToConsiderForArticulatorAutoAlignment => new(ToothPartType.Tooth, ToothPartType.ToothLibraryModel, ToothPartType.Waxup);
    public static ToothPartTypeCollection Adapted => new();
    public static ToothPartTypeCollection AdaptedToothOnVirtualPreparations => new();
    public static ToothPartTypeCollection AttachedToImplants => new();
    public static ToothPartTypeCollection BiteRegisterParts => new();
    public static ToothPartTypeCollection ModelBuilderAndStudyModelResults => new();
    // The host's unsegmented (whole jaw) and bracket part types: not known here beyond the types below.
    public static ToothPartTypeCollection Unsegmented => new();
    public static ToothPartTypeCollection Bracket => new(ToothPartType.BracketOrig);
    public static List<ToothPartTypeCollection> ToothPartCollectionsWhereOnlyOnePerToothShouldBeShownWhenUserClicksItInGroupSelectorAndHoldsCtrl { get; } = new();
    // The waxup types whose reduced part is built first: the host's list is not known here, so a new empty list.
    public static ToothPartTypeCollection WaxupsReducedFirst => new();
    public static ToothPartTypeCollection JawRegisterObject => new(ToothPartType.JawRegisterObject);
    // The parts of a gothic arch tracer model the callers name: the tracer parts, its registration selection and its spline.
    public static ToothPartTypeCollection ProstheticGothicArchTracerParts => new(ToothPartType.ProstheticGothicArchTracerParts, ToothPartType.RegistrationSelection, ToothPartType.GothicArchTracerSpline);
    // The part tree of the lower jaw: the host's list is not known here, so a new empty list.
    public static ToothPartTypeCollection LOWERALLPTREE => new();
    // The gingiva parts (segmented, ortho plan segmented, gingiva design): the stand-in knows the one gingiva type.
    public static ToothPartTypeCollection GingivasSegmentedOrOrthoPlanSegmentedOrGingivaDesign => new(ToothPartType.Gingiva);
    public static ToothPartTypeCollection JawRegisterdObjects => new(ToothPartType.JawScan);

    public static ToothPartTypeCollection ScanDataAll => new(ToothPartType.ScanData);

    public static ToothPartTypeCollection OrthoPartsForAnOrthoRestorativePlanIncludingEstimatedToothMassLossOrthoParts => new();
    public static ToothPartTypeCollection AnyPartTypesThatContain_Veneer => new();

    // The ortho plan's parts of an ortho-restorative plan (the planned teeth).
    public static ToothPartTypeCollection OrthoPartsForAnOrthoRestorativePlan => new(ToothPartType.OrthoplanTooth);
    // The production blank part types (the blank, its decoration and its allowed area marker).
    public static ToothPartTypeCollection ProductionBlankTypes => new(ToothPartType.ProductionBlank);
    public static ToothPartTypeCollection ProductionBlankMarkerTypes => new(ToothPartType.ProductionBlankDecoration, ToothPartType.ProductionBlankAllowedAreaMarker);
    // The merged bridges or wax-ups, and the parts saved as they are, without merging: the host's lists are not known here.
    public static ToothPartTypeCollection MergedBridgesOrWaxups => MergedParts;
    public static ToothPartTypeCollection PartsThatAreSavedWithoutMerging => new();

    // The implant planning groups of the implant positioning: parts other implants may be aligned to, parts whose context
    // menu offers the parallelization, parts a click may place an implant on.
    public static ToothPartTypeCollection AllowParallelizationOfImplantsToTheseObjects => new();
    public static ToothPartTypeCollection ImplantPlanningPartsThatGetAParallelizationEntryInContextMenu => new();
    public static ToothPartTypeCollection MayReceiveClicksForPlacingImplants => new();
    public static ToothPartTypeCollection SurgicalGuideMergedParts => new();
    public static ToothPartTypeCollection VirtualGingivaFreeformableDesignParts => new();

    // Part type groups the host keeps; no members are known here.
    public static ToothPartTypeCollection ConnectingParts => new();
    public static ToothPartTypeCollection CollisionVolumes => new();
    public static ToothPartTypeCollection ProductionBlankSupportTypes => new();
    public static ToothPartTypeCollection NonInvasiveImplantPlanningParts => new();
}
