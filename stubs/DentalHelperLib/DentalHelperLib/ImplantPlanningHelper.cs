// Stand-in for the CAD host's DentalHelperLib.ImplantPlanningHelper (shared implant planning state and helpers).
using DentalData;

namespace DentalHelperLib
{
    public static class ImplantPlanningHelper
    {
        // The jaw whose implants are planned, its primary scene and its planned implants.
        public static Jaw Jaw { get; set; }

        public static Scene ScenePrimary { get; set; }

        // The first hit of the objects under the cursor, null when there is none.
        public static DentalBaseDotNet.ObjectPartInfo GetFirstPartInList(List<DentalBaseDotNet.ObjectPartInfo> objectPartInfos) => objectPartInfos?.FirstOrDefault();

        public static List<DentalData.ImplantPlanning.PlanningImplant> PlanningImplants { get; } = new List<DentalData.ImplantPlanning.PlanningImplant>();

        public static List<DentalData.ImplantPlanning.AnchorPin> AnchorPins { get; } = new List<DentalData.ImplantPlanning.AnchorPin>();

        // The host redraws every implant planning view; nothing is drawn here.
        public static void EnforceDrawSoonAll()
        {
        }

        public static List<ImplantPlanningView> OpenedImplantPlanningViews { get; } = new List<ImplantPlanningView>();

        // Whether the debug elements of the implant planning controls are shown.
        public static bool DebugMode { get; set; }

        public static void ApplyDebugModeVisibility(System.Windows.UIElement element)
        {
            element.Visibility = DebugMode ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        // The host derives the slider step from the data's window levels; the slider keeps its step here.
        public static void RecalculateSmallChangeForSlider(DentalGUIHelper.ValueSlider slider)
        {
        }

        // The views shown and the one focused.
        public static ImplantPlanningVisualizationPreset CurrentImplantPlanningVisualizationPreset { get; set; } = new ImplantPlanningVisualizationPreset();

        public static List<Tooth> TeethOfJawThatIsCurrentlyPlannedOn => Jaw?.Teeth ?? new List<Tooth>();

        // The open view that shows the object as the copy of a primary object.
        // The opened view whose secondary scene is the given scene; null for the primary scene.
        public static ImplantPlanningView GetImplantPlanningView(Scene scene)
            => OpenedImplantPlanningViews.FirstOrDefault(v => v.SceneSecondary == scene);

        public static ImplantPlanningView GetImplantPlanningViewOfSecondaryViewerObject(DentalBaseDotNet.ViewerObject obj)
        {
            return OpenedImplantPlanningViews.FirstOrDefault(v => v.SecondaryObjects.ContainsValue(obj));
        }

        public static event EventHandler<ImplantPlanningEventArgs> OpenImplantPlanningViewEvent, CloseImplantPlanningViewEvent;

        // The angle between the axes of two planned implants. The implant axes are the host's scene geometry, absent
        // here, so the angle stays not computed (NaN).
        public static double CalculateAngleBetweenImplants(DentalData.ImplantPlanning.PlanningImplant implant1, DentalData.ImplantPlanning.PlanningImplant implant2)
        {
            return double.NaN;
        }

        // The default description of a secondary view of the given kind: the kind's name.
        public static string GetImplantPlanningViewDefaultDescriptionString(ImplantPlanningViewType type)
        {
            return type.ToString();
        }

        // Whether the implant's insertion direction differs from the prosthetic axis of its top part. The axes are the
        // host's scene geometry, absent here, so no difference is found.
        public static bool ImplantInsertionDirectionDiffersFromTopPartProstheticAxis(DentalData.ImplantPlanning.PlanningImplant implant)
        {
            return false;
        }

        // Leaves out the objects that implant planning does not allow to be moved; the host knows which, so all are kept here.
        public static List<DentalBaseDotNet.ViewerObject> FilterOutViewerObjectsAllowedToBeMovedInImplantPlanningMode(List<DentalBaseDotNet.ViewerObject> objects)
        {
            return objects;
        }

        // The risk structures a bone reduction keeps its safety distance to are the nerve canals; missing when the jaw has none.
        public static bool AreRiskStructuresForBoneReductionMissing(Jaw jaw)
        {
            return !jaw.AllPartsOfTypes(ToothPartType.MaxillaVestibularNerveCanal, ToothPartType.MandibulaVestibularNerveCanal).Any();
        }

        public static bool ImplantPlanningOnUpperJaw(Jaw jaw)
        {
            return jaw.IsUpperJaw;
        }

        // The scale of the DICOM object's box that the scene zooms to when a step starts.
        public const double DEFAULT_ZOOM_FACTOR_FOR_DICOM_OBJECT_AT_PROCESSOR_START = 1.0;

        // While set, the user may move only parts of these types (set by the open step; null allows all).
        public static ToothPartTypeCollection AllowMovementOnlyOfThesePartsByUserFromOpenProcessor { get; set; }

        public static bool ObjectIsAllowedToBeMovedByUserInImplantPlanningMode(ToothPart part)
        {
            return part != null && (AllowMovementOnlyOfThesePartsByUserFromOpenProcessor == null || AllowMovementOnlyOfThesePartsByUserFromOpenProcessor.Contains(part.PartType));
        }

        // A checksum of the part's vertices (hex SHA-256), so a later change of the mesh can be told.
        public static string GetChecksumOfMesh(ToothPart part)
        {
            var bytes = part.Vertices.SelectMany(v => BitConverter.GetBytes(v.x).Concat(BitConverter.GetBytes(v.y)).Concat(BitConverter.GetBytes(v.z))).ToArray();
            return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(bytes));
        }

