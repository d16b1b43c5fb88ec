using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessorControls.AdjustingOcclusions;
using DentalProcessors;

namespace DentalProcessorControls
{
	/// <summary>
	/// The freeform step: free and anatomic deforming of the parts to modify, the adaptation panel, attachments, the
	/// selection brush and the gingiva/surgical guide options. This part holds what the other parts use and no fragment
	/// declares: the processor wiring (the viewer and part handlers that Dispose takes off again), the tab change, the
	/// attachment state, the brush helpers, the mode flags and the interface members.
	/// </summary>
	public partial class FreeformProcessorControl
	{
		private bool _contentLoaded;

		// The feature labels the anatomic hold toggles keep fixed during a deform.
		private FeatureLabel HoldFeatures = FeatureLabel.None;

		private OcclusionsSelectionWithBrush _SelectionWithBrush;

		// The basal (gingiva) adaptation of the adapt mode.
		internal Expander basalExpander;

		// The parts of the adapted merged prostheses that the last warp changed and saved.
		private List<ToothPart> ChangedSavedProstheticParts = new List<ToothPart>();

		// Lines the export writes into its summary.
		private List<string> WriterTexts = new List<string>();

		// Set by the surgical guide adaptation tab: whether (and onto which guide) intersecting areas of stacked guides are cut.
		public bool SurgicalGuideCutIntersectingAreasBetweenStackedGuidesRequested { get; set; }

		public int SurgicalGuideIntersectingAreasSelectedCutTarget { get; set; }

		// Whether the step runs the surgical guide output (false once the guide's prosthetics were left in the bone).
		private bool DoSurgicalGuide { get; set; } = true;

		// Only the requirements are simulated, nothing is changed.
		public bool SimulationOnlyMode { get; set; }

		// The adaptation is run automatically again after the minimum thickness special handling changed the parts.
		public bool FreeformAutoAdjust { get; set; }

		public bool IsAutoHideViewObstructionsEnabled { get; set; }

		public AdjustingOcclusionsViewModel AdjustingOcclusionsViewModel => _adjustingOcclusionsViewModel;

		private IAdjustingApproximalService _adjustingApproximalService => AdjustingOcclusionsServices?.ApproximalService;

		private IOcclusalOcclusionService _occlusalOcclusionService => AdjustingOcclusionsServices?.OcclusalService;

		private IBasalOcclusionService BasalOcclusionService => AdjustingOcclusionsServices?.BasalService;

		private List<ToothPart> BrushModifiedParts => m_brushModifiedParts;

		private bool AllowPaintAndPull => _allowPaintAndPull;

		private bool IsBasicPaintAndPullEditingMode => _IsBasicPaintAndPullEditingMode;

		// Paint and pull works in the custom expander of the anatomic tab.
		private bool IsPaintAndPullMode => AllowPaintAndPull && expanderCustom != null && expanderCustom.IsExpanded;

		// The brush can mark regions in the free tab only for the deformable processors, in the anatomic tab for the others.
		private bool DeformableFreeformAllowBrushMarking => m_processor is FreeformBiteSplintProcessor;

		private bool AnatomicFreeformAllowBrushMarking => btnEnableBrush != null && btnEnableBrush.Visibility == Visibility.Visible;

		// Processors whose parts have no tooth parts to choose: the presets offer cusp tips and the entire part only.
		private bool HasAnatomicFreeformBrushPresetOnlyTwoOptions => m_processor is FreeformVirtualWaxUpBaseProcessor || m_processor is FaceModelProcessor;

		private bool IsFreeformBrushMaxDistanceSliderApplicable => freeformBrushMaxDistance != null && freeformBrushMaxDistance.Visibility == Visibility.Visible;

		private bool IsSurgicalGuideFreeformMergedProcessor => m_processor is SurgicalGuideFreeformMergedProcessor;

		private bool IsFreeformMergedProcessorOrFreeformProcessorThatWritesPartsOnDiscOnAccept => m_processor is FreeformMergedProcessor || m_processor is FreeformAnatomicToothProcessor;

