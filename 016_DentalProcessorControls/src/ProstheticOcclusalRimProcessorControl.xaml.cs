/*
 * Lets the user shape an upper and a lower occlusal rim on a jaw, optionally aligned to a loaded
 * gothic arch tracer model, and turns both rims into bite template tops on accept.
 * PrepareControlAction filters the teeth, refuses single-jaw cases and validates the model
 * analysis metadata. It then builds one OcclusalRim (editor plus tooth part) per jaw in m_rims,
 * may load and place the tracer, and seeds each rim from a prior run, the tracer, the opposite rim
 * or the model analysis. Sliders, jaw selection properties and the link flag then drive the
 * editors, and each edit start and finish opens and closes a BackupUpcomingChangesSynchronizer so
 * rims and tracer parts are backed up as one group. AcceptAsync checks the tracer placement,
 * merges the rims on worker tasks, writes the slider values back as construction parameters and
 * disposes; Reject undoes the processor action and removes tracer parts added since the start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessorControls.GothicArchTracer.Models;
using DentalProcessorControls.GothicArchTracer.Services;
using DentalConfig.Services.UI;
using EnumerableExtensions;
using DentalConfig.Utils;

namespace DentalProcessorControls
{
    public partial class ProstheticOcclusalRimProcessorControl : IProcessorControl
    {
        /// <summary>
        /// Typed view of Processor, assigned through the Processor setter, whose cast throws
        /// InvalidCastException for any other processor type. Dispose sets it back to null, and a
        /// null processor makes Dispose return at once.
        /// </summary>
        private ProstheticOcclusalRimProcessor m_processor;

        /// <summary>
        /// Holds one entry per jaw, upper first and lower second, as added by
        /// CreateOcclusalRimEditors. RimsAreCopies, CopyRimFromOpposite and the lower rim's
        /// OppositeRim initialisation all work on exactly these two entries; Dispose empties the
        /// list after releasing the editors.
        /// </summary>
        private List<OcclusalRim> m_rims = new List<OcclusalRim>();
        /// <summary>
        /// Created by SetupUndoRedoOcclusalRim and bound to the undo/redo control; rim editors and
        /// tracer parts are registered in it, so undo and redo cover both together.
        /// </summary>
        private UndoRedoControlInformation m_undoRedoInfoOcclusalRim;

        /// <summary>
        /// Index 0 holds the upper and index 1 the lower tracer local-to-world matrix, captured
        /// when an align edit starts so the edit's end can relate the new placement to the old one.
        /// </summary>
        private Matrix4[] m_GothicArchTracerTransformsBeforeAlignEdit = new Matrix4[2];
        /// <summary>
        /// Edit interface that moves and rotates the tracer parts attached as its children; created
        /// lazily by StartGothicArchTracerEditInterface and detached and disposed in Dispose.
        /// </summary>
        private GothicArchTracerAlignmentEditInterface m_ArchTracerAligner;
        internal IUIMessagingService UIMessagingService { get; set; } =
            new UIWindowsMessagingService();

        /// <summary>
        /// Non-null only between the start and the finish of a rim or tracer edit. StartSyncChanges
        /// throws while one is open, so every start must be paired with StopSyncChanges.
        /// </summary>
        private BackupUpcomingChangesSynchronizer m_ChangesSynchronizer;
        /// <summary>
        /// Filled in PrepareControlAction; Reject removes only tracer parts missing from this list,
        /// and an empty list is what allows the automatic tracer load at start.
        /// </summary>
        private List<ToothPart> m_archTracerPartsAtStart; // used to tell whether load button was pressed before cancel

        /// <summary>
        /// AutoHide as it was before this control changed it; AcceptAsync and Reject write it back.
        /// </summary>
        private bool m_AutoHideAtStart;

        /// <summary>
        /// Which rim the user edits. With Both, only the upper rim is editable and the lower one is
        /// re-created from it after each edit unless the two already match.
        /// </summary>
        private JawType m_ActiveOcclusalRimJaw = JawType.Both;

        /// <summary>
        /// Mesh marking detected tracer placement issues; owned here and released by
        /// ClearGothicArchTracerPlacementIssueVisualizer, which every rim or tracer edit calls.
        /// </summary>
        private ViewerObject m_GothicArchTracerPlacementIssueVisualizer;

        /// <summary>
        /// The three service properties are settable so another implementation can be supplied;
        /// each defaults to the standard implementation.
        /// </summary>
        internal IGothicArchTracerModelLoadingService GothicArchTracerModelLoadingService { get; set; } =
            new GothicArchTracerModelLoadingService();
        
        internal IGothicArchTracerVisualizationService GothicArchTracerVisualizationService { get; set; } =
            new GothicArchTracerVisualizationService();

        internal IGothicArchTracerMetaDataService GothicArchTracerMetaDataService { get; set; } =
            new GothicArchTracerMetaDataService();

        public ProstheticOcclusalRimProcessorControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// An unset check box state counts as unchecked, which makes PlaceGothicArchTracer fall
        /// back to alignment from the model analysis.
        /// </summary>
        private bool GothicArchTracerAdvancedPlacement()
        {
            return checkBoxUseGothicArchTracerAdvancedPlacement.IsChecked.GetValueOrDefault(false);
        }

        public override IProcessor Processor
        {
            get { return m_processor; }
            set { m_processor = (ProstheticOcclusalRimProcessor) value; }
        }

        /// <summary>
        /// Slider handlers for height offset and wall angle apply their values only to these
        /// editors.
        /// </summary>
        private List<OcclusalRimEditInterface> ActiveOcclusalRimEditors =>
            ActiveOcclusalRims.Select((rim) => rim.Editor).ToList();

        /// <summary>
        /// With Both selected every rim is returned; otherwise only the rim whose JawType matches
        /// the selection, so the list holds a single entry.
        /// </summary>
        private List<OcclusalRim> ActiveOcclusalRims => m_rims
            .Where((rim) => AreActiveOcclusalRimJawsBoth || (rim.JawType == m_ActiveOcclusalRimJaw)).ToList();

        /// <summary>
        /// Base plate tops may be null when the input has none. The upper rim part is set up active
        /// and the lower inactive, matching the default Both selection in which only the upper rim
        /// is editable. The OnVisibilityChanged subscriptions keep each editor's visibility tied to
        /// its part and are removed again in Dispose.
        /// </summary>
        private void CreateOcclusalRimEditors()
        {
            var basePlateTopUpper = GetBasePlateTop(true);
            var basePlateTopLower = GetBasePlateTop(false);
            var occlusalRimUpper = SetupOcclusalRimPart(true, true);
            var occlusalRimLower = SetupOcclusalRimPart(false, false);
            var upperEditor = CreateOcclusalRimEditor(true, occlusalRimUpper, basePlateTopUpper);
            var lowerEditor = CreateOcclusalRimEditor(false, occlusalRimLower, basePlateTopLower);

            m_rims.Add(new OcclusalRim(upperEditor, occlusalRimUpper));
            m_rims.Add(new OcclusalRim(lowerEditor, occlusalRimLower));

            occlusalRimUpper.OnVisibilityChanged += OcclusalRimVisibilityChanged;
            occlusalRimLower.OnVisibilityChanged += OcclusalRimVisibilityChanged;
        }

        private void OcclusalRimVisibilityChanged(ViewerObject obj)
        {
            // Single throws unless obj is exactly one rim part; only the two rim parts are
            // subscribed, so each call finds its own rim.
            m_rims.Single((rim) => rim.Tp == obj).Editor.Visible = obj.Visible;
        }

        /// <summary>
        /// Registers teeth as possibly applicable after three filters, checked in this order: no
        /// forbidden part type, a required reconstruction type, and all required part types.
        /// Example: a tooth holding a forbidden part is skipped even when it meets the other two.
        /// The teeth are added but not connected yet.
        /// </summary>
        private void AddMissingApplicableTeeth()
        {
            var forbiddenPartTypes = m_processor.GetForbiddenParts();
            var requiredPartTypes = m_processor.GetRequiredParts();
            var requiredReconstructionTypes = m_processor.GetRequiredReconstructionType();
            foreach (var tooth in GetJaw().Teeth)
            {
                // An empty forbidden list skips the check completely instead of scanning every
                // part.
                if (forbiddenPartTypes.Count > 0)
                {
                    if (tooth.Parts.Any((tp) => forbiddenPartTypes.Contains(tp.PartType)))
                    {
                        // tooth contains forbidden parts -> skip tooth
                        continue;
                    }
                }

                if (!requiredReconstructionTypes.Contains(tooth.ReconstructionType))
                {
                    continue; // tooth has wrong ReconstructionType -> skip tooth
                }

                if (!tooth.ContainsPartTypes(requiredPartTypes))
                {
                    continue; // tooth doesn't have required PartTypes -> skip tooth
                }

                // All preconditions are met -> add tooth but not connect yet
                m_processor.AddPossiblyApplicableTooth(tooth);
            }
        }

        private void EnsureBothJawsAreApplicable()
        {
            // A non-null value means the applicable teeth lie in only one jaw. That case shows an
            // error dialog and ends the control through StopProcessorControlWithoutErrorException,
            // so it is not reported as a failure.
            if (m_processor.ApplicapleTeethAreLowerOrUpper != null)
            {
                // single lower or upper jaw occlusal rim is not supported
                DentalConfig.SolverenMessageBox.Show(ConfigBase.Translation["ProstheticOcclusalRimProcessor.SingleJawOcclusalRimsNotSupported.Text"],
                    ConfigBase.Translation["ProstheticOcclusalRimProcessor.SingleJawOcclusalRimsNotSupported.Caption"],
                    MessageBoxButton.OK, MessageBoxImage.Error);
                throw new StopProcessorControlWithoutErrorException("single jaw occlusal rims are not supported");
            }
        }
        
        /// <summary>
        /// Runs on first start and again from ReattachExistingProcessor. The order matters: the jaw
        /// reset and teeth filter feed base preparation and processor preparation, and the model
        /// analysis is validated before any rim part or editor is created.
        /// </summary>
        public override void PrepareControlAction()
        {
            // Reset before the teeth are collected, since the processor's preparation reads it
            // later through GetAllPartsForInput.
            m_processor.RunOnLowerJaw = null;
            AddMissingApplicableTeeth();
            EnsureBothJawsAreApplicable();
            
            base.PrepareControlAction();

            // After setting m_processor.RunOnLowerJaw, as the jaw is required in BasicProstheticProcessor.PrepareActionAync via processor.GetAllPartsForInput()!
            m_processor.PrepareAction();

            ValidateModelAnalysis(); // throws exception if model analysis has invalid data

            // Captured before SwitchActiveOcclusalRimJaws and the tab handling change AutoHide
            // further down.
            m_AutoHideAtStart = AutoHide;
            SaveVisibilityFlags();
            ApplyDefaultVisibilitiesOpacitiesAndMouseColliderStates();
            
            // store which Gothic Arch Tracer Parts are there at start to remove them in case the process is stopped before the action is finished
            m_archTracerPartsAtStart = GothicArchTracerParts();

            // The view centres on the upper base plate top; GetViewAxis prefers the model analysis
            // occlusal normal and uses the part's own occlusal axis only when that normal is
            // missing.
            var basePlateTop = GetBasePlateTop(upper: true);
            var viewAxis = GetViewAxis(GetModelAnalysisMesh(), basePlateTop);
            SetViewAndDirection(basePlateTop, viewAxis);


            var archTracerMode = ProstheticBiteTemplateChecks.GetGothicArchTracerMode(m_processor.ApplicableTeeth);
            // Only the two dual registration modes continue; for them ArchTracerMode becomes true
            // exactly for EnabledForDualRegistration.
            if (archTracerMode == GothicArchTracerMode.DisabledForSingleRegistration ||
                archTracerMode == GothicArchTracerMode.EnabledForSingleRegistration)
            {
                throw new NotImplementedException("GothicArchTracerMode.DisabledByDefault / EnabledByDefault not supported");
            }

            ArchTracerMode = archTracerMode == GothicArchTracerMode.EnabledForDualRegistration;
            CanLoadArchTracer = ArchTracerMode;
            
            // Stays false unless both rim parts already exist, in which case the flag stored on
            // the model analysis mesh by an earlier accept is reused.
            bool linkRimsForGivenRigDefinition = false;
            if (OcclusalRimParts(JawType.Both).Count == 2)
            {
                // when the tool already contains both occlusal rims -> identical restart (PDS forged bite splint or back from mandibular mapping)
                linkRimsForGivenRigDefinition = GetOcclusalRimsAreLinkedFlag();
            }
          
            // The editors exist before any tracer load because advanced placement in
            // PlaceGothicArchTracer uses the first rim's editor.
            CreateOcclusalRimEditors();
            
            // The automatic load runs only when no tracer parts were present at start; parts
            // already on the jaw are reused as they are.
            if (ArchTracerMode)
            {
                // try to load Gothic Arch Tracer automatically
                if (m_archTracerPartsAtStart.Count == 0 && LoadGothicArchTracerModel())
                {
                    PlaceGothicArchTracer(GothicArchTracerParts());
                }
            }
            
            if (IsGothicArchTracerLoaded)
            {
                StartGothicArchTracerEditInterface();
            }

            // The upper rim is initialised first, so when the lower one falls back to OppositeRim
            // it copies an already seeded upper rim.
            var results = m_rims.Select(x => InitializeOcclusalRimEditor(x)).ToList();
            // When both rims came from the tracer, the link is switched on whatever flag was
            // stored.
            if (results.All((type) => type == RimInitializationType.GothicArchTracer))
            {
                // reapply Gothic Arch Tracer link option
                linkRimsForGivenRigDefinition = true;
            }
            
            // adaptRims is false because the rims were just initialised and must not be re-seeded
            // a second time.
            SetIsOcclusalRimLinkedToGothicArchTracer(linkRimsForGivenRigDefinition, false);

            // Passing whether a tracer is loaded makes the static tracer offset part of the height
            // slider's minimum and value.
            SetSliderValuesFromConstructionParams(IsGothicArchTracerLoaded);

            // With a tracer the tracer tab opens; otherwise the rims take the current jaw
            // selection without offering a copy.
            if (IsGothicArchTracerLoaded)
            {
                tabItemArchTracer.IsSelected = true;
            }
            else
            {
                SwitchActiveOcclusalRimJaws(false);
            }
            
            // IsGothicArchTracerLoaded is computed from the parts, so bindings are told explicitly
            // once loading is done.
            RaisePropertyChanged("IsGothicArchTracerLoaded");
            
            // Undo/redo is wired only now, after the editors and any tracer parts exist, because
            // UpdateUndoRedoParts registers them.
            SetupUndoRedoOcclusalRim();
            
            UpdateUndoRedoParts();

            UpdateControls();
        }

        private void EnsureGothicArchTracerBackups(List<ToothPart> gothicArchTracerParts)
        {
            foreach (var gothicArchTracerPart in gothicArchTracerParts)
            {
                // ensure process has been aborted before GAT change, otherwise backup is already there
                if (!m_processor.UndoActionBackup.IsPartInBackupByReferenceCheckOnly(gothicArchTracerPart))
                {
                    foreach (var tooth in gothicArchTracerPart.Teeth)
                    {
                        m_processor.UndoActionStoreBackup(tooth, storeAdditionalPartBackups: false);
                        m_processor.UndoActionStoreBackupForAdditionalPartInExistingToothBackup(tooth,
                            gothicArchTracerPart);
                    }
                }
            }
        }

        /// <summary>
        /// Total height offset is the static tracer part plus the user parameter. Example: with a
        /// tracer whose metadata lacks the offset and a user value of 1, the result is 2 + 1 = 3;
        /// without a tracer it is just 1.
        /// </summary>
        private double OffsetEffective(bool gothicArchTracer)
        {
            return OffsetStatic(gothicArchTracer) + OffsetUserConfigurable;
        }

        /// <summary>
        /// The height offset parameter combined over the applicable teeth, falling back to the
        /// configured default for that parameter when no tooth supplies one.
        /// </summary>
        private double OffsetUserConfigurable
        {
            get
            {
                return m_processor
                    .GetCombinedParameterForApplicableTeeth((ConstructionParam) 636).GetValueOrDefault(Config
                        .ConstructionParamDefaults.DefaultParameters[(ConstructionParam) 636]); // user configurable height offset
            }
        }

        /// <summary>
        /// In tracer mode reads the rim height offset stored on the model analysis mesh, which
        /// ValidateModelAnalysis has already required to exist; 2 is used when the value is absent.
        /// </summary>
        private double OffsetStatic(bool archTracerMode)
        {
            if (!archTracerMode)
            {
                return 0; // no static offset in classic mode
            }

            // The double is narrowed to float before being returned as double, so the result
            // carries float precision.
            return (float) GetModelAnalysisMesh().GetMeshData_Double(
                GothicArchTracerMetaDataService.OcclusalRimHeightOffsetMetaDataName).GetValueOrDefault(2);
        }

        /// <summary>
        /// Sliders are first configured from their parameters, then missing values are filled from
        /// the processor or fallbacks, and finally the value-change handlers run once so the
        /// editors receive the values. The smoothing handler is not called here since it only
        /// re-runs a merge preview.
        /// </summary>
        private void SetSliderValuesFromConstructionParams(bool gothicArchTracer)
        {
            ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, (ConstructionParam) 636, heightOffsetSlider);
            ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, (ConstructionParam) 638, wallAngleSlider);
            ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, (ConstructionParam) 637, smoothingWeightSlider);
            ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, (ConstructionParam)710, occlusalRimHeightFactorSlider);
            
            // An absent default for this parameter counts as 1; any default of 0 or more gives
            // true as the fallback for the check box.
            bool invertedDefaultParamValue = Config.ConstructionParamDefaults.DefaultParameters.GetIfExists((ConstructionParam)709).GetValueOrDefault(1) >= 0;
            CheckBoxAdaptWallAngleChecked = CombinedEnabledParameterForAnyTeeth(m_processor.ApplicableTeeth, (ConstructionParam)709, invertedDefaultParamValue);

            // in arch tracer mode: static offset (prescription) should be used as minimum for user configurable offset 
            heightOffsetSlider.MinSlider = Math.Max(OffsetStatic(gothicArchTracer), heightOffsetSlider.MinSlider);
            // Example: a static offset of 2 and a slider minimum of 0 raise the minimum to 2, and
            // the value becomes 2 plus the user part.
            heightOffsetSlider.Value = OffsetEffective(gothicArchTracer);

            // Wall angle is taken from the parameter or its default only when configuring left the
            // slider empty.
            if (!wallAngleSlider.Value.HasValue)
            {
                wallAngleSlider.Value =
                    m_processor.GetCombinedParameterForTeethOrDefaultValue((ConstructionParam) 638);
            }

            // Smoothing weight always takes the combined value, with 0.1 when no tooth supplies
            // one.
            smoothingWeightSlider.Value =
                m_processor.GetCombinedParameterForApplicableTeeth((ConstructionParam) 637).GetValueOrDefault(0.1);

            // NaN is treated like an empty value for the height factor.
            if (!occlusalRimHeightFactorSlider.Value.HasValue || double.IsNaN(occlusalRimHeightFactorSlider.Value.Value))
            {
                occlusalRimHeightFactorSlider.Value =
                    m_processor.GetCombinedParameterForTeethOrDefaultValue((ConstructionParam) 710);
            }

            // Handlers are called directly with a null event argument to push the values into the
            // editors.
            heightOffsetSlider_ValueChangeCompleted(this, null);
            wallAngleSlider_ValueChangeCompleted(this, null);
            occlusalRimHeightFactorSlider_ValueChangeCompleted(this, null);
        }

        private ToothPart SetupOcclusalRimPart(bool upper, bool active)
        {
            // Reuses or creates the part and attaches it to the jaw's applicable teeth. Active
            // rims get the default opacity and full mouse collision, inactive ones the inactive
            // opacity and outline-only collision.
            var part = AddPartToApplicableTeeth(ToothPartType.ProstheticOcclusalRim, upper);
            part.Opacity = active
                ? Config.ApplicationSettings.ProstheticOcclusalRimEditingDefaultOpacity
                : Config.ApplicationSettings.ProstheticOcclusalRimEditingInactiveOpacity;
            part.IsMouseCollider = active ? MouseColliderState.Full : MouseColliderState.Outline;
            part.RenderDepthOffset = -1;
            return part;
        }

        private ToothPart GetApplicableBiteRimSupport(bool upper)
        {
            // Callers need a loaded tracer; a model without a bite rim support for this jaw throws
            // InvalidOperationException.
            var tp = GothicArchTracerParts().FirstOrDefault((tp) =>
                tp.PartType == ToothPartType.ProstheticBiteRimSupport && tp.IsUpper == upper);
            if (tp == null)
            {
                throw new InvalidOperationException($"gothic arch tracer model does not contain {ToothPartType.ProstheticBiteRimSupport}");
            }

            return tp;
        }

        private void InitializeOcclusalRimEditorFromPlacedGothicArchTracer(OcclusalRim rim)
        {
            // Re-seeding the rim invalidates placement issue markers and any earlier decision to
            // ignore them.
            ClearGothicArchTracerPlacementIssueVisualizer();
            ClearIgnoreFlagForGothicArchTracerPlacementIssues();
            
            var support = GetApplicableBiteRimSupport(rim.IsUpper);
            // Works on a temporary copy so the support part itself is left untouched; the copy's
            // world matrix is baked into its mesh, which puts its occlusal axis in world space.
            using var copy = new ToothPart(support.PartType, GetScene());
            copy.CopyMeshAndAllDataAndAllMetaDataAndRenderPropertiesFrom(support);
            copy.MatrixToWorld = support.MatrixToWorld;
            copy.ApplyTransformationToMesh(); // to store occlusal axis after transformation
            copy.UpdateMesialAndOcclusalAxisFromMetaData();

            // undo model gat loading
            var copyLoadTransfom = copy.GetMeshData_Matrix4("LoadToothPartMatrix").GetValueOrDefault(Matrix4.Identity);
            var totalTransform = copyLoadTransfom * copy.MatrixToWorld;
            // Transforming the zero vector by the load matrix times the world matrix gives the
            // world position of the model's load origin, which anchors the plane whose normal is
            // the occlusal axis.
            var plane = new CPlane(copy.AxisOcclusal, totalTransform * Vec3.Zero);
            var placement = new GothicArchTracerPlacement()
            {
                IsUpper = rim.IsUpper,
                PlaneDistance = (float)plane.DistanceToOrigin,
                PlaneNormal = plane.Normal,
                Transformation = copy.MatrixToWorld,
            };
            
            rim.Editor.CreateFromGothicArchTracer(placement, copy);

            // The copy is removed from the scene before the using block disposes it.
            copy.RemovePart();
        }

        private OcclusalRimEditInterface CreateOcclusalRimEditor(bool upper, ToothPart occlusalRim, ToothPart basePlateTop)
        {
            var editor = new OcclusalRimEditInterface(GetScene(), occlusalRim, basePlateTop, GetModelAnalysisMesh());
            // Both events are hooked so each edit runs inside a change synchronization and gets
            // the link and copy handling afterwards.
            editor.EditActionStartEvent += OnOcclusalRimEditStarted;
            editor.EditActionFinishedEvent += OnOcclusalRimEditFinished;
            return editor;
        }

        /// <summary>
        /// Chooses one source per rim in this order: an existing bite template top of the same jaw
        /// from a prior run, then the loaded tracer, then the opposite rim for the lower rim only,
        /// and otherwise the model analysis. Example: with no earlier result and no tracer, the
        /// upper rim comes from the model analysis and the lower copies the upper. The returned
        /// type lets PrepareControlAction notice an all-tracer start.
        /// </summary>
        private RimInitializationType InitializeOcclusalRimEditor(OcclusalRim rim)
        { 
            // Only the first bite template top of the rim's jaw is used.
            var biteTemplateTop = GetBiteTemplateTops(rim.JawType).FirstOrDefault();

            RimInitializationType initializationType;
            if (biteTemplateTop != null)
            {
                rim.Editor.CreateFromPriorRun(biteTemplateTop);
                initializationType = RimInitializationType.PriorRun;
            }
            else if (IsGothicArchTracerLoaded)
            {
                InitializeOcclusalRimEditorFromPlacedGothicArchTracer(rim);
                initializationType = RimInitializationType.GothicArchTracer;
            }
            else if (!rim.IsUpper)
            {
                rim.Editor.CreateFromOppositeRim(m_rims.Single((r) => r != rim).Editor);
                initializationType = RimInitializationType.OppositeRim;
            }
            else
            {
                // The wall angle comes from a different construction parameter than the wall angle
                // slider and may be null.
                var wallAngle = (float?)IProcessor.GetCombinedParameterForTeeth(m_processor.ApplicableTeeth, (ConstructionParam)639);
                rim.Editor.CreateFromModelAnalysis(rim.IsUpper, wallAngle);
                initializationType = RimInitializationType.ModelAnalysis;
            }
            // Whatever the source, the editor is added to the viewer.
            rim.Editor.IsAddedToViewer = true;
            return initializationType;
        }

        private void OnOcclusalRimEditStarted(BasicEditInterface sender)
        {
            // Any rim change clears the issue markers and the stored ignore decision, then opens
            // the change synchronizer.
            ClearGothicArchTracerPlacementIssueVisualizer();
            ClearIgnoreFlagForGothicArchTracerPlacementIssues();
            StartSyncChanges();
        }

        /// <summary>
        /// A manual rim edit breaks the link to the tracer, and in Both mode the lower rim is
        /// re-created from the edited upper one unless they already match. StopSyncChanges sits in
        /// finally so a throwing step cannot leave the next StartSyncChanges blocked.
        /// </summary>
        private void OnOcclusalRimEditFinished(BasicEditInterface sender)
        {
            try
            {
                if (IsOcclusalRimLinkedToGothicArchTracer)
                {
                    UnlinkGothicArchTracerAndRim();
                }

                if (AreActiveOcclusalRimJawsBoth && !RimsAreCopies())
                {
                    CopyRimFromOpposite();
                }
            }
            finally
            {
                StopSyncChanges();
            }
        }

        private ToothPart GetBasePlateTop(bool upper)
        {
            // First input part of type BasePlateTop on the given side, or null when there is none.
            return m_processor.GetAllPartsForInput()
                .Where((p) => p.PartType == ToothPartType.BasePlateTop)
                .Where((p) => p.IsUpper == upper)
                .FirstOrDefault();
        }

        private IEnumerable<ToothPart> GetBiteTemplateTops(JawType jawType)
        {
            // Bite template tops among the parts the processor modifies; for Both no side filter
            // is applied.
            var bts = m_processor.GetAllPartsToModify()
                .Where((tp) => tp.PartType == ToothPartType.ProstheticBiteTemplateTop);
            if (jawType == JawType.Both)
            {
                return bts;
            }

            return bts.Where((tp) => tp.JawType == jawType);
        }

        private void SetupUndoRedoOcclusalRim()
        {
            m_undoRedoInfoOcclusalRim = new UndoRedoControlInformation();
            // The success handler is attached before the information object is bound to the
            // control.
            m_undoRedoInfoOcclusalRim.OnUndoRedoActionSuccessEvent += OnOcclusalRimUndoRedoSuccess;
            undoRedoControlOcclusalRim.UndoRedoControlInformation = m_undoRedoInfoOcclusalRim;
        }

        private void UpdateUndoRedoParts()
        {
            if (m_undoRedoInfoOcclusalRim == null)
            {
                // happens on second activation -> this is not the first load of the processor control
                return;
            }
            
            // Adds both rim editors and the current tracer parts; LoadArchTracerButton_Click calls
            // this again so newly loaded parts are covered.
            m_rims.ForEach((rim) => m_undoRedoInfoOcclusalRim.AddPart(rim.Editor, true, true));
            foreach (var gothicArchTracerPart in GothicArchTracerParts())
            {
                m_undoRedoInfoOcclusalRim.AddPart(gothicArchTracerPart, true, true);
            }
        }

        /// <summary>
        /// After undo or redo the preview is left, issue markers are dropped and the aligner's
        /// children are rebuilt, since the restored tracer parts may no longer match those
        /// attached.
        /// </summary>
        private void OnOcclusalRimUndoRedoSuccess(UndoRedoControlInformation sender, bool undo_otherwise_redo)
        {
            MergePreviewMode = false;
            ClearGothicArchTracerPlacementIssueVisualizer();
            // can't know whether GAT is active now, switch anyways
            SwitchActiveGothicArchTracerJaws();
        }

        /// <summary>
        /// Uses the model analysis occlusal normal, negated when the processor runs on the lower
        /// jaw. Without that normal it falls back to the base plate top's occlusal axis, which
        /// requires basePlateTop to be non-null.
        /// </summary>
        private Vec3 GetViewAxis(ToothPart modelAnalysisMesh, ToothPart basePlateTop)
        {
            var viewAxis = modelAnalysisMesh?.GetMeshData_Direction("ModelAnalysis.OcclusalPlane.Normal", true);
            if (viewAxis != null)
            {
                if (m_processor.RunOnLowerJaw.GetValueOrDefault(false))
                {
                    viewAxis = -viewAxis;
                }
            }
            else
            {
                viewAxis = basePlateTop.AxisOcclusal;
            }

            return viewAxis.Value;
        }

        private ToothPart GetModelAnalysisMesh()
        {
            // The model analysis data lives on a tooth part of the jaw; the result may be null.
            return ProstheticModelAnalysisData.GetToothPartForStorage(GetJaw());
        }

        /// <summary>
        /// Validates whether necessary model analysis metadata is available and semantically valid.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        private void ValidateModelAnalysis()
        {
            // Throws first when the model analysis part is missing, before any metadata is read.
            ToothPart modelAnalysisMesh = ProstheticModelAnalysisData.GetToothPartForStorage(GetJaw());
            if (modelAnalysisMesh == null)
            {
                throw new InvalidOperationException("model analysis missing");
            }

            string[] requiredMetaDataOfTypePoint = {
                "ModelAnalysis.FirstPremolarPosition_LeftLower",
                "ModelAnalysis.FirstPremolarPosition_RightLower",
                "ModelAnalysis.FirstRugaLateral_Left",
                "ModelAnalysis.FirstRugaLateral_Right",
                "ModelAnalysis.TuberculumAlveolareMandibulae_Left_Center",
                "ModelAnalysis.TuberculumAlveolareMandibulae_Right_Center",
                "ModelAnalysis.Tuber_Right_Center",
                "ModelAnalysis.Tuber_Left_Center",
                "ModelAnalysis.FrontalRidgeLineCenter",
                "ModelAnalysis.PapillaIncisiva.Center",
                "ModelAnalysis.OcclusalPlane.PointOnPlane",
                "ModelAnalysis.RapheMedianPlaneUpperJaw.Center",
            };

            string[] requiredMetaDataOfTypeDirection = {
                "ModelAnalysis.RapheMedianPlaneUpperJaw.Normal",
                "ModelAnalysis.OcclusalPlane.Normal",
            };

            // Message text per entry: a present but unusable vector shows its value, an absent one
            // shows missing.
            static string errorText(Vec3? vec) => vec.HasValue ? $"invalid {vec}" : "missing";

            // Points fail when absent or containing NaN or infinity; directions fail for the same
            // reasons and also when they have zero length.
            var invalidPointData = requiredMetaDataOfTypePoint.Select(name => new { Point = modelAnalysisMesh.GetMeshData_Point(name), Name = name })
                .Where(p => p.Point == null || p.Point.Value.isNaN_Or_Infinity).Select(p => $"{p.Name}: {errorText(p.Point)}");
            var invalidDirectionData = requiredMetaDataOfTypeDirection.Select(dirName => new { Direction = modelAnalysisMesh.GetMeshData_Direction(dirName), Name = dirName })
                .Where(d => d.Direction == null || d.Direction.Value.isNaN_Or_Infinity || d.Direction.Value.isZeroVector).Select(d => $"{d.Name}: {errorText(d.Direction)}");

            if (invalidPointData.Any() || invalidDirectionData.Any())
            {
                var message = $"Can't place occlusal rim. Model analysis invalid:";
                // The message has one line per failing entry under the heading; two missing points
                // give three lines.
                message = string.Join(Environment.NewLine, new[] { message }.Concat(invalidPointData).Concat(invalidDirectionData));
                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// Returns every ProstheticOcclusalRim in the scene. In other words it contains the <see cref="m_processor"/>'s
        /// required parts of type <see cref="ToothPartType.ProstheticOcclusalRim"/>.
        /// </summary>
        /// <param name="jawType">Only returns jaws according to the jaw type</param>
        private List<ToothPart> OcclusalRimParts(JawType jawType)
        {
            // Filtering the parts to modify means rims already in place from an earlier run are
            // included.
            var requiredOcclusalRims = m_processor.GetAllPartsToModify()
                .Where((p) => p.PartType == ToothPartType.ProstheticOcclusalRim);

            return (jawType == JawType.Both)
                ? requiredOcclusalRims.ToList()
                : requiredOcclusalRims.Where((tp) => tp.JawType == jawType).ToList();
        }

        private List<ToothPart> GothicArchTracerParts()
        {
            // A null jaw yields an empty list; IsGothicArchTracerLoaded is true exactly when this
            // list is non-empty.
            return GetJaw()?.AllPartsOfTypes(ToothPartTypeCollection.ProstheticGothicArchTracerParts) ??
                   new List<ToothPart>();
        }

        /// <summary>
        /// Replaces any tracer already on the jaw: old parts leave the scene and the undo/redo
        /// registration first. Returns false when the service yields no model or a model without
        /// parts, leaving the jaw with no tracer parts. New parts are hidden while added to the
        /// viewer and made visible once in the jaw.
        /// </summary>
        private bool LoadGothicArchTracerModel()
        {
            // remove Parts from possible earlier placed GAT
            foreach (var gothicArchTracerPart in GothicArchTracerParts())
            {
                gothicArchTracerPart.RemovePart();
                m_undoRedoInfoOcclusalRim.RemovePart(gothicArchTracerPart);
            }
            
            // load new model
            var loadedModel = GothicArchTracerModelLoadingService.LoadModel(GetJaw());
            if (loadedModel == null || loadedModel.GothicArchTracerModelParts.Count == 0)
            {
                return false;
            }

            loadedModel.GothicArchTracerModelParts.ForEach(p => p.Visible = false);
            
            GothicArchTracerVisualizationService.AddModelToViewer(loadedModel, GetScene(), GetJaw());
            
            foreach (var gothicArchTracerPart in GothicArchTracerParts())
            {
                gothicArchTracerPart.Visible = true;
            }
            
            return true;
        }

        /// <summary>
        /// Places tracer parts in a frame built from the model analysis: z is the occlusal plane
        /// normal, x the raphe median plane normal made orthogonal to z, and y is z crossed with x.
        /// The origin is the papilla incisiva centre projected onto the median plane and then the
        /// occlusal plane, shifted 8 units against y.
        /// </summary>
        public void AlignGothicArchTracerPartsToModelAnalysis(IEnumerable<ToothPart> parts)
        {
            // Each value falls back on its own, so a partial model analysis mixes real data with
            // the z axis, x axis and origin defaults.
            var occlusalPlaneNormal =
                GetModelAnalysisMesh()
                    ?.GetMeshData_Direction("ModelAnalysis.OcclusalPlane.Normal", true) ??
                Vec3.AxisZ; // default to Z-axis
            var occlusalPlanePoint =
                GetModelAnalysisMesh()?.GetMeshData_Point("ModelAnalysis.OcclusalPlane.PointOnPlane", true) ??
                Vec3.Zero; // default to Origin
            var papillaIncisivaCenter =
                GetModelAnalysisMesh()?.GetMeshData_Point("ModelAnalysis.PapillaIncisiva.Center", true) ??
                Vec3.Zero; // default to Origin
            var rapheMedianPlaneNormal =
                GetModelAnalysisMesh()?.GetMeshData_Direction("ModelAnalysis.RapheMedianPlaneUpperJaw.Normal", true) ??
                Vec3.AxisX; // default to X-axis
            var rapheMedianPlanePoint =
                GetModelAnalysisMesh()?.GetMeshData_Point("ModelAnalysis.RapheMedianPlaneUpperJaw.Center", true) ??
                Vec3.Zero; // default to Origin

            var occlusalPlane = new CPlane(occlusalPlaneNormal, occlusalPlanePoint);
            var rapheMedianPlane = new CPlane(rapheMedianPlaneNormal, rapheMedianPlanePoint);

            var zDir = occlusalPlaneNormal.GetNormalized();

            var x = rapheMedianPlaneNormal.GetNormalized();
            x = x.GetOrthogonalized(zDir);
            var xDir = x.GetNormalized();
            // y is rebuilt from z and x so the three axes form a right-handed frame.
            var yDir = zDir.Cross(xDir).GetNormalized();

            // xDir, yDir, zDir and origin define how the 3D object will be transformed given object coordinates
            var origin = occlusalPlane.projectPoint(rapheMedianPlane.projectPoint(papillaIncisivaCenter)) - yDir * 8;
            var transformationMatrix = Matrix4.TransformationToCoordinateSystem(xDir, yDir, zDir, origin);

            foreach (var toothPart in parts)
            {
                // restore matrix data
                var originalMatrix =
                    toothPart.GetMeshData_Matrix4("LoadToothPartMatrix").GetValueOrDefault(Matrix4.Identity);
                // Undoing each part's load matrix puts parts loaded with different matrices into
                // the same frame; for a part with an identity load matrix, MatrixToWorld becomes
                // the frame matrix itself.
                toothPart.MatrixToWorld = originalMatrix.Inverse() * transformationMatrix;
            }
        }

        private void StartGothicArchTracerEditInterface()
        {
            // The aligner is created once per control lifetime and keeps its settings; every call
            // then reattaches the tracer parts for the current tracer jaw selection.
            if (m_ArchTracerAligner == null)
            {
                m_ArchTracerAligner = new GothicArchTracerAlignmentEditInterface(GetScene(), 0.5f, 0.5f, 0.48f);
                m_ArchTracerAligner.EditActionFinishedEvent += OnGothicArchTracerAlignEditFinished;
                m_ArchTracerAligner.EditActionStartEvent += OnGothicArchTracerAlignEditStarted;
                // Serialization is disabled, and LimitToZPlane, translation arrows and rotation
                // arrows are switched on before the aligner goes into the viewer.
                m_ArchTracerAligner.SerializationDisabled = true;
                m_ArchTracerAligner.LimitToZPlane = true;
                m_ArchTracerAligner.IsAddedToViewer = true;
                m_ArchTracerAligner.TranslationArrowsVisible = true;
                m_ArchTracerAligner.RotationArrowsVisible = true;
            }

            SwitchActiveGothicArchTracerJaws();
        }

        private void StartSyncChanges()
        {
            // Nested synchronizations are refused; an open one means the previous edit never
            // finished.
            if (m_ChangesSynchronizer != null)
            {
                throw new InvalidOperationException("changes already being synchronized");
            }

            // Tracer parts and both rim editors are backed up as one group for the coming change.
            var partsToSync = new List<ViewerObject>();
            partsToSync.AddRange(GothicArchTracerParts());
            m_rims.ForEach(rim => partsToSync.Add(rim.Editor));
            m_ChangesSynchronizer = new BackupUpcomingChangesSynchronizer(partsToSync, true);
        }

        private void StopSyncChanges()
        {
            // Tolerates a missing synchronizer and always leaves the field null.
            m_ChangesSynchronizer?.Dispose();
            m_ChangesSynchronizer = null;
        }

        /// <summary>
        /// Opens synchronization first, captures the tracer matrices for both sides, then applies
        /// the aligner's current matrix to each child through ApplyTransformationToMeshRelative.
        /// </summary>
        private void OnGothicArchTracerAlignEditStarted(BasicEditInterface sender)
        {
            ClearGothicArchTracerPlacementIssueVisualizer();
            ClearIgnoreFlagForGothicArchTracerPlacementIssues();
            
            StartSyncChanges();
            
            storeGothicArchTracerTransformsBeforeAlignEdit();
            
            // apply transformation matrix
            foreach (var vo in m_ArchTracerAligner.ChildObjects)
            {
                vo.ApplyTransformationToMeshRelative(m_ArchTracerAligner.MatrixToWorld);
            }
        }

        /// <summary>
        /// When rims are linked they follow the tracer move; unlinked, only the synchronizer is
        /// closed. If a single tracer jaw was moved, the rim jaw selection switches to that jaw and
        /// bindings are notified.
        /// </summary>
        private void OnGothicArchTracerAlignEditFinished(object sender)
        {
            try
            {
                if (m_ArchTracerAligner == null)
                {
                    throw new InvalidOperationException("m_ArchTracerAligner is null");
                }

                if (!IsOcclusalRimLinkedToGothicArchTracer)
                {
                    // nothing to do if rim and gothic arch tracer are not coupled
                    return;
                }
                
                // synchronize jaw's occlusal rim properties with GAT
                if (m_ActiveOcclusalRimJaw != m_ActiveGothicArchTracerJaw && !AreActiveGothicArchTracerJawsBoth)
                {
                    // ok, stay with the GAT jaw selection
                    m_ActiveOcclusalRimJaw = m_ActiveGothicArchTracerJaw;
                    RaisePropertyChanged("IsActiveOcclusalRimJawUpper");
                    RaisePropertyChanged("IsActiveOcclusalRimJawLower");
                    RaisePropertyChanged("AreActiveOcclusalRimJawsBoth");
                }
                
                // Each rim editor is transformed to the value that
                // getRelativeGothicArchTracerTransformAfterAlignEdit returns for its side.
                m_rims.ForEach((rim) => rim.Editor.TransformTo(getRelativeGothicArchTracerTransformAfterAlignEdit(rim.IsUpper)));
            }
            finally
            {
                StopSyncChanges();
            }
        }

        /// <summary>
        /// Base plate tops and occlusal rims are shown by default; Dispose hides these again when
        /// bite template tops exist.
        /// </summary>
        public override ToothPartTypeCollection DefaultVisibleToothParts => new ToothPartTypeCollection(
            ToothPartType.BasePlateTop,
            ToothPartType.ProstheticOcclusalRim);

        public override JawType DefaultJawTypeForVisibleToothParts
        {
            get
            {
                // Falls back to the base default without a processor or when teeth span both jaws;
                // true means lower jaw.
                if (m_processor == null || m_processor.ApplicapleTeethAreLowerOrUpper == null)
                {
                    return base.DefaultJawTypeForVisibleToothParts;
                }

                return m_processor.ApplicapleTeethAreLowerOrUpper.Value ? JawType.LowerJaw : JawType.UpperJaw;
            }
        }

        /// <summary>
        /// Reuses the first part of that type and side among the parts to modify, or creates a new
        /// one, and attaches it to every applicable tooth of that side.
        /// </summary>
        private ToothPart AddPartToApplicableTeeth(ToothPartType partType, bool upper)
        {
            var part = m_processor.GetAllPartsToModify()
                .Where((p) => p.PartType == partType)
                .Where((p) => p.IsUpper == upper)
                .FirstOrDefault();
            if (part == null)
            {
                part = new ToothPart(partType, GetScene());
            }
            else
            {
                // remove part here even if it is re-used in the next step -> ensuring that teeth have subsequent indexes
                part.RemovePart();
            }

            m_processor.ApplicableTeeth
                .Where((t) => t.IsUpper == upper)
                .ForEach((t) => t.AddPart(part));

            return part;
        }

        private void SetViewAndDirection(ToothPart tp, Vec3 viewDirection)
        {
            // Under a busy cursor: sets the rotation centre to the part's centre, passes the y
            // axis and viewDirection to SetViewAxes, zooms to the part and forces a redraw.
            using (new HourGlassHolder())
            {
                var scene = GetScene();

                scene.SetRotationCenter(tp.GetCenter(), false);
                scene.SetViewAxes(Vec3.Zero, Vec3.AxisY, viewDirection);
                tp.ZoomToObject(true);
                scene.EnforceDrawNow();
            }
        }

        /// <summary>
        /// Creates or reuses one bite template top per rim and merges each rim on its own task with
        /// the smoothing weight (0.1 when unset), adding tracer geometry and storing a backup. On
        /// cancellation or error every created top is removed and false is returned. On success
        /// each top gets its occlusal axis from the stored rim normal, base plate top and rim part
        /// are hidden with their visibility saved, and the construction parameters are written.
        /// </summary>
        private async Task<bool> MergeOcclusalRims(List<OcclusalRim> rims)
        {
            List<ToothPart> mergedBiteTemplateTops = new List<ToothPart>();
            var smoothingWeight = smoothingWeightSlider.Value.GetValueOrDefault(0.1);
            var mergeActions = new List<Task>();
            foreach (var rim in rims)
            {
                var mergedPart = AddPartToApplicableTeeth(ToothPartType.ProstheticBiteTemplateTop, rim.IsUpper);
                mergedBiteTemplateTops.Add(mergedPart);
                mergeActions.Add(Task.Run(() =>
                {
                    rim.Editor.MergeParts(mergedPart, (float) smoothingWeight);
                    MergeGothicArchTracer(mergedPart);
                    mergedPart.Backup_StoreData();
                }));
            }

            try
            {
                // The wait runs through AsyncAwaitHelper so its cancellation state can be checked
                // afterwards; a pending cancellation becomes UserBreakException.
                await AsyncAwaitHelper.callFuncAsync(() => Task.WhenAll(mergeActions).Wait());
                if (AsyncAwaitHelper.CancellationPending)
                {
                    throw new UserBreakException();
                }
            }
            catch (Exception e)
            {
                mergedBiteTemplateTops.ForEach((tp) => tp.RemovePart());
                // Task.Wait wraps task errors in an AggregateException, so the inner exception
                // chain is searched instead of the outer type.
                if (ExceptionHelper.FindInnerExceptionOfType<UserBreakException>(e) != null)
                {
                    return false;
                }

                // Merge failures get a translated notification and dialog; other errors go to
                // error reporting. Both return false.
                if (ExceptionHelper.FindInnerExceptionOfType<ProstheticOcclusalRimProcessor.MergeException>(e) != null)
                {
                    Viewer.LogPrintf(e.Message);
                    var caption = ConfigBase.Translation["ProstheticOcclusalRimProcessor.MergeOcclusalRimFailed.Title"];
                    var message = ConfigBase.Translation["ProstheticOcclusalRimProcessor.MergeOcclusalRimFailed.Text"];
                    SolverenNotification.Show(message, caption, MessageBoxImage.Error);
                    SolverenMessageBox.Show(message, caption, MessageBoxButton.OK);
                }
                else
                {
                    ErrorReporting.HandleException(e, false);
                }

                return false;
            }

            foreach (var mergedBiteTemplateTop in mergedBiteTemplateTops)
            {
                // A top without the stored rim normal fails the whole merge and removes every
                // created top, including those already set up in earlier iterations.
                var rigDefinitionValue = mergedBiteTemplateTop.GetMeshData_Direction("BitePlate.Occlusal_Rim_Normal", true);
                if (rigDefinitionValue == null)
                {
                    Viewer.Error("Could not determine AxisOcclusal for OcclusalRim.");
                    mergedBiteTemplateTops.ForEach((tp) => tp.RemovePart());
                    return false;
                }
            
                // set occlusal's plane axis to original rig definition
                // otherwise the rotation of the occlusal plate will be different to the first occlusal rim generation
                mergedBiteTemplateTop.AxisOcclusal = rigDefinitionValue.Value;
                mergedBiteTemplateTop.StoreMesialAndOcclusalAxisToMetaData();
                mergedBiteTemplateTop.IsAddedToViewer = true;
                mergedBiteTemplateTop.Visible = true;

                var basePlateTop = GetBasePlateTop(mergedBiteTemplateTop.IsUpper.Value);
                if (basePlateTop != null)
                {
                    this.SaveVisibilityFlag(basePlateTop, false);
                    basePlateTop.Visible = false;
                }

                // Single expects exactly one rim part for the top's jaw; that rim gets the same
                // occlusal axis as its top.
                var occlusalRim = OcclusalRimParts(mergedBiteTemplateTop.JawType).Single();
                this.SaveVisibilityFlag(occlusalRim, false);
                occlusalRim.Visible = false;

                occlusalRim.AxisOcclusal = rigDefinitionValue.Value;
                occlusalRim.StoreMesialAndOcclusalAxisToMetaData();
            }

            // Parameters are written only after every top succeeded.
            UpdateConstructionParams();
            return true;
        }

        /// <summary>
        /// Runs the placement check through the async helper; choosing to correct aborts and leaves
        /// merge preview. Then the processor is finalized and the rims are merged unless a complete
        /// preview merge exists. On success it marks the processor used, restores AutoHide, makes
        /// tracer and rim parts opaque, stores the link flag and disposes; a false result returns
        /// without disposing.
        /// </summary>
        public override async Task<bool> AcceptAsync()
        {
            using (new HourGlassHolder())
            {
                bool abortDueToGATPlacementError = false;
                try
                {
                    await AsyncAwaitHelper.callFuncAsync(() =>
                    {
                        // previewMode false, so a found issue opens the decision dialog.
                        abortDueToGATPlacementError = CheckForGothicArchTracerPlacementHasIssues(false);
                    });
                    if (AsyncAwaitHelper.CancellationPending)
                    {
                        throw new UserBreakException();
                    }
                }
                catch (UserBreakException)
                {
                    return false;
                }
                catch (Exception e)
                {
                    ErrorReporting.HandleException(e, false);
                    return false;
                }

                if (abortDueToGATPlacementError)
                {
                    MergePreviewMode = false;
                    return false;
                }
                
                m_processor.FinalizeAction();

                // Example: in preview with two tops for two rims the earlier merge is kept;
                // outside preview, or with a mismatched count, the merge runs now.
                if (!MergePreviewMode ||
                    GetBiteTemplateTops(JawType.Both).Count() != m_rims.Count)
                {
                    if (!await MergeOcclusalRims(m_rims))
                    {
                        return false;
                    }
                }
            }

            m_processor.MarkProcessorUsed(); // register in scene's processor's count dictionary, final parameter storage

            AutoHide = m_AutoHideAtStart; // restore initial value
            GothicArchTracerParts().Concat(OcclusalRimParts(JawType.Both))
                .ForEach((tp) => { tp.Opacity = 1; }); // required by ProstheticBasePlateCreator.cs
            SetOcclusalRimsAreLinkedFlag(IsOcclusalRimLinkedToGothicArchTracer);
            Dispose();
            return true; // true means store current selection, and changes
        }

        /// <summary>
        /// Writes three slider values directly and the adapt-wall-angle check box as 1 or -1; a
        /// slider without a value throws.
        /// </summary>
        private void UpdateConstructionParams()
        {
            var kvps = new Dictionary<ConstructionParam, ValueSlider>();
            kvps.Add((ConstructionParam) 638, wallAngleSlider);
            kvps.Add((ConstructionParam) 637, smoothingWeightSlider);
            kvps.Add((ConstructionParam) 710, occlusalRimHeightFactorSlider);

            foreach (var (constructionParam, valueSlider) in kvps)
            {
                if (valueSlider.Value == null)
                {
                    throw new InvalidOperationException("slider " + valueSlider.Name + " has no value");
                }

                Processor.SetCommonParameterForApplicableTeeth(constructionParam, valueSlider.Value.Value);
            }

            Processor.SetCommonParameterForApplicableTeeth((ConstructionParam) 709, CheckBoxAdaptWallAngleChecked ? 1 : -1);

            if (heightOffsetSlider.Value == null)
            {
                throw new InvalidOperationException("slider heightOffsetSlider has no value");
            }
            // The stored height leaves out the static tracer part and never goes below 0: static 2
            // with slider 5 stores 3, slider 1 stores 0.
            var heightValue = Math.Max(heightOffsetSlider.Value.Value - OffsetStatic(IsGothicArchTracerLoaded), 0);
            Processor.SetCommonParameterForApplicableTeeth((ConstructionParam) 636, heightValue);
        }

        /// <summary>
        /// Undoes every processor change first, then removes tracer parts that were not present at
        /// start, restores AutoHide and disposes; always returns true.
        /// </summary>
        public override bool Reject()
        {
            // undo all changes
            using (new HourGlassHolder())
            {
                m_processor.UndoAction();
            }

            // remove parts introduced by gothic arch tracer loading
            foreach (var gothicArchTracerPart in GothicArchTracerParts())
            {
                if (!m_archTracerPartsAtStart.Contains(gothicArchTracerPart))
                {
                    gothicArchTracerPart.RemovePart();
                }
            }

            AutoHide = m_AutoHideAtStart;
            base.Dispose();
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            // After Processor has been cleared, a further call does nothing.
            if (Processor == null || GetScene() == null)
            {
                return;
            }
            
            try
            {
                // Releases the synchronizer and the editors, unhooking visibility handlers before
                // disposing each editor, then the undo information, issue visualizer and aligner,
                // whose children are detached first.
                m_ChangesSynchronizer?.Dispose();
                m_rims.ForEach((rim) =>
                {
                    rim.Tp.OnVisibilityChanged -= OcclusalRimVisibilityChanged;
                    rim.Editor.Dispose();
                });
                m_rims.Clear();
                m_undoRedoInfoOcclusalRim?.Dispose();
                m_GothicArchTracerPlacementIssueVisualizer?.Dispose();

                if (m_ArchTracerAligner != null)
                {
                    m_ArchTracerAligner.ChildObjectRemoveAll();
                    m_ArchTracerAligner.Dispose();
                    m_ArchTracerAligner = null;
                }

                // Saved visibilities are restored first, then default parts are hidden when bite
                // template tops exist.
                RestoreVisibilityFlags();
                if (GetBiteTemplateTops(JawType.Both).Any())
                {
                    // in re-init case, occlusal rim is eventually still required
                    GetJaw()?.AllPartsOfTypes(DefaultVisibleToothParts)
                        .ForEach((tp) => tp.Visible = false);
                }

                base.Dispose(disposing);
            }
            finally
            {
                // Prevent .CancelAsync method crashing when m_asyncAwaiterHelper.HelperControl is already destroyed
                Processor = null;
            }
        }

        public override void ReattachExistingProcessor(IProcessor processor)
        {
            Processor = processor;
            // Reattaching runs the full preparation again, including the jaw reset and model
            // analysis validation.
            PrepareControlAction(); // adapts slider values that were just been reset 
        }

        private bool IsLower => m_processor.ApplicapleTeethAreLowerOrUpper.GetValueOrDefault(false);

        private bool IsUpper => !IsLower;
        
        private bool _archTracerMode;

        /// <summary>
        /// Set from the tracer mode in PrepareControlAction; bindings are notified only when the
        /// value changes.
        /// </summary>
        public bool ArchTracerMode
        {
            get { return _archTracerMode; }
            private set
            {
                if (value == _archTracerMode)
                {
                    return;
                }

                _archTracerMode = value;
                RaisePropertyChanged("ArchTracerMode");
            }
        }

        private bool _canLoadArchTracer;

        /// <summary>
        /// Set together with ArchTracerMode and after a manual load; notifies only on change.
        /// </summary>
        public bool CanLoadArchTracer
        {
            get { return _canLoadArchTracer; }
            private set
            {
                if (value == _canLoadArchTracer)
                {
                    return;
                }

                _canLoadArchTracer = value;
                RaisePropertyChanged("CanLoadArchTracer");
            }
        }

        /// <summary>
        /// Derived from the jaw's tracer parts on every read.
        /// </summary>
        public bool IsGothicArchTracerLoaded => GothicArchTracerParts().Count > 0;

        /// <summary>
        /// Static wrapper around the group selector's opposing-jaw auto-hide flag. Without that
        /// tool window reads return false and writes are ignored; change notification is raised
        /// only when the value differs.
        /// </summary>
        private static bool AutoHide
        {
            get { return GetGroupSelector()?.AutoHideOpposingJawActive ?? false; }
            set
            {
                var gs = GetGroupSelector();
                if (gs == null)
                {
                    return;
                }

                if (value != gs.AutoHideOpposingJawActive)
                {
                    gs.AutoHideOpposingJawActive = value;
                    gs.InvokePropertyChanged("AutoHideOpposingJawActive");
                }
            }
        }

        private void PlaceGothicArchTracer(List<ToothPart> archTracerModelParts)
        {
            // The ignore decision is cleared because any new placement needs a fresh check.
            ClearIgnoreFlagForGothicArchTracerPlacementIssues();
            
            // Without advanced placement the parts are aligned to the model analysis.
            if (!GothicArchTracerAdvancedPlacement())
            {
                AlignGothicArchTracerPartsToModelAnalysis(archTracerModelParts);
                return;
            }
            
            var first = m_rims.First();
            // Advanced placement fits the first rim's bite rim support and gives every tracer part
            // the same resulting transformation.
            var advancedPlacementResult = first.Editor.PlaceGothicArchTracerBiteRimSupport(first.IsUpper, GetApplicableBiteRimSupport(first.IsUpper));

            foreach (var gothicArchTracerPart in archTracerModelParts)
            {
                gothicArchTracerPart.MatrixToWorld = advancedPlacementResult.Transformation;
            }
        }

        /// <summary>
        /// Loads and places a new tracer, attaches it to the aligner and seeds both rims from it.
        /// Controls, undo registration and the link (without re-adapting) are updated even when
        /// loading failed.
        /// </summary>
        private void LoadArchTracerButton_Click(object sender, RoutedEventArgs e)
        {
            if (LoadGothicArchTracerModel())
            {
                PlaceGothicArchTracer(GothicArchTracerParts());
                StartGothicArchTracerEditInterface();
                m_rims.ForEach((rim) => InitializeOcclusalRimEditorFromPlacedGothicArchTracer(rim));
            }

            UpdateControls();
            UpdateUndoRedoParts();

            RaisePropertyChanged("IsGothicArchTracerLoaded");
            CanLoadArchTracer = true;
            SetIsOcclusalRimLinkedToGothicArchTracer(true, false);
            ClearIgnoreFlagForGothicArchTracerPlacementIssues();
        }

        /// <summary>
        /// All parts on one shared matrix means they moved together. Example: after separate upper
        /// and lower aligns there are two distinct matrices, so the result is true; with no parts
        /// the count is 0 and the result is also true.
        /// </summary>
        private bool GothicArchTracerPartsWereMovedIndependently()
        {
            // when there is not exactly one transformation found meshes have already been moved independently
            return GothicArchTracerParts().Select((tp) => tp.MatrixToWorld).Distinct().Count() != 1;
        }

        /// <summary>
        /// Does nothing when the value is unchanged. Linking re-seeds the rims when the setting
        /// allows it and adaptRims is set; linking in Both mode with tracer parts on different
        /// matrices switches rim editing to the upper jaw.
        /// </summary>
        private void SetIsOcclusalRimLinkedToGothicArchTracer(bool linked, bool adaptRims)
        {
            if (linked == m_isRimLinkedToGothicArchTracer)
            {
                return;
            }

            m_isRimLinkedToGothicArchTracer = linked;

            if (Config.ApplicationSettings
                    .ProstheticOcclusalRimEditingAdaptOcclusalRimWhenLinkToGothicArchTracerIsActivated &&
                m_isRimLinkedToGothicArchTracer && adaptRims)
            {
                m_rims.ForEach((rim) => InitializeOcclusalRimEditorFromPlacedGothicArchTracer(rim));
            }

             if (m_isRimLinkedToGothicArchTracer && AreActiveOcclusalRimJawsBoth)
            {
                if (GothicArchTracerPartsWereMovedIndependently())
                {
                    m_ActiveOcclusalRimJaw = JawType.UpperJaw;
                    RaisePropertyChanged("IsActiveOcclusalRimJawLower");
                    RaisePropertyChanged("IsActiveOcclusalRimJawUpper");
                }
            }

            // All three link-dependent properties are refreshed together.
            RaisePropertyChanged("IsOcclusalRimLinkedToGothicArchTracer");
            RaisePropertyChanged("IsOcclusalRimLinkedToGothicArchTracerDataBinding");
            RaisePropertyChanged("CanAdaptOcclusalRimToGothicArchTracer");
        }

        private bool m_isRimLinkedToGothicArchTracer;

        public bool IsOcclusalRimLinkedToGothicArchTracer
        {
            get { return m_isRimLinkedToGothicArchTracer; }
        }

        /// <summary>
        /// Binding entry point: changes from the check box always pass adaptRims true.
        /// </summary>
        public bool IsOcclusalRimLinkedToGothicArchTracerDataBinding
        {
            get { return IsOcclusalRimLinkedToGothicArchTracer; }
            set { SetIsOcclusalRimLinkedToGothicArchTracer(value, true); }
        }

        /// <summary>
        /// True when automatic adaption on link is off, or when not linked yet, so the adapt button
        /// stays available whenever linking would not adapt the rims itself.
        /// </summary>
        public bool CanAdaptOcclusalRimToGothicArchTracer
        {
            get
            {
                return
                    !Config.ApplicationSettings
                        .ProstheticOcclusalRimEditingAdaptOcclusalRimWhenLinkToGothicArchTracerIsActivated ||
                    !IsOcclusalRimLinkedToGothicArchTracer;
            }
        }

        /// <summary>
        /// Stores a backup of each editor before re-seeding both rims from the tracer, then clears
        /// the ignore decision.
        /// </summary>
        private void AdaptOcclusalRimButton_Click(object sender, RoutedEventArgs e)
        {
            m_rims.ForEach((rim) => rim.Editor.Backup_StoreData(false));
            m_rims.ForEach((rim) => InitializeOcclusalRimEditorFromPlacedGothicArchTracer(rim));
            ClearIgnoreFlagForGothicArchTracerPlacementIssues();
        }

        /// <summary>
        /// With a tracer, relinks with adaption and notifies. Without one, the first rim (upper) is
        /// re-created from the model analysis and copied into the second unless the two already
        /// match.
        /// </summary>
        private void ResetOcclusalRimButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsGothicArchTracerLoaded)
            {
                SetIsOcclusalRimLinkedToGothicArchTracer(true, true);
                SolverenNotification.Show(ConfigBase.Translation["ProstheticOcclusalRimProcessor.OcclusalRimsLinkedNotification.Text"], true);
                ClearIgnoreFlagForGothicArchTracerPlacementIssues();
            }
            else
            {
                var firstEditor = m_rims.First();
                var secondEditor = m_rims.Skip(1).FirstOrDefault();

                var wallAngle = (float?)IProcessor.GetCombinedParameterForTeeth(m_processor.ApplicableTeeth, (ConstructionParam)639);
                firstEditor.Editor.CreateFromModelAnalysis(firstEditor.IsUpper, wallAngle);
                
                if (secondEditor != null && !RimsAreCopies())
                {
                    CopyRimFromOpposite(firstEditor.Editor, secondEditor.Editor);
                }
            }
        }

        /// <summary>
        /// Finds the opaque bite template layer and bite rim support for the top's side, passing
        /// false when the side is unknown. If either part is missing nothing is merged. Runs on a
        /// worker task from MergeOcclusalRims.
        /// </summary>
        private void MergeGothicArchTracer(ToothPart mergedBiteTemplateTop)
        {
            var gothicArchTracerOpaqueBiteTemplate = GetJaw().AllPartsOfType(ToothPartType.ProstheticGothicArchTracerOpaqueBiteTemplateLayer,
                    mergedBiteTemplateTop.IsUpper.GetValueOrDefault())
                .FirstOrDefault();
            var gothicArchTracerModelBiteRimSupport = GetJaw().AllPartsOfType(ToothPartType.ProstheticBiteRimSupport,
                    mergedBiteTemplateTop.IsUpper.GetValueOrDefault())
                .FirstOrDefault();
            if (gothicArchTracerOpaqueBiteTemplate == null || gothicArchTracerModelBiteRimSupport == null)
            {
                return;
            }

            ProstheticOcclusalRimProcessor.MergeGothicArchTracer(mergedBiteTemplateTop, gothicArchTracerOpaqueBiteTemplate, gothicArchTracerModelBiteRimSupport, AsyncAwaitHelper.WatchDog);
        }

        /// <summary>
        /// In merge preview rims are hidden. Outside the rim tab editors are disabled; on the rim
        /// tab the jaw selection is reapplied, which sets enabling per rim. The aligner is shown
        /// and enabled only on the tracer tab outside preview.
        /// </summary>
        private void UpdatePartsEnabled()
        {
            m_rims.ForEach((rim) =>
            {
                var visible = !MergePreviewMode;
                rim.Editor.Visible = visible;
                
                // don't change GAT visibility, but disable editing
                
                if (!tabItemOcclusalRim.IsSelected)
                {
                    rim.Editor.IsEnabled = false;
                }
            });
            
            if (tabItemOcclusalRim.IsSelected)
            {
                SwitchActiveOcclusalRimJaws(false);
            }

            if (m_ArchTracerAligner != null)
            {
                m_ArchTracerAligner.IsEnabled = tabItemArchTracer.IsSelected && !MergePreviewMode;
                m_ArchTracerAligner.Visible = tabItemArchTracer.IsSelected && !MergePreviewMode;
            }
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection events can arrive before preparation has assigned a processor.
            if (m_processor == null)
            {
                // event triggered before PrepareControlAction
                return;
            }

            // Selecting the tracer tab turns off AutoHide, updates tracer opacity and gives both
            // rim parts the default opacity.
            if (tabItemArchTracer.IsSelected)
            {
                AutoHide = false; // gat does already have transparency
                UpdateGothicArchTracerOpacity();
                m_rims.ForEach((rim) => rim.Tp.Opacity =
                    Config.ApplicationSettings.ProstheticOcclusalRimEditingDefaultOpacity);
            }

            if (m_ArchTracerAligner != null)
            {
                m_ArchTracerAligner.IsEnabled = tabItemArchTracer.IsSelected;
                m_ArchTracerAligner.Visible = tabItemArchTracer.IsSelected;
            }

            if (IsGothicArchTracerLoaded && !MergePreviewMode)
            {
                UpdateGothicArchTracerOpacity();
            }

            // Hotkeys are offered only on the rim tab.
            HotKeysButtonEnabled = tabItemOcclusalRim.IsSelected;
            UpdatePartsEnabled();
        }

        private void UpdateControls()
        {
            // disable height offset slider as it is now determined by gothic arch tracer.
            // Slider is hidden, too. On accept, offset still adapts to gothic arch tracer
            bool gothicArchTracerLoaded = GothicArchTracerParts().Count > 0;
            wallAngleSlider.IsEnabled = true;
            heightOffsetSlider.IsEnabled = !gothicArchTracerLoaded;
            heightOffsetSlider.Visibility = gothicArchTracerLoaded ? Visibility.Collapsed : Visibility.Visible;
            
            // Tab switching is blocked during merge preview.
            tabControl.IsEnabled = !MergePreviewMode;
        }

        /// <summary>
        /// Both sides start at the inactive opacity; on the tracer tab each selected side, or both
        /// with Both, gets the default. Example: tracer tab with Lower selected gives upper
        /// inactive and lower default.
        /// </summary>
        private void UpdateGothicArchTracerOpacity()
        {
            double def = Config.ApplicationSettings.ProstheticGothicArchTracerEditingDefaultOpacity;
            double inactive = Config.ApplicationSettings.ProstheticGothicArchTracerEditingInactiveOpacity;
            var opacities = new Dictionary<JawType, double>()
            {
                {JawType.UpperJaw, inactive},
                {JawType.LowerJaw, inactive},
            };
            if (tabItemArchTracer.IsSelected)
            {
                // GothicArchTracer is only active when its tab page is selected. Otherwise keep it visible but inactive
                if (IsActiveGothicArchTracerJawUpper || AreActiveGothicArchTracerJawsBoth)
                {
                    opacities[JawType.UpperJaw] = def;
                }

                if (IsActiveGothicArchTracerJawLower || AreActiveGothicArchTracerJawsBoth)
                {
                    opacities[JawType.LowerJaw] = def;
                }
            }

            GothicArchTracerParts().ForEach(
                tp => { tp.Opacity = opacities[tp.JawType]; });
        }

        private void heightOffsetSlider_ValueChangeCompleted(object sender, RoutedEventArgs e)
        {
            // The slider shows the offset as positive while editors store it negated: slider 3
            // gives HeightOffset -3. Only active editors change.
            var offset = (float) -heightOffsetSlider.Value.GetValueOrDefault(0);
            ActiveOcclusalRimEditors.ForEach((editor) => editor.HeightOffset = offset);
        }
        
        /// <summary>
        /// Re-runs the merge only while the preview is shown.
        /// </summary>
        private async void smoothingWeightSlider_ValueChangeCompleted(object sender, RoutedEventArgs e)
        {
            if (MergePreviewMode)
            {
                await PreviewMerge();
            }
        }

        private void wallAngleSlider_ValueChangeCompleted(object sender, RoutedEventArgs e)
        {
            // An empty value is ignored; only active editors change.
            if (!wallAngleSlider.Value.HasValue)
            {
                return;
            }
            ActiveOcclusalRimEditors.ForEach((rim) => rim.WallAngle = (float) wallAngleSlider.Value.Value);
        }

        /// <summary>
        /// Applies the new selection tentatively; if SwitchActiveOcclusalRimJaws declines because
        /// the user refused the copy, the previous jaw is restored.
        /// </summary>
        private void TryChangeOcclusalRimJaw(JawType to)
        {
            var from = m_ActiveOcclusalRimJaw;
            m_ActiveOcclusalRimJaw = to;
            if (!SwitchActiveOcclusalRimJaws(true))
            {
                m_ActiveOcclusalRimJaw = from;
            }
        }
        
        public bool AreActiveOcclusalRimJawsBoth
        {
            get => m_ActiveOcclusalRimJaw == JawType.Both;
            set
            {
                // Setting false does nothing; a selection is made by setting true on the chosen
                // property.
                if (value && m_ActiveOcclusalRimJaw != JawType.Both)
                {
                    TryChangeOcclusalRimJaw(JawType.Both);
                }
            }
        }

        public bool IsActiveOcclusalRimJawUpper
        {
            get => m_ActiveOcclusalRimJaw == JawType.UpperJaw;
            set
            {
                if (value && m_ActiveOcclusalRimJaw != JawType.UpperJaw)
                {
                    TryChangeOcclusalRimJaw(JawType.UpperJaw);
                }
            }
        }

        public bool IsActiveOcclusalRimJawLower
        {
            get => m_ActiveOcclusalRimJaw == JawType.LowerJaw;
            set
            {
                if (value && m_ActiveOcclusalRimJaw != JawType.LowerJaw)
                {
                    TryChangeOcclusalRimJaw(JawType.LowerJaw);
                }
            }
        }

        /// <summary>
        /// Each editor's offset is restored after the copy, so both rims keep their own height.
        /// Example: source -3 and target -1 are copied at 0 and 0, then set back to -3 and -1.
        /// </summary>
        private static void CopyRimFromOpposite(OcclusalRimEditInterface opposite, OcclusalRimEditInterface target)
        {
            // workaround to ignore heights when fitting occclusal rim
            var src = opposite;
            var dst = target;
            var dstOffset = dst.HeightOffset;
            var srcOffset = src.HeightOffset;
            dst.HeightOffset = 0;
            src.HeightOffset = 0;
            dst.CreateFromOppositeRim(src);
            src.HeightOffset = srcOffset;
            dst.HeightOffset = dstOffset;
        }

        private void CopyRimFromOpposite()
        {
            // Only valid in Both mode, where exactly one rim is enabled: the enabled rim is the
            // source and the disabled one the target.
            if (m_ActiveOcclusalRimJaw != JawType.Both)
            {
                throw new InvalidOperationException("invalid state: both rims must be active");
            }

            var opposite = m_rims.Single((rim) => rim.Editor.IsEnabled).Editor;
            var target = m_rims.Single((rim) => !rim.Editor.IsEnabled).Editor;
            CopyRimFromOpposite(opposite, target);
        }

        /// <summary>
        /// Returns null when the main window is of another type, the group selector tool window is
        /// not open, or its content is something else.
        /// </summary>
        private static GroupSelector GetGroupSelector()
        {
            return ((Application.Current.MainWindow as DentalCADWindow)?.IsToolWindowOpen(typeof(GroupSelector))
                as DentalToolWindow)?.ControlContent as GroupSelector;
        }

        /// <summary>
        /// Active rims use the default opacity, inactive ones the inactive opacity, applied to the
        /// rim part and every input part of that side. Enabling controls editing and full or
        /// outline mouse collision; the outline is white when active and gray otherwise.
        /// </summary>
        private void SetRimActiveState(OcclusalRim rim, bool active, bool enable)
        {
            var opacity = active
                ? Config.ApplicationSettings.ProstheticOcclusalRimEditingDefaultOpacity
                : Config.ApplicationSettings.ProstheticOcclusalRimEditingInactiveOpacity;
            rim.Tp.Opacity = opacity;

            m_processor.GetAllPartsForInput().Where((tp) => tp.IsUpper == rim.IsUpper)
                .ForEach((tp) => { tp.Opacity = opacity; });
            rim.Editor.IsEnabled = enable;
            var fullEnable = MouseColliderState.Full;
            var outlineEnable = MouseColliderState.Outline;
            rim.Tp.IsMouseCollider = enable ? fullEnable : outlineEnable;
            rim.Editor.SetRimTopOutlineColor(active ? System.Drawing.Color.White : System.Drawing.Color.Gray);
        }

        private bool RimsAreCopies()
        {
            // Any count other than two counts as copies, so no copy is attempted.
            if (m_rims is { Count: 2 } rims)
            {
                var first = rims[0];
                var second = rims[1];
                return first.Editor.IsOppositeFrom(second.Editor); // rims self destruct in case model analysis position data is invalid
            }

            return true;
        }

        /// <summary>
        /// Changes the active occlusal rim jaws according to the <see cref="m_ActiveOcclusalRimJaw"/> value.
        /// It also automatically decides visibilities and opacities for the rims.
        /// </summary>
        /// <param name="copyOppositeRim">Run <see cref="CopyRimFromOpposite" /> when rims are not copies of each other in <see cref="OcclusalRimEditInterface.IsOppositeFrom"/> sense</param>
        /// <returns></returns>
        private bool SwitchActiveOcclusalRimJaws(bool copyOppositeRim)
        {
            if (m_ActiveOcclusalRimJaw == JawType.Both)
            {
                // Only user-driven switches ask; a refusal returns false so the caller reverts the
                // selection.
                if (copyOppositeRim && !RimsAreCopies())
                {
                    // not copies give an option to do so with message box
                    var userOption = DentalConfig.SolverenMessageBox.Show(
                        ConfigBase.Translation["ProstheticOcclusalRimProcessor.CopyRimFromOpposingJawQuestion.Text"],
                        ConfigBase.Translation["ProstheticOcclusalRimProcessor.CopyRimFromOpposingJawQuestion.Caption"],
                        MessageBoxButton.YesNo);
                    if (userOption != MessageBoxResult.Yes)
                    {
                        return false;
                    }

                    CopyRimFromOpposite();

                    if (IsOcclusalRimLinkedToGothicArchTracer && GothicArchTracerPartsWereMovedIndependently())
                    {
                        // link no longer valid
                        UnlinkGothicArchTracerAndRim();
                    }
                }

                // Both mode uses auto hide, shows both rims active and lets only the upper rim be
                // edited, and none during merge preview.
                AutoHide = true;

                m_rims.ForEach(rim =>
                    SetRimActiveState(rim, active: true, enable: rim.IsUpper && !MergePreviewMode));
            }
            else
            {
                AutoHide = false; // for wall angle synch purposes, all rims must be shown once

                // Regression EX - 3696: copy rim height and wall angle from opposite rim in single jaw mode -> then activate both jaws
                wallAngleSlider.Value = ActiveOcclusalRimEditors.Single().WallAngle;
                heightOffsetSlider.Value = -ActiveOcclusalRimEditors.Single().HeightOffset;
                
                // In merge preview every rim looks active but none can be edited.
                m_rims.ForEach((rim) => SetRimActiveState(rim,
                    active: rim.JawType == m_ActiveOcclusalRimJaw || MergePreviewMode,
                    enable: rim.JawType == m_ActiveOcclusalRimJaw && !MergePreviewMode));
            }

            return true;
        }

        public bool AreActiveGothicArchTracerJawsBoth
        {
            // The tracer jaw selection applies immediately by rebuilding the aligner's children;
            // there is no user confirmation.
            get => m_ActiveGothicArchTracerJaw == JawType.Both;
            set
            {
                if (value && m_ActiveGothicArchTracerJaw != JawType.Both)
                {
                    m_ActiveGothicArchTracerJaw = JawType.Both;
                    SwitchActiveGothicArchTracerJaws();
                }
            }
        }

        public bool IsActiveGothicArchTracerJawUpper
        {
            get => m_ActiveGothicArchTracerJaw == JawType.UpperJaw;
            set
            {
                if (value && m_ActiveGothicArchTracerJaw != JawType.UpperJaw)
                {
                    m_ActiveGothicArchTracerJaw = JawType.UpperJaw;
                    SwitchActiveGothicArchTracerJaws();
                }
            }
        }

        public bool IsActiveGothicArchTracerJawLower
        {
            get => m_ActiveGothicArchTracerJaw == JawType.LowerJaw;
            set
            {
                if (value && m_ActiveGothicArchTracerJaw != JawType.LowerJaw)
                {
                    m_ActiveGothicArchTracerJaw = JawType.LowerJaw;
                    SwitchActiveGothicArchTracerJaws();
                }
            }
        }

        /// <summary>
        /// Which tracer side the aligner moves; Both moves the upper and lower parts together.
        /// </summary>
        private JawType m_ActiveGothicArchTracerJaw = JawType.Both;

        private void occlusalRimHeightFactorSlider_ValueChangeCompleted(object sender, RoutedEventArgs e)
        {
            // Empty or NaN values are ignored.
            if (!occlusalRimHeightFactorSlider.Value.HasValue ||
                double.IsNaN(occlusalRimHeightFactorSlider.Value.Value))
            {
                return;
            }

            // The height factor goes to every rim, not only the active ones.
            foreach (var rim in m_rims)
            {
                rim.Editor.HeightFactor = (float) occlusalRimHeightFactorSlider.Value.Value;
            }
        }

        /// <summary>
        /// Starts true; the setter pushes SnapToBottom to every editor before notifying.
        /// </summary>
        private bool _checkBoxAdaptWallAngleChecked = true;
        public bool CheckBoxAdaptWallAngleChecked
        {
            get => _checkBoxAdaptWallAngleChecked;
            set
            {
                if (_checkBoxAdaptWallAngleChecked == value) return;
                m_rims.ForEach((rim) => rim.Editor.SnapToBottom = value);
                _checkBoxAdaptWallAngleChecked = value;
                RaisePropertyChanged(nameof(CheckBoxAdaptWallAngleChecked));
            }
        }

        private bool _mergePreviewMode = false;

        /// <summary>
        /// Turning preview off removes the merged bite template tops and shows rim parts and base
        /// plate tops again. Any change refreshes the button text, controls and part enabling.
        /// </summary>
        private bool MergePreviewMode
        {
            get => _mergePreviewMode;
            set
            {
                if (value == _mergePreviewMode)
                {
                    return;
                }
                
                _mergePreviewMode = value;

                if (!MergePreviewMode)
                {
                    foreach (var mergedBiteTemplateTop in GetBiteTemplateTops(JawType.Both))
                    {
                        mergedBiteTemplateTop.RemovePart();
                    }

                    foreach (var rim in m_rims)
                    {
                        rim.Tp.Visible = true;
                        var basePlate = GetBasePlateTop(rim.IsUpper);
                        if (basePlate != null)
                        {
                            basePlate.Visible = true;
                        }
                    }
                }
                
                RaisePropertyChanged("MergePreviewButtonText");
                UpdateControls();
                UpdatePartsEnabled();
            }
        }

        public string MergePreviewButtonText
        {
            get
            {
                // The button offers the preview outside preview mode and the return to design
                // inside it.
                if (!MergePreviewMode)
                {
                    return ConfigBase.Translation["ProstheticOcclusalRimProcessor.PreviewMergeButton"];
                }

                return ConfigBase.Translation["ProstheticOcclusalRimProcessor.PreviewMergeResumeDesignButton"];
            }
        }

        /// <summary>
        /// Does nothing before the aligner exists. Clears the aligner's children, sets its matrix
        /// from the upper tracer part for Both or Upper and from the lower part otherwise, sets the
        /// rotation centre from metadata or the children, then adds the matching parts and applies
        /// translation and rotation limits.
        /// </summary>
        private void SwitchActiveGothicArchTracerJaws()
        {
            if (m_ArchTracerAligner == null)
            {
                return;
            }

            var gatParts = GothicArchTracerParts();
            if (gatParts.Count > 0)
            {
                m_ArchTracerAligner.ChildObjectRemoveAll();

                // keep this order!

                // adapt transformation matrix to work in GAT xml file matrix system (a weird one, see apply transformation getter)

                Matrix4 adaptedTransformation = getGothicArchTracerMatrixLocalToWorld(useUpper(m_ActiveGothicArchTracerJaw));
                m_ArchTracerAligner.MatrixToWorld = adaptedTransformation;

                // try to get center from meta data, otherwise derive from child objects
                var center = getGothicArchTracerRotationCenterForJaw(m_ActiveGothicArchTracerJaw);
                if (center.HasValue)
                {
                    m_ArchTracerAligner.SetRotationCenter(center.Value);
                }
                else
                {
                    m_ArchTracerAligner.DeriveRotationCenterFromChildObjects();
                }

                foreach (var tp in gatParts)
                {
                    if (m_ActiveGothicArchTracerJaw == JawType.Both || tp.JawType == m_ActiveGothicArchTracerJaw)
                    {
                        m_ArchTracerAligner.ChildObjectAdd(tp, storeBackupData: false);
                    }
                }

                limitGothicArchTracerTranslation();
                limitGothicArchTracerRotation();
            }

            UpdateGothicArchTracerOpacity();
        }

        /// <summary>
        /// Estimates the translation relative to its original location required to keep its original relative orientation to its jaw.
        /// </summary>
        /// <param name="jaw"></param>
        /// <returns>translation in millimeters</returns>
        // ReSharper disable once InconsistentNaming
        private double getGothicArchTracerRelativeTranslationLimit(JawType jaw)
        {   
            // Both resolves to the upper part's metadata; the configured default covers parts
            // without a stored limit.
            var toothPart = getArchTracerToothPart(useUpper(jaw));
            return GothicArchTracerMetaDataService.GetGothicArchTracerRelativeTranslationLimit(toothPart) ??
                   Config.ApplicationSettings.GothicArchTracerRelativeTranslationLimitDefault;
        }

        private double getGothicArchTracerAbsoluteRotationAngleLimit(JawType jaw)
        {
            // The limit is in degrees, from part metadata or the configured default; the caller
            // converts it to radians.
            var toothPart = getArchTracerToothPart(useUpper(jaw));
            return GothicArchTracerMetaDataService.GetGothicArchTracerAbsoluteRotationAngleLimit(toothPart) ??
                   Config.ApplicationSettings.GothicArchTracerAbsoluteRotationAngleLimitDefault;
        }

        private void limitGothicArchTracerTranslation()
        {
            // Only single-side moves are restricted, around the opposite side's rotation centre
            // and with that side's limit, so both sides keep their vertical offset in step.
            if (m_ActiveGothicArchTracerJaw != JawType.Both)
            {
                // adjust translation limit to opposite jaw translation to make sure that vertical height offsets are in sync
                var opposite = m_ActiveGothicArchTracerJaw == JawType.UpperJaw ? JawType.LowerJaw : JawType.UpperJaw;
                float limit = (float) getGothicArchTracerRelativeTranslationLimit(opposite);
                var center = getGothicArchTracerRotationCenterForJaw(opposite).Value;
                m_ArchTracerAligner.ActivateRestrictedTranslation(center, limit);
            }
            else
            {
                m_ArchTracerAligner.DeactivateRestrictedTranslation();
            }
        }

        /// <summary>
        /// The range is plus or minus the limit about axes rotated so z matches the tracer's
        /// occlusal axis, the third row of its matrix. In Both mode the angle between the upper and
        /// lower first rows is taken off one side, chosen by the sign of their cross product along
        /// the occlusal axis. Example: limit 10 degrees and parts 3 degrees apart with a positive
        /// sign give a range of -10 to 7 degrees.
        /// </summary>
        private void limitGothicArchTracerRotation()
        {
            var rotAngle = Conversions.DegToRad(getGothicArchTracerAbsoluteRotationAngleLimit(m_ActiveGothicArchTracerJaw));
            var rotMinAngle = -rotAngle;

            Vec3 archTracerTpOccAxis = getGothicArchTracerMatrixLocalToWorld(useUpper(m_ActiveGothicArchTracerJaw)).GetRow3(2).GetNormalized();
            var rotMatrix = Matrix4.Rotation(Vec3.AxisZ, archTracerTpOccAxis, Vec3.Zero);

            if (m_ActiveGothicArchTracerJaw == JawType.Both)
            {
                // adjust rotation limit based on angle between both gothic arch tracer parts

                var upperMeshX = getGothicArchTracerMatrixLocalToWorld(true).GetRow3(0).GetNormalized();
                var lowerMeshX = getGothicArchTracerMatrixLocalToWorld(false).GetRow3(0).GetNormalized();
                var upperLowerDiffSign = upperMeshX.Cross(lowerMeshX).Dot(archTracerTpOccAxis);
                // Clamping keeps Acos inside its domain when rounding pushes the dot product
                // slightly past 1 or -1.
                var meshAngleDiff = Math.Acos(Math.Clamp(upperMeshX.Dot(lowerMeshX), -1.0, 1.0));

                if (upperLowerDiffSign >= 0)
                {
                    // reduce upper range based on difference between active meshes
                    rotAngle -= meshAngleDiff;
                }
                else
                {
                    // reduce lower range based on difference
                    rotMinAngle += meshAngleDiff;
                }
            }

            m_ArchTracerAligner.ActivateRestrictedRotation(rotMatrix.GetRow3(0), rotMatrix.GetRow3(1), rotMatrix.GetRow3(2),
                (float) rotMinAngle, (float) rotAngle);
        }

        private ToothPart getArchTracerToothPart(bool upper)
        {
            // First tracer part of that side; throws when none exists, so callers need a loaded
            // tracer.
            var toothPart = GothicArchTracerParts().FirstOrDefault((tp) => tp.IsUpper == upper);
            if (toothPart == null)
            {
                throw new InvalidOperationException("no gothic arch tracer parts available");
            }

            return toothPart;
        }

        private void UnlinkGothicArchTracerAndRim()
        {
            // Notifies the user before clearing the link without re-seeding the rims.
            SolverenNotification.Show(ConfigBase.Translation["ProstheticOcclusalRimProcessor.OcclusalRimsUnlinkedNotification.Text"], true);
            SetIsOcclusalRimLinkedToGothicArchTracer(false, false);
        }

        private Matrix4 getGothicArchTracerMatrixLocalToWorld(bool upper)
        {
            var toothPart = getArchTracerToothPart(upper);
            // The stored initial matrix (identity if absent) times the current world matrix.
            var backupMatrix = toothPart.GetMeshData_Matrix4("GothicArchTracerInitialMatrixToWorld").GetValueOrDefault(Matrix4.Identity);
            return backupMatrix * toothPart.MatrixToWorld;
        }

        private void storeGothicArchTracerTransformsBeforeAlignEdit()
        {
            // GAT editor supports upper and lower jaw alignment at same time
            m_GothicArchTracerTransformsBeforeAlignEdit[0] = getGothicArchTracerMatrixLocalToWorld(true);
            m_GothicArchTracerTransformsBeforeAlignEdit[1] = getGothicArchTracerMatrixLocalToWorld(false);
        }

        /// <summary>
        /// Returns null when the part has no stored rotation centre. For a single side the centre
        /// is shifted along z by the rim height offset, upward when the active tracer selection is
        /// Upper and downward otherwise: an offset of 2 gives +2 or -2.
        /// </summary>
        private Vec3? getGothicArchTracerRotationCenterForJaw(JawType jaw)
        {
            var toothPart = getArchTracerToothPart(useUpper(jaw));

            var rotationCenter =
                toothPart.GetMeshData_Point(
                    GothicArchTracerMetaDataService.RotationCenterMetaDataName, true);
            if (rotationCenter == null)
            {
                return default;
            }

            var jawOffset = Vec3.Zero;
            if (jaw != JawType.Both)
            {
                // rotation center in world coordinates is not equal to its occlusal rim center.
                var heightOffset = toothPart
                    .GetMeshData_Double(GothicArchTracerMetaDataService
                        .OcclusalRimHeightOffsetMetaDataName).GetValueOrDefault();
                jawOffset.z = m_ActiveGothicArchTracerJaw == JawType.UpperJaw ? heightOffset : -heightOffset;
            }

            return rotationCenter.Value + jawOffset;
        }

        private bool useUpper(JawType jaw)
        {
            // Both resolves to the upper side.
            return jaw == JawType.UpperJaw || jaw == JawType.Both;
        }

        private void ClearGothicArchTracerPlacementIssueVisualizer()
        {
            m_GothicArchTracerPlacementIssueVisualizer?.Dispose();
            m_GothicArchTracerPlacementIssueVisualizer = null;
        }

        private void SetOcclusalRimsAreLinkedFlag(bool linked)
        {
            // Stored as 1 or 0 on the model analysis mesh so the next start of this control can
            // restore the link.
            GetModelAnalysisMesh().SetMeshData_Int("ProstheticOcclusalRimProcessor_RimsAreLinked", Convert.ToInt32(linked));
        }

        private bool GetOcclusalRimsAreLinkedFlag()
        {
            // An absent value reads as 0, meaning not linked.
            return Convert.ToBoolean(GetModelAnalysisMesh().GetMeshData_Int("ProstheticOcclusalRimProcessor_RimsAreLinked").GetValueOrDefault());
        }

        private void ClearIgnoreFlagForGothicArchTracerPlacementIssues()
        {
            // Writing null removes the value; only its presence marks issues as ignored.
            GetModelAnalysisMesh()?.SetMeshData_Int("IgnoreFlagForGothicArchTracerPlacementIssues", null);
        }

        private void SetIgnoreFlagForGothicArchTracerPlacementIssues()
        {
            GetModelAnalysisMesh()?.SetMeshData_Int("IgnoreFlagForGothicArchTracerPlacementIssues", 1);
        }

        private bool GetIgnoreFlagForGothicArchTracerPlacementIssues()
        {
            var modelAnalysisMesh = GetModelAnalysisMesh();
            if (modelAnalysisMesh == null)
            {
                return false;
            }
            
            // Presence alone counts, whatever number is stored.
            return modelAnalysisMesh.GetMeshData_Int("IgnoreFlagForGothicArchTracerPlacementIssues").HasValue;
        }

        /// <summary>
        /// Displays message box to the user in non preview mode.
        /// </summary>
        /// <param name="previewMode">Determines whether preview mode is active or not</param>
        /// <returns>Returns whether GAT placement issues have been detected (true), found but ignored (false) or not found (false)</returns>
        private bool CheckForGothicArchTracerPlacementHasIssues(bool previewMode)
        {
            var scene = GetScene();
            var jaw = GetJaw();
            if (scene == null || jaw == null)
            {
                return false;
            }

            ClearGothicArchTracerPlacementIssueVisualizer();

            // Nothing is checked without a tracer or after the user chose to accept the issues;
            // rim and tracer edits clear that choice.
            if (!IsGothicArchTracerLoaded || GetIgnoreFlagForGothicArchTracerPlacementIssues())
            {
                return false;
            }
            
            bool issueDetected = false;
            bool minThicknessDiscrepancyDetected = false;
            bool pinOccurenceDiscrepancyDetected = false;
            
            // Checks each side in turn, upper first.
            foreach (var upper in new[] { true, false })
            {
                // regression EX - 3879
                var jawGuideComputationMesh = jaw.AllPartsOfType(ToothPartType.ProstheticGothicArchTracerJawGuideComputationMesh, upper).FirstOrDefault();
                var gatBiteRimSupport = jaw.AllPartsOfType(ToothPartType.ProstheticBiteRimSupport, upper).FirstOrDefault();
                
                // regression EX - 3877
                var gatOpaqueBiteRimSupport = jaw.AllPartsOfType(ToothPartType
                        .ProstheticGothicArchTracerOpaqueBiteTemplateLayer, upper)
                    .FirstOrDefault();
                var occlusalRim = jaw.AllPartsOfType(
                        ToothPartType.ProstheticOcclusalRim, upper)
                    .FirstOrDefault();
                
                // Thickness is taken from the applicable teeth of the other side, or its default.
                var thicknessForGothicArchTracer = IProcessor.GetCombinedParameterForTeethOrDefaultValue(
                    m_processor.ApplicableTeethLowerOrUpper(!upper),
                    (ConstructionParam)634);
            
                var issueDetectedForJaw = m_processor.CheckForGothicArchTracerPlacementHasIssues(
                    jawGuideComputationMesh,
                    gatOpaqueBiteRimSupport,
                    gatBiteRimSupport, 
                    occlusalRim,
                    thicknessForGothicArchTracer,
                    out ViewerObject visualizerForJaw, 
                    out bool minThicknessDiscrepancyDetectedForJaw,
                    out bool pinOccurenceDiscrepancyDetectedForJaw, 
                    AsyncAwaitHelper.WatchDog);

                // Keeps the first side's visualizer with an issue and disposes every other one.
                if (issueDetectedForJaw && m_GothicArchTracerPlacementIssueVisualizer == null)
                {
                    m_GothicArchTracerPlacementIssueVisualizer = visualizerForJaw;
                }
                else
                {
                    visualizerForJaw?.Dispose();
                }

                if (issueDetectedForJaw)
                {
                    // ensure jaw guide and occlusal rim are visible when issue is met (no backup flag handling for visibility necessary)
                    if (minThicknessDiscrepancyDetectedForJaw && jawGuideComputationMesh != null && !jawGuideComputationMesh.Visible)
                    {
                        jawGuideComputationMesh.Visible = true;
                    }

                    if (pinOccurenceDiscrepancyDetectedForJaw && occlusalRim != null &&
                        !occlusalRim.Visible)
                    {
                        occlusalRim.Visible = true;
                    }
                }
                
                // Flags accumulate over both sides so the message lists every kind of issue found.
                minThicknessDiscrepancyDetected |= minThicknessDiscrepancyDetectedForJaw;
                pinOccurenceDiscrepancyDetected |= pinOccurenceDiscrepancyDetectedForJaw;
                issueDetected |= issueDetectedForJaw;             
            }

            if (issueDetected)
            {
                string title = ConfigBase.Translation["GothicArchTracer"];
                var operationName = ConfigBase.Translation.StringFormat("ProstheticOcclusalRimProcessor.GothicArchTracerPlacementIssue.Title", title);
                m_GothicArchTracerPlacementIssueVisualizer.NameShort = operationName;
                var colorDef = Config.ColorParams.GetColorDefinition("GothicArchTracerPlacementIssueVisualizer");
                m_GothicArchTracerPlacementIssueVisualizer.ColorDiffuse = colorDef.TypeColor;
                if (!string.IsNullOrEmpty(colorDef.ColorEmission))
                {
                    m_GothicArchTracerPlacementIssueVisualizer.ColorEmissive = colorDef.TypeColorEmission;
                }
                m_GothicArchTracerPlacementIssueVisualizer.Opacity = colorDef.Opacity;
                
                // draw in front of all other meshes
                m_GothicArchTracerPlacementIssueVisualizer.RenderDepthOffsetInWorldUnits = 0.01f;

                // temporarily lower opacity of rim and gat to make sure all issue locations are visible
                var backupOpacity = new Dictionary<ToothPart, double>();
                // Bite template and tracer parts are dimmed only while the dialog is open and
                // restored right after it.
                if (!previewMode)
                {
                    foreach (var biteTemplateTop in jaw.AllPartsOfType(ToothPartTypeCollection.ProstheticBiteTemplateParts.Join(ToothPartTypeCollection.ProstheticGothicArchTracerParts)))
                    {
                        backupOpacity.Add(biteTemplateTop, biteTemplateTop.Opacity);
                        biteTemplateTop.Opacity = Config.ApplicationSettings.ProstheticOcclusalRimEditingOpacityForAllObjectsDuringIssueVisualizationDialog;
                    }
                }

                m_GothicArchTracerPlacementIssueVisualizer.IsAddedToViewer = true;
                
                if (!previewMode)
                {
                    m_GothicArchTracerPlacementIssueVisualizer.ZoomToObject();
                }
                    
                scene.EnforceDrawNow();

                var messageKeys = new List<string>();
                if (minThicknessDiscrepancyDetected)
                {
                    messageKeys.Add("ProstheticOcclusalRimProcessor.GothicArchTracerPlacementIssue.IssueMinThickness");
                }

                if (pinOccurenceDiscrepancyDetected)
                {
                    messageKeys.Add("ProstheticOcclusalRimProcessor.GothicArchTracerPlacementIssue.IssuePins");
                }
                
                string issueText = string.Join(Environment.NewLine, messageKeys.Select(e => ConfigBase.Translation[e]));
                var currentState =
                    ConfigBase.Translation.StringFormat("ProstheticOcclusalRimProcessor.GothicArchTracerPlacementIssue.Description", issueText);

                // Preview mode only notifies and reports the issue, without zooming or the dialog.
                if (previewMode)
                {
                    SolverenNotification.Show(currentState, operationName, "Warning.Icon", true);
                    return true;
                }
                
                var options = new List<MultiMessageBoxItemData>
                {
                    new MultiMessageBoxItemData(
                        caption: ConfigBase.Translation["ProstheticOcclusalRimProcessor.GothicArchTracerPlacementIssue.OptionAccept"],
                        description: ConfigBase.Translation["ProstheticOcclusalRimProcessor.GothicArchTracerPlacementIssue.OptionAccept.Description"],
                        icon: (ImageSource)ConfigBase.Icon["AcceptIcon"]),
                    new MultiMessageBoxItemData(
                        caption: ConfigBase.Translation[
                            "ProstheticOcclusalRimProcessor.GothicArchTracerPlacementIssue.OptionCorrect"],
                        description: ConfigBase.Translation[
                            "ProstheticOcclusalRimProcessor.GothicArchTracerPlacementIssue.OptionCorrect.Description"],
                        icon: (ImageSource)ConfigBase.Icon["Cancel.Icon"])
                    {
                        IsCancel = true
                    },
                };
                var messageBoxUserOption = MultiMessageBox.Show(operationName
                    , currentState, null, options
                    , null
                    , MessageBoxImage.Warning
                    , new MultiMessageBox.AdditionalOptions()
                    {
                        UseMultiMessageBoxMovable = true,
                    });

                // restore backup opacities
                foreach (var backup in backupOpacity)
                {
                    backup.Key.Opacity = backup.Value;
                }

                switch (messageBoxUserOption)
                {
                    // 0 Accept, 1 Correct
                    case 0:
                        // Accepting stores the ignore decision so later checks skip until the next
                        // edit clears it.
                        SetIgnoreFlagForGothicArchTracerPlacementIssues();
                        return false;
                    case 1:
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Entering preview runs a merge first and stays out of preview when it fails; leaving only
        /// clears the mode, which removes the merged tops.
        /// </summary>
        private async void PreviewMergeButton_Click(object sender, RoutedEventArgs e)
        {
            var merge = !MergePreviewMode;
            if (merge)
            {
                if (!await PreviewMerge())
                {
                    return;
                }
            }

            MergePreviewMode = merge;
        }

        /// <summary>
        /// Runs the merge with inline progress: the tabs, smoothing slider and undo control are
        /// disabled, the helper panel is shown and every visible edit interface is hidden. The
        /// finally block restores the helper settings and shows those editors again.
        /// </summary>
        private async Task<bool> PreviewMerge()
        {
            AsyncAwaitHelper.AsyncSettings.ShowBusyControlWhileRunning = false;
            AsyncAwaitHelper.HelperControl = asyncHelperControl;
            AsyncAwaitHelper.DisableTheseControlsWhileRunning =
                new List<FrameworkElement>() {tabControl, smoothingWeightSlider, undoRedoControlOcclusalRim};
            AsyncAwaitHelper.ShowTheseControlsWhileRunning =
                new List<FrameworkElement>() {asyncHelperControlPanel};

            var hiddenEditors = GetScene().ViewerObjects
                .Where((vo) => vo is BasicEditInterface ei && ei.Visible).Cast<BasicEditInterface>().ToList();
            try
            {
                // The result is not used here; in preview a found issue only produces a
                // notification and the merge still runs.
                CheckForGothicArchTracerPlacementHasIssues(previewMode: true);
                
                // Occlusal Rims and Bite Template parts must not be visible when merging. Otherwise the plate is not well-formed.
                hiddenEditors.ForEach((ei) => ei.Visible = false);
                
                return await MergeOcclusalRims(m_rims);
            }
            finally
            {
                AsyncAwaitHelper.DisableTheseControlsWhileRunning = new List<FrameworkElement>();
                AsyncAwaitHelper.AsyncSettings.ShowBusyControlWhileRunning = true;
                AsyncAwaitHelper.ShowTheseControlsWhileRunning = new List<FrameworkElement>();
                hiddenEditors.ForEach((ei) => ei.Visible = true);
            }
        }
    }
}