        public static bool DisallowOpeningOfSecondaryViews { get; set; }

        // The host lists the colliding objects to the user; the stand-in shows nothing.
        public static void ShowInformationAboutCollidingObjectsInRegisterDicomProcessors(List<DentalBaseDotNet.ViewerObject> collidingObjects) { }

        public static void FocusViewerObject(DentalBaseDotNet.ViewerObject viewerObject, Jaw jaw, Scene scene, double zoomBoxScaleFactor)
        {
            if (viewerObject != null && scene != null)
                scene.ZoomToBox(viewerObject.BoundingBoxO.GetScaled(zoomBoxScaleFactor));
        }

        // The borders of the primary viewer and of the secondary viewer of the CT to mesh alignment (set by the host's layout).
        public static System.Windows.Controls.Border PrimaryViewerBorder { get; set; }

        public static System.Windows.Controls.Border SecondaryViewerForCTtoMeshAlignmentObjectBorder { get; set; }

        // The colors of the split view arrangement (the host's settings).
        public static System.Windows.Media.Color SplitViewArrangementBorderHighlightColor { get; set; }

        public static System.Windows.Media.Color SplitViewArrangementSeparationLineColor { get; set; }

        // Whether box A lies inside box B: oriented box geometry is the host's kernel, so no containment is found here.
        public static bool IsOBoxAContainedInOBoxB(DentalBaseDotNet.OBox3 a, DentalBaseDotNet.OBox3 b) => false;

        public static ImplantPlanningViewUserArrangements ImplantPlanningViewUserArrangements { get; } = new ImplantPlanningViewUserArrangements();

        // Whether the jaw ridge may be modified (set by the open step; null leaves it to the default).
        public static bool? AllowJawRidgeModification { get; set; }

        // The host's controller of the jaw ridge spline curve (interaction in the scene); not here.
        public static void InitImplantJawRidgeSplineCurveControllerIfRequired() { }

        // The preset a step restores when it closes outside the wizard.
        public static ImplantPlanningVisualizationPreset RecoveryPreset { get; set; }

        public static bool IsInspectionModeRunning { get; set; }

        public static void AddObjectToSecondaryViews(DentalBaseDotNet.ViewerObject obj, ImplantPlanningViewTypeCollection types)
        {
            foreach (var view in OpenedImplantPlanningViews.Where(v => types.Contains(v.ImplantPlanningViewType)))
                view.AddObject(obj);
        }

        public static void RemoveObjectFromViews(DentalBaseDotNet.ViewerObject obj, ImplantPlanningViewTypeCollection types)
        {
            foreach (var view in OpenedImplantPlanningViews.Where(v => types.Contains(v.ImplantPlanningViewType)))
                view.RemoveObject(obj);
        }

        // The secondary views redraw from the scene; there is no renderer here.
        public static void UpdateOpenImplantPlanningViews() { }

        // Loading a mesh file needs the host's mesh reader, which is not here: no part is loaded.
        public static Task<ToothPart> LoadToothPartByDialogAsync(Jaw jaw, Scene scene, string title, ToothPartType type, List<Tooth> teeth,
            bool addIfNotPresent = false, bool applySceneTransformation = false, bool fixSegmentationObjectNormals = false)
        {
            return Task.FromResult<ToothPart>(null);
        }

        // The jaw the implants were planned on (set by the planning).
        public static DentalData.JawType JawUsedForPlanning { get; set; } = DentalData.JawType.BOTH;

        public static DentalData.JawType GetJawThatWasUsedForPlanning(Jaw jaw) => JawUsedForPlanning;

        // The parts that may be moved while planning implants; the host holds back none of them here.
        public static List<ToothPart> FilterOutToothPartsNotAllowedToBeMovedInImplantPlanningMode(List<ToothPart> parts) => parts.ToList();

        // The implant (or anchor pin) the planning views focus on; setting another one raises FocusedImplantChangedEvent.
        private static DentalBaseDotNet.ViewerObject _focusedImplant;

        public static DentalBaseDotNet.ViewerObject FocusedImplant
        {
            get => _focusedImplant;
            set
            {
                if (ReferenceEquals(_focusedImplant, value))
                    return;
                _focusedImplant = value;
                FocusedImplantChangedEvent?.Invoke();
            }
        }