		private bool ShouldCreateAnatomicSplitCrownMinThickness => sldAnatomicSplitCrownMinThickness != null && sldAnatomicSplitCrownMinThickness.Value > 0;

		public bool IsActiveDistanceToAntagonists => DistanceToAntagonists.LastCheckBoxDistanceToAntagonists;

		public IFreeformProcessor IFreeformProcessor => m_processor;

		public object AdaptAllButtonPanel => tabItemAnatomic != null && tabItemAnatomic.IsSelected ? buttonAdaptAllAnatomicPanel : buttonAdaptAllFreePanel;

		private bool AttachmentThreadIsStillWorking => attachmentAddRemoveThread != null && attachmentAddRemoveThread.IsAlive;

		private bool AttachmentLoadFromFileButtonActive => m_AttachmentLoadFromFileButtonCI != null && comboBox1 != null && comboBox1.SelectedItem == m_AttachmentLoadFromFileButtonCI;

		private ToothPart CurrentAttachment
		{
			get => _CurrentAttachment;
			set => _CurrentAttachment = value;
		}

		public override IProcessor Processor
		{
			get => base.Processor;
			set
			{
				base.Processor = value;
				m_processor = value as FreeformProcessor;
			}
		}

		#region Load

		public void InitializeComponent()
		{
			if (_contentLoaded)
				return;
			_contentLoaded = true;
			Application.LoadComponent(this, new Uri("/DentalProcessorControls;component/src/freeformprocessorcontrol.xaml", UriKind.Relative));
			// The named elements are declared in FreeformProcessorControl.xaml.cs; they are taken from the loaded markup by name.
			foreach (var field in typeof(FreeformProcessorControl).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
			{
				if (field.IsAssembly && FindName(field.Name) is object element && field.FieldType.IsInstanceOfType(element))
					field.SetValue(this, element);
			}
			ThisUI = this;
			mainTabControl.SelectionChanged += TabControl_SelectionChanged;
			expanderPresets.Expanded += expanderPresets_Expanded;
			expanderPresets.Collapsed += expanderPresets_Collapsed;
			expanderPresets.Loaded += expanderPresets_Loaded;
			expanderCustom.Expanded += expanderCustom_Expanded;
			expanderCustom.Collapsed += expanderCustom_Collapsed;
			expanderCustom.PreviewMouseLeftButtonDown += expanderCustom_PreviewMouseLeftButtonDown;
			btnShowDistanceToAntagonists.Checked += btnShowDistanceToAntagonists_Checked;
			btnAnatomicSplitCrownMinThickness.Click += chkAnatomicSplitCrownMinThickness_Click;
			attachmentReplaceButton.Click += attachmentReplaceButton_Click;
			attachmentAddButton.Click += (s, e) => attachmentAddRemove(false);
		}

		/// <summary>
		/// Wires the processor: the undo/redo controls, the adaptation panel, the viewer and part handlers (Dispose takes
		/// them off again) and the freeform settings of the selected tab.
		/// </summary>
		public override async Task PrepareControlActionAsync()
		{
			await base.PrepareControlActionAsync();
			if (m_processor == null)
				return;
			m_prepareActionExecuted = true;
			_scene = GetScene();
			m_Viewer = _scene?.Viewer;

			undoRedoControlFreeform.UndoRedoControlInformation = m_processor.m_UndoRedoControlInformation;
			undoRedoControlAnatomic.UndoRedoControlInformation = m_processor.m_UndoRedoControlInformation;
			if (m_processor.m_UndoRedoControlInformation != null)
			{
				m_processor.m_UndoRedoControlInformation.OnUndoRedoActionSuccessEvent += m_UndoRedoControlInformation_OnUndoRedoActionSuccessEvent;
				m_processor.m_UndoRedoControlInformation.OnUndoRedoActionFailedEvent += m_UndoRedoControlInformation_OnUndoRedoActionFailedEvent;
			}
			undoRedoAttachmentChanges.OnUndoRedoBefore += attachment_undoRedoAttachmentChanges_UndoRedoBefore;
			undoRedoAttachmentChanges.OnUndoRedoAfter += attachment_undoRedoAttachmentChanges_UndoRedoAfter;

			// The adaptation panel works through an adjusting occlusions processor on the same teeth and offers what it can run.
			if (AdjustingOcclusionsServices != null)
				AdjustingOcclusionsServices.Processor = m_processor;
			var adjustingOcclusionsProcessor = new AdjustingOcclusionsProcessor { ApplicableTeeth = m_processor.ApplicableTeeth };
			if (_scene != null)
				adjustingOcclusionsProcessor.SetScene(_scene);
			AdjustingOcclusionsViewModel.Processor = adjustingOcclusionsProcessor;
			AdjustingOcclusionsViewModel.StaticAdaptationPossible = adjustingOcclusionsProcessor.adjustingToOcclusionsIsExecutable;
			AdjustingOcclusionsViewModel.DynamicAdaptationPossible = adjustingOcclusionsProcessor.adjustingToOcclusionsIsExecutable && AdjustingOcclusionsProcessor.DynamicOcclusionsSupported;
			AdjustingOcclusionsViewModel.ApproximalAdaptationPossible = adjustingOcclusionsProcessor.adjustingToNeighborsIsExecutable;
			AdjustingOcclusionsViewModel.PonticAdaptationPossible = m_processor.ApplicableTeeth.Any(t => t[ToothPartType._Pontic] != null);
			adaptControl.ViewModel = AdjustingOcclusionsViewModel;
			m_processor.OnUpdateTemporaryFeatureLabelsFromSurfaceTypesIfRequired += M_processor_OnUpdateTemporaryFeatureLabelsFromSurfaceTypesIfRequired;
			surgicalGuideSelectionFreeform.SelectionChanged += OnSurgicalGuideSelectionChange;
			surgicalGuideSelectionAnatomic.SelectionChanged += OnSurgicalGuideSelectionChange;

			foreach (var tooth in m_processor.ApplicableTeeth)
			{
				var part = m_processor.GetPartToModify(tooth);
				if (part == null)
					continue;
				part.FreeformingAllowed = true;
				part.OnMeshChanged += p_OnMeshChanged;
				part.OnMouseDownObject += p_OnMouseDownObject;
				part.OnMouseUpObject += p_OnMouseUpObject;
				part.OnMouseLeaveObject += p_OnMouseLeaveObject;
			}

			if (_scene != null)
			{
				_scene.OnMouseMoveOverObject += Attachment_FreeformProcessorControl_OnMouseMoveOverObject;
				_scene.OnMouseDownObject += Attachment_FreeformProcessorControl_OnMouseDownObject;
				_scene.GetContextMenuStripContent += FreeformFree_GetContextMenuStripContent;
			}
			if (m_Viewer != null)
			{
				m_Viewer.MouseUp += m_Viewer_MouseUp;
				m_Viewer.OnMouseDownObjectBeforeProcessingObjects += m_Viewer_OnMouseDownObjectBeforeProcessingObjects;
			}

			_prepareFinished = true;
			TabControl_SelectionChanged(null, null);
		}

		/// <summary>Accepting runs the step's checks and saving (DoAcceptAction); it closes the step only when they pass.</summary>
		public override Task<bool> AcceptAsync() => DoAcceptAction();

		/// <summary>A new processor of the same step (a tab switch of the host): the old one's part handlers are taken off.</summary>
		private void OnProcessorChanged(IProcessor processor)
		{
			if (m_processor == null || ReferenceEquals(m_processor, processor))
				return;
			foreach (var tooth in m_processor.ApplicableTeeth)
			{
				var part = m_processor.GetPartToModify(tooth);
				if (part == null)
					continue;
				part.OnMeshChanged -= p_OnMeshChanged;
				part.OnMouseDownObject -= p_OnMouseDownObject;
				part.OnMouseUpObject -= p_OnMouseUpObject;
				part.OnMouseLeaveObject -= p_OnMouseLeaveObject;
			}
			m_processor.OnUpdateTemporaryFeatureLabelsFromSurfaceTypesIfRequired -= M_processor_OnUpdateTemporaryFeatureLabelsFromSurfaceTypesIfRequired;
		}

		#endregion

		#region Tabs

		/// <summary>
		/// Sets the viewer's freeform mode from the selected tab: free deforming in the freeform tab, the chosen preset or
		/// custom deforming in the anatomic tab, none in the attachment and other tabs.
		/// </summary>
		private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e != null && !ReferenceEquals(e.OriginalSource, mainTabControl))
				return;
			using (_isOnChangingTab = new OnChangingTab(e?.AddedItems, e?.RemovedItems))
			{
				if (m_processor == null || m_Viewer == null || !_prepareFinished)
					return;
				_TabControl_SelectionChanged_Executed_With_ViewerEvents_Initialized = true;

				if (IsTabItemDeleted(tabAttachments))
					attachmentButtonCancel_Click(null, null);

				var settings = m_Viewer.FreeformSettings;
				if (tabItemFreeform.IsSelected || tabItemAnatomic.IsSelected)
				{
					settings.type = FreeformType.dragVertexPositionData;
					m_Viewer.FreeformButtons = ViewerMouseButtons.Left;
				}
				else
				{
					settings.type = FreeformType.None_Default;
					m_Viewer.FreeformButtons = ViewerMouseButtons.None;
				}
				m_Viewer.FreeformSettings = FreeformSettingsCustomize(settings);
			}
		}

