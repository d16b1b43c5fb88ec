/*
 * Runs the bone reduction profile step of implant planning as a WPF control around an embedded
 * ReductionProfileControl and a BoneReductionProfileProcessor. PrepareControlActionAsync
 * initialises the embedded control: it clones the current per-jaw masks from
 * Jaw.ImplantPlanningData as backups and hooks the event handlers. It then records whether the
 * user opted into reduction and runs collision detection for the jaw being edited. While the step
 * is open, applied reductions are written back to ImplantPlanningData and jaw switches reload
 * masks, visibilities and offsets. AcceptAsync finalises, while RejectAsync either reverts the
 * decision inside the wizard or restores the backups. Both end in ShutDownImplantProcessorControl,
 * which unhooks the same handlers that initialisation added.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DentalConfig;
using DentalData;
using DentalData.ImplantPlanning;
using DentalHelperLib;
using DentalProcessorControls.ImplantPlanning;
using DentalProcessors;

namespace DentalProcessorControls
{
    public partial class BoneReductionProfileProcessorControl : ImplantPlanningProcessorControlBase
    {
        /// <summary>
        /// Any change to this property runs PropertyChangedCallback, which relabels the wizard's
        /// next button; true shows the skip key.
        /// </summary>
        public static readonly DependencyProperty ShowEmbeddedNextStepControlProperty =
            DependencyProperty.Register(nameof(ShowEmbeddedNextStepControl), typeof(bool),
                typeof(BoneReductionProfileProcessorControl),
                new PropertyMetadata(PropertyChangedCallback));

        /// <summary>
        /// Assigned through the Processor setter, whose explicit cast throws InvalidCastException
        /// for any other processor type.
        /// </summary>
        private BoneReductionProfileProcessor m_processor;

        public override IProcessor Processor
        {
            get => m_processor;
            set => m_processor = (BoneReductionProfileProcessor)value;
        }

        /// <summary>
        /// Read straight from the processor, so it throws if no processor has been assigned yet.
        /// </summary>
        public bool UserDecidedToDoBoneReduction => m_processor.UserDecidedToDoBoneReduction;

        /// <summary>
        /// Deep clones of the lower jaw masks taken at initialisation and put back by RejectAsync;
        /// left null when the planning data held no list, in which case RejectAsync leaves that
        /// jaw's masks as they are.
        /// </summary>
        private ReadOnlyCollection<BoneReductionMask> _lowerJawProfileBackup;

        private ReadOnlyCollection<BoneReductionMask> _upperJawProfileBackup;

        private UndoRedoControlInformation undoRedoControlInformation => m_processor.ProfileController.m_maskUndoRedoControlInformation;

        public override ToothPartTypeCollection DefaultVisibleToothParts =>
            new ToothPartTypeCollection
            {
                ToothPartType.MaxillaJoinedIgnoredParts,
                ToothPartType.MandibulaJoinedIgnoredParts,
                ToothPartType.MaxillaVestibularNerveCanal,
                ToothPartType.MandibulaVestibularNerveCanal,
                ToothPartType.NasalSeptum
            };

        /// <summary>
        /// Built as the complement of DefaultVisibleToothParts, so adding a type to the visible
        /// list removes it from this one.
        /// </summary>
        public override ToothPartTypeCollection DefaultInvisibleToothParts
        {
            get
            {
                var collection = new ToothPartTypeCollection();
                collection.AddRange(ToothPartTypeCollection.All.Minus(DefaultVisibleToothParts));
                return collection;
            }
        }

        /// <summary>
        /// NasalSeptum is visible by default but has no entry here.
        /// </summary>
        public override Dictionary<ToothPartType, double> DefaultOpacitiesToothParts =>
            new Dictionary<ToothPartType, double>
            {
                { ToothPartType.MaxillaJoinedIgnoredParts, 0.8 },
                { ToothPartType.MandibulaJoinedIgnoredParts, 0.8 },
                { ToothPartType.MandibulaVestibularNerveCanal, 0.4 },
                { ToothPartType.MaxillaVestibularNerveCanal, 0.4 }
            };

        public override List<System.Type> DefaultVisibleViewerObjects => new List<System.Type>();

        public override List<System.Type> DefaultInvisibleViewerObjects => new List<System.Type>
        {
            typeof(DicomScan), typeof(DentalBaseDotNet.SplineCurveDrawingInterface),
            typeof(DentalBaseDotNet.TextObject)
        };

        public bool ShowEmbeddedNextStepControl
        {
            get => (bool)GetValue(ShowEmbeddedNextStepControlProperty);
            set => SetValue(ShowEmbeddedNextStepControlProperty, value);
        }

        /// <summary>
        /// When ReductionProfileControl is null the comparison is false, so the lower jaw is the
        /// fallback.
        /// </summary>
        private bool IsCurrentJawUpper => ReductionProfileControl?.CurrentJawForBoneReduction == ReductionProfileControl.JawToWorkOn.Upper;

        /// <summary>
        /// Saving the scene is only allowed while no processor is attached.
        /// </summary>
        public override bool AllowSaveSceneInCurrentState => Processor == null;

        public BoneReductionProfileProcessorControl()
        {
            InitializeComponent();
            // Lets the XAML bind to this control's own properties such as
            // ShowEmbeddedNextStepControl.
            DataContext = this;
        }

        /// <summary>
        /// PrepareControlActionAsync calls this, and ReattachExistingProcessorAsync reaches it
        /// again through that method, so every handler below is removed before it is added to avoid
        /// double subscriptions.
        /// </summary>
        public void InitialiseReductionProfileControl()
        {
            // Both jaws are detected from the MaxillaJoinedIgnoredParts list alone.
            var mixedPartsList = GetJaw().AllPartsOfType(ToothPartType.MaxillaJoinedIgnoredParts);
            var lowerExists = mixedPartsList.Any(p => p.IsLower == true);
            var upperExists = mixedPartsList.Any(p => p.IsUpper == true);
            // Example: a lower part but no upper part gives OnlyLower, both give UpperAndLower,
            // and neither gives Unknown.
            JawType defaultJaw = lowerExists ? (upperExists ? JawType.UpperAndLower : JawType.OnlyLower) :
                upperExists ? JawType.OnlyUpper : JawType.Unknown;

            // Each mask is cloned so later edits to the live masks cannot change the backup.
            if (Jaw.ImplantPlanningData.LowerJawBoneReductionMasks != null)
                _lowerJawProfileBackup = new ReadOnlyCollection<BoneReductionMask>(Jaw.ImplantPlanningData.LowerJawBoneReductionMasks.Select(x => x.Clone() as BoneReductionMask).ToList());
            if (Jaw.ImplantPlanningData.UpperJawBoneReductionMasks != null)
                _upperJawProfileBackup = new ReadOnlyCollection<BoneReductionMask>(Jaw.ImplantPlanningData.UpperJawBoneReductionMasks.Select(x => x.Clone() as BoneReductionMask).ToList());

            // The control must be initialised before UpdateOnJawChange, which reads its current
            // jaw and its ReductionProfileController.
            ReductionProfileControl.Initialise(m_processor, defaultJaw);
            UpdateOnJawChange();

            ReductionProfileControl.ReductionAppliedOrReverted -= BoneReductionProfileControlReductionAppliedOrReverted;
            ReductionProfileControl.ReductionAppliedOrReverted += BoneReductionProfileControlReductionAppliedOrReverted;
            
            ReductionProfileControl.JawChanged -= ReductionProfileControl_JawChanged;
            ReductionProfileControl.JawChanged += ReductionProfileControl_JawChanged;
            
            ReductionProfileControl.MaskCubePlacemenStartStop -= ReductionProfileControlOnMaskCubePlacemenStartStop;
            ReductionProfileControl.MaskCubePlacemenStartStop += ReductionProfileControlOnMaskCubePlacemenStartStop;

            ReductionProfileControl.ReductionProfileController.AnythingChangedThatRequiresRecalculation -= RunCollisionDetectionOnChanges;
            ReductionProfileControl.ReductionProfileController.AnythingChangedThatRequiresRecalculation += RunCollisionDetectionOnChanges;
            EmbeddedNextStepControl.UseControlButtonClick -= EmbeddedNextStepControlOnUseControlButtonClick;
            EmbeddedNextStepControl.UseControlButtonClick += EmbeddedNextStepControlOnUseControlButtonClick;
        }

        private void LoadMasksFromImplantPlanningData()
        {
            // A null list is replaced by an empty collection, so LoadMasks always gets two
            // collections.
            var lower = Jaw.ImplantPlanningData.LowerJawBoneReductionMasks ??
                        ReadOnlyCollection<BoneReductionMask>.Empty;
            var upper = Jaw.ImplantPlanningData.UpperJawBoneReductionMasks ??
                        ReadOnlyCollection<BoneReductionMask>.Empty;
            ReductionProfileControl.LoadMasks(lower, upper, true);
        }

        /// <summary>
        /// Overwrites both jaws' masks with the backup masks held in each jaw's profile data; a jaw
        /// without profile data is stored as an empty collection, not left untouched.
        /// </summary>
        internal void SaveMasksToImplantPlanningData()
        {
            Jaw.ImplantPlanningData.LowerJawBoneReductionMasks =
                ReductionProfileControl.LowerJawBoneReductionProfileJawData?.BackupBoneReductionMasks ?? ReadOnlyCollection<BoneReductionMask>.Empty;
            Jaw.ImplantPlanningData.UpperJawBoneReductionMasks =
                ReductionProfileControl.UpperJawBoneReductionProfileJawData?.BackupBoneReductionMasks ?? ReadOnlyCollection<BoneReductionMask>.Empty;
        }

        private void ClearMasksFromImplantPlanningData()
        {
            Jaw.ImplantPlanningData.LowerJawBoneReductionMasks = ReadOnlyCollection<BoneReductionMask>.Empty;
            Jaw.ImplantPlanningData.UpperJawBoneReductionMasks = ReadOnlyCollection<BoneReductionMask>.Empty;
        }

        /// <summary>
        /// Steps run in order: the next-step panel is shown, base preparation runs, the embedded
        /// control is initialised, the view preset is loaded, the reduction decision is recorded,
        /// collision state is prepared, and finally detection runs.
        /// </summary>
        public override Task PrepareControlActionAsync()
        {
            ShowEmbeddedNextStepControl = true;
            base.PrepareControlAction();
            (DentalCADWindow as DentalCADWindow)?.ShowGroupSelector();
            InitialiseReductionProfileControl();
            ImplantPlanningProcessorBase.SetImplantPlanningViewUserArrangementsFromFile(Processor.ProcessorName, ImplantPlanningVisualizationPreset.BoneReductionProfilePreset);
            var planningData = Jaw.ImplantPlanningData;
            // Inside the wizard the user counts as having chosen reduction only if either jaw
            // already has masks; outside it the choice is always true.
            // SetUserDecidedToDoBoneSegmentation then hides the next-step panel whenever the
            // choice is true, overriding the earlier assignment.
            SetUserDecidedToDoBoneSegmentation(IsInsideWizard
                ? (planningData.LowerJawBoneReductionMasks?.Any() == true || planningData.UpperJawBoneReductionMasks?.Any() == true)
                : true);
            // The accepted-collision backup is stored before the loop changes the
            // accepted-collision value of each ImplantPlanningToothPart risk structure.
            m_processor.CollisionDetection.StoreAcceptedCollisionsBackup(GetJaw());
            foreach (var rs in m_processor.GetRiskStructures().OfType<ImplantPlanningToothPart>())
            {
                CollisionDetectionService.ApplyAcceptedCollisionValue(rs, false, true);
            }
            m_processor.RunCollisionDetection(IsCurrentJawUpper);

            return Task.CompletedTask;
        }
        /// <summary>
        /// Resets the processor's use count to zero, refreshes its teeth and cache from the current
        /// jaw, prepares the step anew, and then clears both skipped flags.
        /// </summary>
        public override async Task ReattachExistingProcessorAsync(IProcessor processor)
        {
            await base.ReattachExistingProcessorAsync(processor);
            DicomObject.SetProcessorUseCount(m_processor.GetType(), 0);
            m_processor.Teeth = GetJaw().Teeth;
            m_processor.ApplicableTeethFlushCache();
            await PrepareControlActionAsync();
            ResetSkippedDefinitionInfo();
        }

        private void ResetSkippedDefinitionInfo()
        {
            var planningData = GetJaw()?.ImplantPlanningData;
            if (planningData != null)
            {
                planningData.UpperJawBoneReductionWasSkippedByUser = false;
                planningData.LowerJawBoneReductionWasSkippedByUser = false;
            }
        }

        /// <summary>
        /// Jaw presence is read from MaxillaJoinedIgnoredParts and reduction presence from
        /// MandibulaJoinedIgnoredParts. Example: an upper maxilla part with no upper mandibula part
        /// sets UpperJawBoneReductionWasSkippedByUser. This method only ever sets flags to true;
        /// ResetSkippedDefinitionInfo clears them.
        /// </summary>
        private void SetSkippedDefinitionInfo()
        {
            var jaw = GetJaw();
            if (jaw == null || jaw.ImplantPlanningData == null)
                return;

            var maxillaMixedParts = GetJaw().AllPartsOfType(ToothPartType.MaxillaJoinedIgnoredParts);
            var mandibulaMixedParts = GetJaw().AllPartsOfType(ToothPartType.MandibulaJoinedIgnoredParts);

            var upperExists = maxillaMixedParts.Any(p => p.IsUpper == true);
            var lowerExists = maxillaMixedParts.Any(p => p.IsLower == true);
            var upperJawHasBoneReduction = mandibulaMixedParts.Any(p => p.IsUpper == true);
            var lowerJawHasBoneReduction = mandibulaMixedParts.Any(p => p.IsLower == true);

            if (upperExists && !upperJawHasBoneReduction)
            {
                jaw.ImplantPlanningData.UpperJawBoneReductionWasSkippedByUser = true;
            }
            if (lowerExists && !lowerJawHasBoneReduction)
            {
                jaw.ImplantPlanningData.LowerJawBoneReductionWasSkippedByUser = true;
            }
        }

        /// <summary>
        /// Two confirmation boxes can stop acceptance before the base class is asked. After base
        /// acceptance succeeds, skipped flags are set, the processor finalises, and the control
        /// shuts down.
        /// </summary>
        public override async Task<bool> AcceptAsync()
        {
            if (UserDecidedToDoBoneReduction && ReductionProfileControl.HaveReductionMasksChangedSinceBackup())
            {
                var choices = new List<MultiMessageBoxItemData>();
                choices.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Ok"],
                    ConfigBase.Translation["DentalProcessors.BoneReductionProcessor.UnsavedChanges.Ok"],
                    (System.Windows.Media.ImageSource)ConfigBase.Icon["Ok.Icon"]));
                choices.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Cancel"],
                    ConfigBase.Translation["DentalProcessors.BoneReductionProcessor.UnsavedChanges.Cancel"],
                    (System.Windows.Media.ImageSource)ConfigBase.Icon["Cancel.Icon"]));

                // Index 1 is the Cancel choice added second; picking it keeps the step open with
                // the unsaved mask changes.
                if (MultiMessageBoxMoveable.Show(ConfigBase.Translation["DentalProcessors.BoneReductionProcessor.UnsavedChanges.Title"],
                    ConfigBase.Translation["DentalProcessors.BoneReductionProcessor.UnsavedChanges.Text"], choices) == 1)
                {
                    return false;
                }
            }

            if (ImplantPlanningHelper.AreRiskStructuresForBoneReductionMissing(Jaw))
            {
                var choices = new List<MultiMessageBoxItemData>();
                choices.Add(new MultiMessageBoxItemData(ConfigBase.Translation["DentalProcessors.BoneReductionProcessor.CheckRiskStructuresSafetyDistance.MessageBoxOk"],
                    ConfigBase.Translation["DentalProcessors.BoneReductionProcessor.CheckRiskStructuresSafetyDistance.MessageBoxOk.Description"],
                    (System.Windows.Media.ImageSource)ConfigBase.Icon["Ok.Icon"]));
                choices.Add(new MultiMessageBoxItemData(ConfigBase.Translation["DentalProcessors.BoneReductionProcessor.CheckRiskStructuresSafetyDistance.MessageBoxCancel"],
                    ConfigBase.Translation["DentalProcessors.BoneReductionProcessor.CheckRiskStructuresSafetyDistance.MessageBoxCancel.Description"],
                    (System.Windows.Media.ImageSource)ConfigBase.Icon["Cancel.Icon"]));
                
                // Here only index 0, the first choice added, lets acceptance continue; any other
                // result returns false.
                if (MultiMessageBoxMoveable.Show(ConfigBase.Translation["DentalProcessors.BoneReductionProcessor.CheckRiskStructuresSafetyDistance.MessageBoxTitle"],
                    ConfigBase.Translation["DentalProcessors.BoneReductionProcessor.CheckRiskStructuresSafetyDistance.MessageBoxTitle.Description"], choices, MessageBoxImage.Warning) != 0)
                {
                    return false;
                }
            }

            // When base acceptance fails, the skipped flags are not set and the processor is not
            // finalised.
            if (!await base.AcceptAsync())
                return false;
            
            SetSkippedDefinitionInfo();

            Processor.FinalizeAction();
            ShutDownImplantProcessorControl();
            return true;
        }

        /// <summary>
        /// Inside the wizard with reduction chosen, rejecting never leaves the step. It returns
        /// false and at most resets the step to the undecided state with the next-step panel shown.
        /// Otherwise the mask backups are restored, the base rejects, and the control shuts down
        /// with true.
        /// </summary>
        public override async Task<bool> RejectAsync()
        {
            if (IsInsideWizard && UserDecidedToDoBoneReduction)
            {
                // && binds tighter than ||, so AskForReject is only shown when masks or mandibula
                // joined parts exist; with neither, the reset happens without asking.
                if (!ReductionProfileControl.HasReductionMasks && !GetJaw().AllPartsOfType(ToothPartType.MandibulaJoinedIgnoredParts).Any() || AskForReject())
                {
                    GetJaw().RemoveParts(new ToothPartTypeCollection { ToothPartType.MandibulaJoinedIgnoredParts });
                    ReductionProfileControl.RemoveAllMasks();
                    ShowEmbeddedNextStepControl = true;
                    ClearMasksFromImplantPlanningData();
                    UpdateToothPartVisibilities();
                    m_processor.UserDecidedToDoBoneReduction = false;
                }

                return false;
            }
            else
            {
                if (_lowerJawProfileBackup != null)
                    Jaw.ImplantPlanningData.LowerJawBoneReductionMasks = _lowerJawProfileBackup;
                if (_upperJawProfileBackup != null)
                    Jaw.ImplantPlanningData.UpperJawBoneReductionMasks = _upperJawProfileBackup;

                await base.RejectAsync();
                ShutDownImplantProcessorControl();
                return true;
            }
        }

        /// <summary>
        /// Removes exactly the handlers added in InitialiseReductionProfileControl, then cleans up
        /// the embedded control and base state. It restores visibility and transparency flags and
        /// refreshes nerve and sinus collisions for the jaw and scene.
        /// </summary>
        protected override void ShutDownImplantProcessorControl()
        {
            ReductionProfileControl.ReductionAppliedOrReverted -= BoneReductionProfileControlReductionAppliedOrReverted;
            ReductionProfileControl.JawChanged -= ReductionProfileControl_JawChanged;
            ReductionProfileControl.MaskCubePlacemenStartStop -= ReductionProfileControlOnMaskCubePlacemenStartStop;
            ReductionProfileControl.ReductionProfileController.AnythingChangedThatRequiresRecalculation -= RunCollisionDetectionOnChanges;
            EmbeddedNextStepControl.UseControlButtonClick -= EmbeddedNextStepControlOnUseControlButtonClick;
            ReductionProfileControl.CleanupBoneReductionProfileControl();
            base.ShutDownImplantProcessorControl();
            RestoreVisibilityFlags();
            RestoreTransparencyAndMouseColliderFlag();

            m_processor.CollisionDetection.RestoreKeepsOriginalColorEvenOnCollisionBackup();
            m_processor.CollisionDetection.UpdateNerveAndInvasivePartsCollisions(GetJaw(), GetScene());
            m_processor.CollisionDetection.UpdateSinusSegmentationAndInvasivePartsCollisions(GetJaw(), GetScene());
        }

        /// <summary>
        /// Keeps the processor's decision and the next-step panel opposite to each other: choosing
        /// reduction hides the panel.
        /// </summary>
        private void SetUserDecidedToDoBoneSegmentation(bool b)
        {
            m_processor.UserDecidedToDoBoneReduction = b;
            ShowEmbeddedNextStepControl = !b;
        }

        private static void UpdateNextLabel(BoneReductionProfileProcessorControl control, bool showSkipButton)
        {
            // A null key returns the next button to its uncustomised label.
            control.WizardNextLabelIsCustomizedWithKey = showSkipButton ? "DentalProcessors.BoneReductionProcessor.ButtonSkip" : null;
        }

        /// <summary>
        /// All base mesh parts are hidden first. Then only the first MandibulaJoinedIgnoredParts
        /// part on the current jaw is shown, or, if there is none, the first
        /// MaxillaJoinedIgnoredParts part on that jaw.
        /// </summary>
        private void UpdateToothPartVisibilities()
        {
            Jaw.AllPartsOfTypes(ToothPartTypeCollection.BaseMeshPartTypesForBoneSupportedSurgicalGuides).ForEach(p => { p.Visible = false; });

            ToothPart visiblePart = Jaw.AllPartsOfType(ToothPartType.MaxillaJoinedIgnoredParts)
                .FirstOrDefault(p => p.IsUpper == IsCurrentJawUpper);
            ToothPart visibleMixedPart = Jaw.AllPartsOfType(ToothPartType.MandibulaJoinedIgnoredParts)
                .FirstOrDefault(p => p.IsUpper == IsCurrentJawUpper);

            if (visibleMixedPart != null)
            {
                visibleMixedPart.Visible = true;
            }
            else
            {
                if (visiblePart != null)
                    visiblePart.Visible = true;
            }
        }

        /// <summary>
        /// Visibilities are refreshed on both apply and revert. Only an apply saves the masks to
        /// the planning data and sets the current jaw's mandibula joined parts to opacity 0.8.
        /// </summary>
        private void BoneReductionProfileControlReductionAppliedOrReverted(bool applied)
        {
            UpdateToothPartVisibilities();
            if (applied)
            {
                SaveMasksToImplantPlanningData();
                Jaw
                    .AllPartsOfType(new ToothPartTypeCollection { ToothPartType.MandibulaJoinedIgnoredParts }, IsCurrentJawUpper)
                    .ForEach(tp => tp.Opacity = 0.8);
            }
        }
        
        private void ReductionProfileControl_JawChanged()
        {
            UpdateOnJawChange();
        }

        /// <summary>
        /// Reloads the masks from the planning data for the newly selected jaw. It sets mirrored
        /// mask offsets, (-10, 1.5) for upper and (-1.5, 10) for lower. Blocking parts stay visible
        /// only on the current jaw or when they belong to both jaws, and collision detection is run
        /// again.
        /// </summary>
        private void UpdateOnJawChange()
        {
            UpdateToothPartVisibilities();
            LoadMasksFromImplantPlanningData();
            if (IsCurrentJawUpper)
                ReductionProfileControl.ReductionProfileController.SetReductionMaskOffsets(-10, 1.5f);
            else
                ReductionProfileControl.ReductionProfileController.SetReductionMaskOffsets(-1.5f, 10f);
            Jaw.AllPartsOfTypes(ToothPartTypeCollection.BlockingPartsForBoneReduction).ForEach(p => { p.Visible = p.IsUpper == IsCurrentJawUpper || p.JawType == JawType.UpperAndLower; });
            RunCollisionDetectionOnChanges();
        }

        /// <summary>
        /// Static because dependency property metadata requires it; d is always an instance of this
        /// control, the only registered owner.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            BoneReductionProfileProcessorControl control = (BoneReductionProfileProcessorControl)d;
            UpdateNextLabel(control, control.ShowEmbeddedNextStepControl);
        }

        /// <summary>
        /// The property callback fires only on a value change, so the label is also synced on load
        /// for a value that never changed.
        /// </summary>
        private void BoneReductionProfileProcessorControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateNextLabel(this, ShowEmbeddedNextStepControl);
        }

        /// <summary>
        /// Choosing to use the reduction step records the decision, hides the next-step panel, and
        /// enables rejecting so the choice can be undone.
        /// </summary>
        private void EmbeddedNextStepControlOnUseControlButtonClick(object sender, RoutedEventArgs e)
        {
            SetUserDecidedToDoBoneSegmentation(true);
            RejectEnabled = true;
        }

        private void ReductionProfileControlOnMaskCubePlacemenStartStop(bool start)
        {
            // Accept stays disabled while a mask cube is being placed and is enabled again when
            // placement stops.
            AcceptEnabled = !start;
        }

        /// <summary>
        /// Runs the processor's collision detection for whichever jaw is current. It is hooked to
        /// the controller's recalculation event and is also called after each jaw change.
        /// </summary>
        private void RunCollisionDetectionOnChanges()
        {
            m_processor.RunCollisionDetection(IsCurrentJawUpper);
        }
    }
}