        public static event Action FocusedImplantChangedEvent;

        // Raised when the implant type of a tooth was changed (with the tooth), when a template placement was reset, and when a
        // setting of the planning views changed.
        public static event EventHandler<Tooth> ImplantTypeChangedEvent;
        public static event Action OnTemplateResetEvent;
        public static event Action OnImplantPlanningViewSettingChangedEvent;

        // Raised by the planning steps when the implants or their surroundings changed.
        public static event EventHandler ImplantPlanningConditionsChanged;

        public static void OnImplantPlanningConditionsChanged(object sender) => ImplantPlanningConditionsChanged?.Invoke(sender, EventArgs.Empty);

        public static bool HasImplant(Tooth tooth) => tooth?[ToothPartType.Implant] != null;

        public static bool HasSleeve(Tooth tooth) => tooth?[ToothPartType.Sleeve] != null;

        public static bool IsImplant(DentalBaseDotNet.ViewerObject obj) => obj is DentalData.ImplantPlanning.PlanningImplant;

        // Whether the scene is the scene of an open planning view.
        public static bool IsSecondaryViewScene(Scene scene) => scene != null && OpenedImplantPlanningViews.Any(v => ReferenceEquals(v.SceneSecondary, scene));

        // The cut textures of the open views shown in the primary scene (a new list each time).
        public static List<DentalBaseDotNet.ViewerObject> CutTexturesInScenePrimary => OpenedImplantPlanningViews.Where(v => v.CutTextureObjectPrimary != null).Select(v => v.CutTextureObjectPrimary).ToList();

        // When the user was last warned about implants that were only placed initially.
        public static DateTime? LastDateTimeOfWarningMessageAboutInitiallyPlacedImplantsInScene { get; set; }

        // The teeth whose implants may get the focus; null for all.
        public static List<Tooth> TeethThatMayBeFocused { get; set; }

        public static void SetTeethThatMayBefocused(List<Tooth> teeth) => TeethThatMayBeFocused = teeth;

        // The slice thickness (mm) of the open views of the kinds.
        public static void SetSliceThickness(ImplantPlanningViewTypeCollection viewTypes, double thickness)
        {
            foreach (var view in OpenedImplantPlanningViews.Where(v => viewTypes.Contains(v.ImplantPlanningViewType)))
                view.SecondaryViewSliceThickness = thickness;
        }

        // The DICOM preview (a coarse rendering while objects move) is the host's rendering.
        public static void ActivateDicomPreviewMode(DicomScan dicomScan) { }

        // The text and direction objects of the implants in the views are the host's rendering.
        public static void UpdateImplantTextObject(DentalData.ImplantPlanning.PlanningImplant implant, bool updateSecondaryViews) { }

        public static void UpdateImplantTextObjects() { }

        public static void UpdateAnchorPinTextObject(DentalData.ImplantPlanning.AnchorPin pin, bool updateSecondaryViews) { }

        public static void UpdateImplantDirectionObjectsInAllSecondaryViews() { }

        // A drill of a drill protocol that does not fit its implant.
        public class ImplantAndDrillProtocolDrillCheckResult
        {
            public Tooth Tooth { get; set; }

            public string Issue { get; set; }
        }

        // Comparing the drills with the implants is the host's geometry: the stand-in finds no issues.
        public static List<ImplantAndDrillProtocolDrillCheckResult> CheckImplantAndDrillProtocolDrillIssues(Jaw jaw) => new List<ImplantAndDrillProtocolDrillCheckResult>();

        // Without issues the step goes on; with issues the user is asked (answer Ok, the first choice, goes on).
        public static bool AskHowToProceedInCaseOfImplantAndDrillProtocolDrillIssues(Jaw jaw, List<ImplantAndDrillProtocolDrillCheckResult> issues, bool stayInStepIsDefault)
        {
            if (issues == null || issues.Count == 0)
                return true;
            return MultiMessageBoxMoveable.Show(string.Join(Environment.NewLine, issues.Select(i => i.Issue)), new List<string> { "Ok", "Cancel" }) == 0;
        }
        // The host asks the user how to go on; no question can be shown here, so the user does not proceed.
        public static bool AskHowToProceedInCaseOfIntersectionBetweenFreeformedGuideAndBottom() => false;

        public static bool AskHowToProceedInCaseOfIntersectionBetweenFreeformedGuideAndClearance() => false;

        public static bool AskHowToProceedInCaseOfIntersectionBetweenSurgicalGuidePartsAndImplants(List<ToothPart> collidingParts, bool allowProceed) => false;

        // -1: no answer.
        public static int AskHowToProceedInCaseOfIntersectionBetweenStackedGuidesAndMasterGuide(List<DentalData.SurgicalGuideData.SurgicalGuideLayerInformation> layers) => -1;
    }
}