		/// <summary>The settings as the viewer gets them: deformed regions are labelled with the brush label.</summary>
		private FreeformSettings FreeformSettingsCustomize(FreeformSettings fs)
		{
			if (tabItemAnatomic != null && tabItemAnatomic.IsSelected && expanderCustom != null && expanderCustom.IsExpanded)
				fs.DoNotMoveTheseFeatureLabels |= _paintAndPullStaticFeatureLabels;
			fs.DoNotMoveTheseFeatureLabels |= HoldFeatures;
			return fs;
		}

		#endregion

		#region Viewer and part handlers

		private void p_OnMouseDownObject(ViewerMouseEventArgs args)
		{
			p_OnMouseDownObject(args, false, false);
		}

		private void p_OnMouseUpObject(ViewerMouseEventArgs args)
		{
			MouseInteractionStatisticsFinish();
			if (args?.ViewerObject is ToothPart part)
				UpdatePreformVisualuzationIfPossible(part);
		}

		private void p_OnMouseLeaveObject(ViewerMouseEventArgs args)
		{
			MouseInteractionStatisticsFinish();
		}

		private void p_OnMeshChanged(ViewerObject objThatChanged, bool meshCoordinateSystemTransformationChanged, bool vertexPositionDataChanged, bool triangleIndexDataChanged, int meshChangeIdentifier, ref bool sendLaterAgainPlease)
		{
			if (vertexPositionDataChanged || triangleIndexDataChanged)
				changedSomething = true;
		}

		// Brushed parts: moving over them with the brush active marks the region (the weights only, the mesh stays).
		private void vo_OnMouseMoveOverObject(ViewerMouseEventArgs args)
		{
			if (_SelectionBrushIsActive || IsPaintAndPullMode)
				p_OnMouseDownObject(args, true, true);
		}

		private void m_Viewer_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			MouseInteractionStatisticsFinish();
			if (_isPaintAndPullMovingPartsBandOnOnMouseDownObjectPainted)
			{
				_isPaintAndPullMovingPartsBandOnOnMouseDownObjectPainted = false;
				_DeformableFreeformSomethingPaintedWithBrush = true;
			}
		}

		private void m_Viewer_OnMouseDownObjectBeforeProcessingObjects(ViewerMouseEventArgs args)
		{
			_p_OnMouseDownObject_LastPart = null;
		}

		private void M_processor_OnUpdateTemporaryFeatureLabelsFromSurfaceTypesIfRequired()
		{
			needMinThicknessUpdateFromPreviousSteps = true;
		}

		private void OnRenderEffectDrawModeChanged(object sender, EventArgs e)
		{
			UpdatePreformVisualuzationIfPossible(true);
		}

		private void OnSurgicalGuideSelectionChange(object sender, SelectionChangedEventArgs e)
		{
			GetScene()?.EnforceDrawNow();
		}

		// While an attachment is being placed, the menu offers to drop it.
		private void FreeformFree_GetContextMenuStripContent(System.Windows.Forms.ToolStripItemCollection items, ObjectPartInfo objectPartInfo)
		{
			if (CurrentAttachment != null)
				items.Add(ConfigBase.Translation["Cancel"], null, (s, e) => attachmentButtonCancel_Click(null, null));
		}

		private void btnShowDistanceToAntagonists_Checked(object sender, RoutedEventArgs e)
		{
			_distanceToAntagonistVisualizationLock?.Dispose();
			_distanceToAntagonistVisualizationLock = btnShowDistanceToAntagonists.IsChecked == true && IsActiveDistanceToAntagonists
				? new DistanceToAntagonistVisualizationLock()
				: null;
		}

		#endregion

		#region Undo and redo

		public void m_UndoRedoControlInformation_OnUndoRedoActionSuccessEvent(UndoRedoControlInformation sender, bool undo_otherwise_redo)
		{
			changedSomethingUpdate();
			UpdatePreformVisualuzationIfPossible(true);
		}

		private void m_UndoRedoControlInformation_OnUndoRedoActionFailedEvent(UndoRedoControlInformation sender, bool undo_otherwise_redo)
		{
			UpdatePreformVisualuzationIfPossible(true);
		}

		private void UndoRedoControlInformation_OnUndoRedoActionSuccessEvent(UndoRedoControlInformation sender, bool undo_otherwise_redo)
		{
			_SelectionWithBrush?.OnUndoRedo(ToothPartsToBrush(), undo_otherwise_redo);
		}

		#endregion

		#region Preform visualization

		public int IncrementDisablePreformVisualizationLockCount() => ++_DisablePreformVisualizationLockCount;

		public int DecrementDisablePreformVisualizationLockCount()
		{
			_DisablePreformVisualizationLockCount--;
			if (_DisablePreformVisualizationLockCount == 0 && m_processor != null && !Terminated)
				UpdatePreformVisualuzationIfPossible(true);
			return _DisablePreformVisualizationLockCount;
		}

		public void UpdatePreformVisualuzationIfPossible(bool enforceNow)
		{
			if (m_processor == null)
				return;
			foreach (var tooth in m_processor.ApplicableTeeth)
			{
				var part = m_processor.GetPartToModify(tooth);
				if (part != null && (enforceNow || !m_UpdatePreformVisualuzationIfPossibleTries.ContainsKey(part)))
					UpdatePreformVisualuzationIfPossible(part);
			}
		}

		/// <summary>Shows the preform intrusion of the part's teeth while no lock disables it.</summary>
		private void UpdatePreformVisualuzationIfPossible(ToothPart part)
		{
			if (part == null || _DisablePreformVisualizationLockCount > 0)
				return;
			m_UpdatePreformVisualuzationIfPossibleTries[part] = true;
			foreach (var tooth in part.Teeth.Where(t => t != null))
				CorrectPlacementProcessor.SetPreformIntrusionVisualization(tooth, part, true, false);
		}

		public void RaiseExecutedOnceChanged() => RaisePropertyChanged("ExecutedOnce");

		#endregion

		#region Brush

		private List<ToothPart> ToothPartsToBrush() => m_processor?.GetAllPartsToModify(true) ?? new List<ToothPart>();

		/// <summary>The brush of the selection with brush, on the parts to modify (the adaptation panel's brush service starts it).</summary>
		private void InitializeBrushControls()
		{
			if (_SelectionWithBrush == null)
				_SelectionWithBrush = new OcclusionsSelectionWithBrush(checkBoxShowBrush?.IsChecked == true, (int)OcclusionsSelectionWithBrush.GetBrushSelectionFeatureLabelMarker());
			_SelectionWithBrush.InitializeBrush(ToothPartsToBrush(), m_Viewer, sliderSelectionBrushSize);
			_SelectionBrushIsActive = true;
		}

		private void BackupTextureCoordinates()
		{
			foreach (var part in ToothPartsToBrush())
				_BrushSelectionUndoRedo?.StoreDeformWidthsOfPart(part);
		}

		// The neighbours taken into the approximal adaptation changed: the brushed marking follows the new parts.
		private void OnNeighborsModeChanged()
		{
			foreach (var part in ToothPartsToBrush())
				RestoreDeformationWeightsAndDependrentGuiControls(part);
		}

		private void InitFreeformBrushColors()
		{
			m_Registration3DToolBrush?.RefreshTexture(_paintAndPullCurrentlyAffectedToothPart != null && _paintAndPullCurrentlyAffectedToothPart.TryGetTarget(out var part) ? part : null);
		}

		private void ShowDeformationAreaUnderMouseCursor(Scene scene, bool show)
		{
			_showDeformationAreaEnabled = show;
			if (!show && lastViewerObjectWithFreeformAreaVisualization != null)
			{
				lastViewerObjectWithFreeformAreaVisualization.SetTexture(_TextureID, false, null);
				lastViewerObjectWithFreeformAreaVisualization = null;
			}
			scene?.EnforceDrawNow();
		}

		private void DestroyRegistration3DToolBrush()
		{
			registrationBrushSollaDorLock?.Dispose();
			registrationBrushSollaDorLock = null;
			m_Registration3DToolBrush?.Dispose();
			m_Registration3DToolBrush = null;
			m_Registration3DToolBrushWindow?.Close();
			m_Registration3DToolBrushWindow = null;
		}

		private void DestroySplineCurve()
		{
			m_spline?.Dispose();
			m_spline = null;
			m_AttachmentSplineCurve?.Dispose();
			m_AttachmentSplineCurve = null;
		}

		private void DisposeBlockoutVisualizer()
		{
			_blockoutVisualizer = null;
		}

		// The anatomic presets show the cusps, fissures and equator of the parts (the host's viewer draws them); custom deforming hides them.
		private bool _showCuspFissureEquator;

		private void AddCuspFissureEquator()
		{
			_showCuspFissureEquator = true;
			GetScene()?.EnforceDrawNow();
		}

		private void RemoveCuspFissureEquator()
		{
			_showCuspFissureEquator = false;
			GetScene()?.EnforceDrawNow();
		}

		// Fixing the bottom, top or preparation keeps those regions of the parts to modify in place while deforming (the
		// stand-in feature labels have no top area, so fixing the top holds nothing more here).
		private void FixOrUnfixBottom(bool fix) => FixOrUnfix(FeatureLabel.IS_BOTTOM_AREA, fix);

		private void FixOrUnfixTop(bool fix) => FixOrUnfix(FeatureLabel.None, fix);

		private void FixOrUnfixOnPreparation(bool fix) => FixOrUnfix(FeatureLabel.MarginLine, fix);

		private void FixOrUnfix(FeatureLabel label, bool fix)
		{
			HoldFeatures = fix ? HoldFeatures | label : HoldFeatures & ~label;
			if (m_Viewer != null)
				m_Viewer.FreeformSettings = FreeformSettingsCustomize(m_Viewer.FreeformSettings);
		}

		private void DeformReducedPartToFitIntoAnatomicShape(Tooth t)
		{
			FreeformAnatomicToothProcessor.DeformReducedPartToFitIntoAnatomicShape(t, m_processor.GetPartToModify(t));
		}

		#endregion

		#region Statistics

		private string _mouseInteractionStatisticsType;

		private void MouseInteractionStatisticsStart(string type, ToothPartType? partType, ToothPart part)
		{
			MouseInteractionStatisticsFinish();
			_mouseInteractionStatisticsType = "Freeform." + type + (partType.HasValue ? "." + partType.Value : "");
		}

		private void MouseInteractionStatisticsFinish()
		{
			if (_mouseInteractionStatisticsType == null)
				return;
			welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage(_mouseInteractionStatisticsType + ".Finished");
			_mouseInteractionStatisticsType = null;
		}

		#endregion

		#region Attachments

		private void attachmentReplaceButton_Click(object sender, RoutedEventArgs e)
		{
			attachmentAddRemove(true);
		}

		private void attachmentButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			AttachmentCancelRunning();
			if (CurrentAttachment != null)
			{
				CurrentAttachment.RemovePart();
				CurrentAttachment.Dispose();
				CurrentAttachment = null;
			}
			m_AttachmentLoadFromFileButtonLast = null;
		}

		/// <summary>
		/// Places the attachment held by the mouse where it is (it stops following the mouse); merging it into the part
		/// or cutting it from it, as the mode list says, is the host kernel's. Replace keeps it as the current attachment.
		/// </summary>
		private void attachmentAddRemove(bool replace)
		{
			var attachment = CurrentAttachment;
			if (attachment == null || m_processor == null)
				return;
			attachment.IsMouseCollider = MouseColliderState.NONE;
			if (!replace)
				CurrentAttachment = null;
			_isAttachmentUndoRedoEnabled = true;
			changedSomething = true;
		}

		private void AttachmentCancelRunning()
		{
			attachmentAsyncOperationWatchDog?.CancelAsync();
			attachmentAddRemoveThread?.Join();
			attachmentAddRemoveThread = null;
			lock (nextAttachmentQueue)
			{
				foreach (var queued in nextAttachmentQueue)
				{
					queued.Item2.RemovePart();
					queued.Item2.Dispose();
				}
				nextAttachmentQueue.Clear();
			}
			attachmentProgressBar.Visibility = Visibility.Hidden;
		}

		// Attachments placed by a cancelled run stay in the scene invisible; they are removed.
		private void attachmentCleanupGhostAttachments()
		{
			if (m_processor == null)
				return;
			foreach (var tooth in m_processor.ApplicableTeeth)
			{
				foreach (var ghost in tooth.Parts.Where(p => p != null && p.PartType == ToothPartType.Attachment && !p.Visible).ToList())
				{
					tooth.RemovePart(ghost);
					ghost.Dispose();
				}
			}
		}

		private void AttachmentDisableMode(bool disable)
		{
			wasInAttachmentMode = !disable;
			foreach (var backup in attachment_visibility_backup)
				backup.Key.Opacity = backup.Value;
			attachment_visibility_backup.Clear();
			_attachment_illumns?.ForEach(i => i.Dispose());
			_attachment_illumns = null;
		}

		private void ClearAttachmentUndoRedo()
		{
			undoRedoAttachmentChanges?.UndoRedoControlInformation?.Dispose();
			if (undoRedoAttachmentChanges != null)
				undoRedoAttachmentChanges.UndoRedoControlInformation = null;
			_isAttachmentUndoRedoEnabled = false;
		}

		private void AttachmentLoadFromFileButton_Load()
		{
			comboBox1.SelectedItem = m_AttachmentLoadFromFileButtonCI;
		}

		private void Attachment_FreeformProcessorControl_OnMouseMoveOverObject(ViewerMouseEventArgs args)
		{
			if (CurrentAttachment == null || tabAttachments == null || !tabAttachments.IsSelected)
				return;
			m_AttachmentLoadFromFileButtonLast = args?.ViewerObject;
		}

		private void Attachment_FreeformProcessorControl_OnMouseDownObject(ViewerMouseEventArgs args)
		{
			if (CurrentAttachment == null || tabAttachments == null || !tabAttachments.IsSelected)
				return;
			attachmentAddRemove(false);
			args.IgnoreFurtherEvents = true;
		}

		private void attachment_undoRedoAttachmentChanges_UndoRedoBefore(bool isUndoOtherwiseRedo, ref bool cancel)
		{
			cancel = AttachmentThreadIsStillWorking;
		}

		private void attachment_undoRedoAttachmentChanges_UndoRedoAfter(bool isUndoOtherwiseRedo, bool result)
		{
			if (result)
				changedSomething = true;
		}

		#endregion

		#region Production blank

		private void CloseProductionBlankProcessorControl()
		{
			ProductionBlankProcessorControl.CloseProductionBlankProcessorControl(DentalCADWindowExtensionMethods.GetDentalCADWindow(this), ref m_ProductionBlankProcessorControl);
		}

		/// <summary>Null when not opened, true when still open, false when cancelled by the user.</summary>
		private bool? ShowProductionBlankProcessorControlIfRequired(out bool requireAdditionalControl)
		{
			return ProductionBlankProcessorControl.ShowProductionBlankProcessorControlIfRequired(
				DentalCADWindowExtensionMethods.GetDentalCADWindow(this), ref m_ProductionBlankProcessorControl, m_processor.GetAllPartsToModify(true), false, false, out requireAdditionalControl);
		}

		private void ClearProstheticBlankVisualization()
		{
			_TotalProsthesisRenderEffectHolder = null;
		}

		#endregion

		#region Gingiva and surgical guide

		private List<ToothPart> AdaptGingivaToThimbleCrowns(AsyncAwaitHelper aw)
		{
			var alreadyUpdated = new List<ToothPart>();
			foreach (ToothPart x in m_processor.GetAllPartsToModify(true))
			{
				if (aw.WatchDog.CancellationPending)
					break;
				if (x.PartType != ToothPartType.GingivaPartLower && x.PartType != ToothPartType.GumPartUpper)
					continue;
				x.Backup_StoreData(true);
				try
				{
					RetVal res = FreeformVirtualWaxUpBaseProcessor.AdaptGingivaToAllowInsertionOfPossibleThimbleCrownParts(x, aw.WatchDog);
					if (aw.WatchDog.CancellationPending)
						throw new UserBreakException();
					if (res != RetVal.Unchanged || x.Backup_FindBackupID() < 0)
						alreadyUpdated.Add(x);
					x.SetMeshData_Int("AdaptGingivaToAllowInsertionOfPossibleThimbleCrownPartsDone", 1);
					x.Backup_StoreData(true);
				}
				catch (Exception)
				{
					// A part the failed or cancelled adaptation changed goes back to its backup.
					if (x.Backup_FindBackupID() < 0)
						x.Backup_Undo();
					throw;
				}
			}
			return alreadyUpdated;
		}

		private Task<List<ToothPart>> GingivaAdaptToThimbleCrownRun() => AdaptGingivaToThimbleCrownsAsync();

		// The merged guide hits the designed bottom: the user chooses again between jaw and space based design.
		private void designSelectAJawOrSpacebased()
		{
			tabSurgicalGuideAdaption.IsSelected = true;
		}

		private void UpdateStatusBarTextForTolerantInvasiveTeeth(List<ToothPart> warpedAndSavedParts, bool onlyWarped)
		{
			if (warpedAndSavedParts?.Count > 0)
				DentalGUIHelper.SolverenNotification.Show("FreeformTolerantInvasiveTeeth", Title, MessageBoxImage.Information);
		}

		// False when the user cancelled saving the tooth models into the project folder.
		private bool SaveToothModelsAutomatically(Window owner)
		{
			bool cancel = false;
			ScanInfoWriter.SaveToothModelsAutomaticallyToProjectDirIfPossible(GetJaw(), m_processor.GetAllPartsToModify(true), true, null, null, SmileDesignFreeformAcceptAskUserToOverwrite, null, owner, ref cancel);
			return !cancel;
		}

		#endregion

		#region Interfaces

		public ToothPartType[] GetVisiblePartTypes()
		{
			return m_processor?.GetAllPartsToModify(false).Select(p => p.PartType).Distinct().ToArray() ?? new ToothPartType[0];
		}

		public bool CanDropFiles(ref IList<System.IO.FileInfo> loadableFiles, out IList<DragDropInfo> dragDropInfos, out bool allowMultipleSelection)
		{
			dragDropInfos = loadableFiles.Where(f => SupportedExtensions.Contains(f.Extension.ToLowerInvariant())).Select(f => new DragDropInfo { FileInfo = f, DropTarget = GetType() }).ToList();
			allowMultipleSelection = false;
			return tabAttachments != null && tabAttachments.IsSelected && dragDropInfos.Count > 0;
		}

		public void DropFilesAs(IList<DragDropInfo> dragDropInfos)
		{
			if (dragDropInfos.Count > 0)
				AttachmentLoadFromFileButton_Load();
		}

		#endregion
	}
}
