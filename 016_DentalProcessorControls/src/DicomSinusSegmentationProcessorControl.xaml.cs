/*
 * A WPF control that lets the user segment the sinus cavity in a DICOM head scan and turn that
 * segmentation into a mesh part of the jaw. PrepareControlAction does the setup: it saves and
 * replaces the visibility and mouse-collider flags, prepares the processor, restores bone
 * reduction masks, sets up the segmentation toolbox and subscribes to implant planning view
 * events. A left click in a secondary view places a single seed sphere. RunSegmentation copies the
 * UI parameters into the processor and runs it asynchronously, and CreateMeshFromSegmentation
 * turns the temporary result into a collision object. AcceptAsync and RejectAsync both end in
 * ShutDownImplantProcessorControl, which undoes that setup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using static DentalProcessors.DicomSinusSegmentationProcessor;
using DentalConfig;
using static DentalHelperLib.AsyncAwaitHelper;
using DentalData.ImplantPlanning;
using System.Diagnostics.CodeAnalysis;
using ImplantPlanningInfoFile;

namespace DentalProcessorControls
{
	public partial class DicomSinusSegmentationProcessorControl : IProcessorControl
	{
		/// <summary>
		/// CurrentState reports MeshCreation whenever the processor holds a temporary segmentation,
		/// and Segmentation otherwise, including when no processor is attached.
		/// </summary>
		public enum State
		{
			Segmentation = 0,
			MeshCreation = 1,
		}

		/// <summary> Switch which extractes mode has to be used. </summary>
		private bool _isVisualizationMode;
		/// <summary>
		/// The setter returns early on an unchanged value, so EnableSolidCriticalMode runs only on
		/// a real switch. Callers that need the mode re-applied with new slider values must call
		/// EnableSolidCriticalMode themselves.
		/// </summary>
		public bool IsVisualizationMode
		{
			get => _isVisualizationMode;
			set
			{
				if (value == _isVisualizationMode)
					return;
				_isVisualizationMode = value;
				EnableSolidCriticalMode(_isVisualizationMode);
				RaisePropertyChanged();
            }
		}

		/// <summary> The sphere which represents the seed point. </summary>
		public SphereObject SeedPointSphere
		{
			get { return m_SeedPointSphere; }
			// Raises a change notification so bindings on the seed sphere refresh. Cleanup and
			// insertion both go through this setter.
			set
			{
				m_SeedPointSphere = value;
				RaisePropertyChanged();
			}
		}

		private SphereObject m_SeedPointSphere;

		/// <summary> The current ROI object. </summary>
		private BoxObject m_currentROIObject;
		/// <summary> An Obox3 which represents the current roi </summary>
		private OBox3 m_currentObox3;
		/// <summary> If object the sinus segmentation processor. </summary>
		private DicomSinusSegmentationProcessor m_processor;
		/// <summary>
		/// Created lazily when the freeform tab is selected and disposed and set to null by
		/// CleanupMeshEditProcessor.
		/// </summary>
		private EditMeshForImplantPlanningProcessor _meshEditProcessor;
		private EditMeshForImplantPlanningProcessorControl _meshEditProcessorControl;
		private ReductionProfileController _reductionProfileController;
		/// <summary>
		/// Single-type filter used to find sinus parts for mesh-change subscriptions and deletion,
		/// and to limit the mesh editor to those parts.
		/// </summary>
		private readonly ToothPartTypeCollection _sinusCollection = [ToothPartType.Sinus];

		/// <summary>
		/// Saving the scene is allowed only once no processor is attached, which Dispose ensures by
		/// clearing Processor.
		/// </summary>
		public override bool AllowSaveSceneInCurrentState => Processor == null;

		/// <summary>
		/// False when no processor is attached; otherwise true only if the processor reports a
		/// valid segmentation mesh.
		/// </summary>
		public bool SinusSegmentationExists => m_processor?.HasValidSegmentationMesh() == true;

		public State CurrentState => m_processor?.HasTemporarySegmentation() == true ? State.MeshCreation : State.Segmentation;

		public bool IsMeshCreationState => m_processor?.HasTemporarySegmentation() == true;

		public override ToothPartTypeCollection DefaultVisibleToothParts
		{
			get
			{
				// The sinus and four more part types given by numeric value. A new collection is
				// built on every call, so callers can change it without side effects.
				ToothPartTypeCollection visibleParts = [ToothPartType.Sinus, (ToothPartType)176, (ToothPartType)256, (ToothPartType)166, (ToothPartType)211];
				return visibleParts;
			}
		}

		public override ToothPartTypeCollection DefaultInvisibleToothParts
		{
			get
			{
				ToothPartTypeCollection invisibleParts = new();
				// Built as the complement of DefaultVisibleToothParts, so the two lists always
				// split all part types between them.
				invisibleParts.AddRange(ToothPartTypeCollection.All.Minus(DefaultVisibleToothParts));
				return invisibleParts;
			}
		}

		public override List<Type> DefaultVisibleViewerObjects => new List<Type> { typeof(DicomScan) };

		public override List<Type> DefaultInvisibleViewerObjects => new List<Type> { typeof(SplineCurveDrawingInterface), typeof(TextObject) };

		public DicomSinusSegmentationProcessorControl()
		{
			InitializeComponent();
			// Binding to the control itself lets the XAML read CurrentState, IsMeshCreationState
			// and the other properties directly.
			DataContext = this;

			//For all wpf loaded gui, use translation
			VisualTreeConfigurator.Walk(this);
		}

		public override IProcessor Processor
		{
			get
			{
				return m_processor;
			}
			set
			{
				// The direct cast throws InvalidCastException for any other processor type. Null
				// is accepted and clears the processor.
				m_processor = (DicomSinusSegmentationProcessor)value;
				if (m_processor != null)
				{
					m_processor.AsyncSettings.ShowBusyControlWhileRunning = false;
				}
			}
		}

        public bool DicomSegmentationProcessorExpertsMode
        {
            get
            {
                return Config.ApplicationSettings.DicomSegmentationProcessorExpertsMode;
            }
        }

		public DicomScan DicomObject
		{
			get
			{
				if(GetJaw() == null || GetJaw().DicomHeadScans.Count == 0)
					return null;
				return GetJaw().DicomHeadScans[0];
			}
		}

		/// <summary>
		/// Configures the shared static AsyncAwaitHelper so the tab control is disabled and cancel
		/// is offered while a job runs. Removing the handler before adding it keeps exactly one
		/// subscription across repeated PrepareControlAction calls.
		/// </summary>
		private void InitAsyncAwaitHelper()
		{
			if (Processor == null)
				return;

			AsyncAwaitHelper.HelperControl = asyncHelperControl;
			AsyncAwaitHelper.DisableTheseControlsWhileRunning = new List<FrameworkElement> { DicomSegmentationTabControl };
			ProcessorAsyncSettings.ShowBusyControlWhileRunning = false;
			ProcessorAsyncSettings.EnableCancel = true;
			AsyncAwaitHelper.OnIsRunningChanged -= AsyncAwaitRunningChanged;
			AsyncAwaitHelper.OnIsRunningChanged += AsyncAwaitRunningChanged;
		}

		/// <summary>
		/// Returns true only when the user's choice allows it, collision detection passes,
		/// base.Accept succeeds and, in implant planning mode, the existing planning output is
		/// deleted. Any other path returns false and leaves the control open.
		/// </summary>
		public override async Task<bool> AcceptAsync()
		{
			await Task.CompletedTask;

			bool dataIsOk = false;

			//Case 1: - sinus exists with no mesh -> offer create mesh or skip
			if (IsMeshCreationState)
			{
				List<MultiMessageBoxItemData> items = new();
				items.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Ok"], ConfigBase.Translation["DentalProcessors.DicomSinusSegmentationProcessor.NoMesh.CreateMesh"], ConfigBase.Icon["Ok.Icon"]));
				items.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Skip"], ConfigBase.Translation["DentalProcessors.DicomSinusSegmentationProcessor.NoMesh.DontCreateMesh"], ConfigBase.Icon["SkipIcon"]));
				items.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Cancel"], ConfigBase.Translation["DentalProcessors.DicomSinusSegmentationProcessor.NoMesh.CancelDescription"], ConfigBase.Icon["Cancel.Icon"]));

				int dlg1 = MultiMessageBoxMoveable.Show(
						ConfigBase.Translation["DentalProcessors.DicomSinusSegmentationProcessor.NoMesh.Title"],
						ConfigBase.Translation["DentalProcessors.DicomSinusSegmentationProcessor.NoMesh.Text"],
						items);

				// The dialog result is the index of the chosen item: 0 is create mesh, 1 is skip
				// and 2 is cancel. Any other result leaves dataIsOk false.
				if (dlg1 == 0) // ok: create mesh first
				{
					CreateMeshFromSegmentation();
				}

				if (dlg1 == 0 || dlg1 == 1) // ok: created mesh || skip: don't create mesh yet
				{
					// Passing dlg1 == 1 records skipped only when the user chose skip; after
					// creating the mesh the flag becomes false.
					SetSkippedDefinitionInfo(dlg1 == 1);
					dataIsOk = true;
				}
			}
			//Case 2: - all is Ok: sinus exists and has mesh -> just accept changes
			else if (SinusSegmentationExists)
			{
				SetSkippedDefinitionInfo(false);
				dataIsOk = true;
			}
			//Case 3: - sinus doesn't exist: if accept -> offer without sinus or cancel
			else
			{
				List<MultiMessageBoxItemData> items = new();
				items.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Skip"], ConfigBase.Translation["DentalProcessors.DicomSinusSegmentationProcessor.NoSegmentation.SkipDescription"], ConfigBase.Icon["SkipIcon"]));
				items.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Cancel"], ConfigBase.Translation["DentalProcessors.DicomSinusSegmentationProcessor.NoSegmentation.CancelDescription"], ConfigBase.Icon["Cancel.Icon"]));

				int dlg2 = MultiMessageBoxMoveable.Show(
						ConfigBase.Translation["DentalProcessors.DicomSinusSegmentationProcessor.NoSegmentation.Title"],
						ConfigBase.Translation["DentalProcessors.DicomSinusSegmentationProcessor.NoSegmentation.Text"],
						items,
						System.Windows.MessageBoxImage.Warning);

				// This dialog lists only Skip and Cancel, so index 0 means skip here, not Ok.
				if (dlg2 == 0) // ok: don't create a mesh at all
				{
					SetSkippedDefinitionInfo(true);
					dataIsOk = true;
				}
			}

			// Short-circuit evaluation means collision detection runs only when dataIsOk is
			// already true; a false result from it aborts acceptance.
			if (dataIsOk && m_processor.CollisionDetection.RunCollisionDetectionAndInformUserAboutResult(GetJaw(), GetScene(), m_processor.CollisionDetectionToothParts, true))
			{
				if (base.Accept())
				{
					// In implant planning mode, planning output derived from the old segmentation
					// must be deleted first; if DeleteImplantPlanningOutputData returns false,
					// acceptance is refused.
					if (!Config.ApplicationSettings.ImplantPlanningMode || ImplantPlanningProcessorBase.DeleteImplantPlanningOutputData(GetJaw(), false))
					{
						// FinalizeAction must run before ShutDownImplantProcessorControl, because
						// the shutdown ends with ShutDownImplantProcessor on the same processor.
						m_processor.FinalizeAction();
						ShutDownImplantProcessorControl();

						if (Config.ApplicationSettings.ImplantPlanningMode &&
							ApplicationSettingsProviderImplantPlanning.Instance.SaveImplantPlanningViewUserArrangement &&
							!ImplantPlanningHelper.DisallowOpeningOfSecondaryViews)
						{
							ImplantPlanningHelper.ImplantPlanningViewUserArrangements.AddArrangementForProcessor(Processor.ProcessorName, ImplantPlanningHelper.CurrentImplantPlanningVisualizationPreset);
						}

						return true;
					}
				}
			}

			return false;
		}

		public override async Task<bool> RejectAsync()
		{
			await Task.CompletedTask;
			base.Reject();
			ShutDownImplantProcessorControl();
			return true;
		}

		/// <summary>
		/// The null check makes a second Dispose a no-op. The finally block still disposes the base
		/// and clears Processor if mesh editor cleanup throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (Processor == null)
				return;
			try
			{
				CleanupMeshEditProcessor();
			}
			finally
			{
				base.Dispose(disposing);
				Processor = null;
			}
		}

		/// <summary>
		/// Reverses PrepareControlAction: it removes masks, the seed sphere, the tool, the ROI box,
		/// event handlers and the mesh editor, then restores saved flags. It returns early without
		/// a processor or scene, so a second call does nothing once Processor is null.
		/// </summary>
		protected void ShutDownImplantProcessorControl()
		{
			if (m_processor == null || GetScene() == null)
				return;

			RemoveBoneReductionProfiles();
			CleanupSphereObject();
			CleanupCtSegmentationTool();
			ActivateMeshChangedEventHandling(false);

			if (m_currentROIObject != null)
			{
				//remove the ROI
				GetScene().RemoveObject(m_currentROIObject);
				m_currentROIObject = null;
			}

			//remove Handler for hotkeys in secondary views

			ImplantPlanningHelper.OpenImplantPlanningViewEvent -= OnOpenImplantPlanningView;
			ImplantPlanningHelper.CloseImplantPlanningViewEvent -= OnCloseImplantPlanningView;

			ImplantPlanningHelper.AllowJawRidgeModification = null;
			ImplantPlanningHelper.InitImplantJawRidgeSplineCurveControllerIfRequired();

			// Removes the click handler from every open view; each of them was registered through
			// OnOpenImplantPlanningView.
			foreach (ImplantPlanningView ipv in ImplantPlanningHelper.OpenedImplantPlanningViews)
			{
				ipv.SceneSecondary.OnMouseDownObject -= DicomSinusSegmentationProcessorControl_OnMouseDownObject;
			}

			DicomObject.IsMouseCollider = MouseColliderState.MousePointer;

			CleanupMeshEditProcessor();
			RestoreVisibilityFlags();
			RestoreTransparencyAndMouseColliderFlag();

			// Outside the wizard, restores the preset that PrepareControlAction recorded as
			// RecoveryPreset.
			if (!IsInsideWizard)
				ImplantPlanningHelper.CurrentImplantPlanningVisualizationPreset = ImplantPlanningHelper.RecoveryPreset;

			if (ImplantPlanningHelper.IsInspectionModeRunning && DentalCADWindow != null)
				(DentalCADWindow as DentalCADWindow).HideGroupSelector();

			m_processor.ShutDownImplantProcessor();
		}

		/// <summary>
		/// Reattaching reuses an existing processor and then runs the full PrepareControlAction
		/// setup manually. A null processor is ignored.
		/// </summary>
		public override async Task ReattachExistingProcessorAsync(IProcessor processor)
		{
			await Task.CompletedTask;

			if (processor == null)
				return;

			base.ReattachExistingProcessor(processor);

			// currently the only possible reason for loading this processor after the completed wizard step is to allow a user to edit the sinus segmentation,
			// therefore we need to set the UseCount to zero in order to apply bone reduction and collision detection to the new segmentation
			DicomObject.SetProcessorUseCount(m_processor.GetType(), 0);

			// call the prepareAction manually, in order to set the segmentation Reference from the given processor
			PrepareControlAction();
		}

		/// <summary>
		/// The order matters here. Flags are saved before the default visibilities are applied, so
		/// the restore on shutdown returns to the state from before this control. The processor is
		/// prepared before the toolbox is set up with it.
		/// </summary>
		public override void PrepareControlAction()
		{
			base.PrepareControlAction();

			InitAsyncAwaitHelper();

			SaveTransparencyAndMouseColliderFlag();
			SaveVisibilityFlags();

			//Only the Dicom object should be visible
			ApplyDefaultVisibilitiesOpacitiesAndMouseColliderStates();

			//Prepare the Processor.
			m_processor.PrepareAction();

			LoadBoneReductionProfiles();

			ctSegmentationToolBoxControl.Setup(
				this,
				m_processor,
				ToothPartType.Sinus,
				true,
				false);

			//Activate the Mouse Collider
			DicomObject.IsMouseCollider = MouseColliderState.MousePointer;

			// Uses the jaw's tissue reference density when one is set, and otherwise the
			// configured default suggestion density.
			SegmentationThresholdSlider.Value = GetJaw().DicomDataSettings.ReferenceForTissue ?? (float)ApplicationSettingsProviderImplantPlanning.Instance.DefaultSuggestionDensityTissue;
			// When the value is already false, the setter's equality check skips
			// EnableSolidCriticalMode entirely.
			IsVisualizationMode = false;

			//Add Handler for hotkeys in secondary views
			ImplantPlanningHelper.OpenImplantPlanningViewEvent -= OnOpenImplantPlanningView;
			ImplantPlanningHelper.OpenImplantPlanningViewEvent += OnOpenImplantPlanningView;
			ImplantPlanningHelper.CloseImplantPlanningViewEvent -= OnCloseImplantPlanningView;
			ImplantPlanningHelper.CloseImplantPlanningViewEvent += OnCloseImplantPlanningView;

			UpdateUI();

			if (!IsInsideWizard)
				ImplantPlanningHelper.RecoveryPreset = ImplantPlanningHelper.CurrentImplantPlanningVisualizationPreset;

			ImplantPlanningProcessorBase.SetImplantPlanningViewUserArrangementsFromFile(Processor.ProcessorName, ImplantPlanningVisualizationPreset.SinusSegmentation);

			if (Config.ApplicationSettings.ImplantPlanningWizardAutoTestSystemMode)
				AutomateThisWizardStepForAutoTestSystem();

			// Deferred to Loaded priority so it runs after layout. Every view that is already open
			// is treated as newly opened, which registers the click handler and positions it, and
			// then the primary scene zooms to the scaled scan bounds.
			System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
			{
				foreach (ImplantPlanningView ipv in ImplantPlanningHelper.OpenedImplantPlanningViews)
					OnOpenImplantPlanningView(this, new ImplantPlanningEventArgs { ipv = ipv });

				if (GetScene() != null && DicomObject != null)
					GetScene().ZoomToBox(DicomObject.BoundingBoxO.GetScaled(ImplantPlanningHelper.DEFAULT_ZOOM_FACTOR_FOR_DICOM_OBJECT_AT_PROCESSOR_START));
			}, System.Windows.Threading.DispatcherPriority.Loaded);

			// Colors the collision-relevant parts right away, so the user sees the current
			// collision state before editing.
			CollisionDetectionService.RunCollisionDetectionAndColorToothPartsAccordingly(m_processor.CollisionDetectionToothParts, GetJaw(), GetScene());
		}

		/// <summary>
		/// Only the upper jaw masks are restored; a null list counts as empty. Any previous
		/// controller is disposed first, so at most one exists at a time.
		/// </summary>
		private void LoadBoneReductionProfiles()
		{
			if (GetJaw()?.ImplantPlanningData is null)
				return;

			IEnumerable<BoneReductionMask> masks = GetJaw().ImplantPlanningData.UpperJawBoneReductionMasks ?? System.Collections.ObjectModel.ReadOnlyCollection<BoneReductionMask>.Empty;

			if (!masks.Any())
				return;

			_reductionProfileController?.Dispose();
			_reductionProfileController = new ReductionProfileController(m_processor);
			_reductionProfileController.restoreMasksWithoutInteraction(masks, true);
		}

		private void RemoveBoneReductionProfiles()
		{
			_reductionProfileController?.Dispose();
		}

		/// <summary>
		/// Replays stored sinus inputs for the auto test system. For each non-null entry it sets
		/// the threshold, places the seed from the stored axial click point, awaits segmentation
		/// and creates the mesh. It returns silently when there is no import manager, no info or no
		/// entries.
		/// </summary>
		public async void AutomateThisWizardStepForAutoTestSystem()
		{
			// load the the sinus segmentation
			ImplantPlanningInformationImportManager ipim = ImplantPlanningInformationImportManager.Instance;

			if (ipim == null)
				return;

			ImplantPlanningInfo ipi = ipim.GetUserInputForAutoTestSystemAutomation(GetJaw().ProjectDir);

			if (ipi == null)
				return;

			if (ipi.SinusSegmentationInfos == null)
				return;

			for (int i = 0; i < ipi.SinusSegmentationInfos.Count; i++)
			{
				if (ipi.SinusSegmentationInfos[i] == null)
					continue;

				SegmentationThresholdSlider.Value = ipi.SinusSegmentationInfos[i].SegmentationUpperThreshold;
				// Calls the handler directly so visualization mode is turned on and solid critical
				// mode is applied with the new threshold.
				SegmentationThresholdSlider_OnValueChange(null, null);
				StartSegmentationButton.IsEnabled = true;

				// convert the secondary axial point to the a primary coordinate
				Vec3 secondaryViewPoint = ipi.SinusSegmentationInfos[i].ClickPointSecondViewAxial;
				ImplantPlanningView ipvAxial = ImplantPlanningHelper.OpenedImplantPlanningViews.Find(ip => ip.ImplantPlanningViewType == ImplantPlanningViewType.Axial);

				ipvAxial.GetPrimaryCoordinate(secondaryViewPoint, ImplantPlanningView.ProjectionOption.Oblique);

				// add sphere object at that point
				InsertSphereAtPositionInSecondaryCoordinates(ipi.SinusSegmentationInfos[i].ClickPointSecondViewAxial, ipvAxial);
				GetScene().EnforceDrawSoon();

				await RunSegmentation();

				// create the mesh from the segmentation mask
				CreateMeshFromSegmentation_Click(null, null);
			}
		}

		/// <summary>
		/// The three properties are computed from processor state rather than stored, so bindings
		/// refresh only when they are notified here. Closing the control defaults to accept only
		/// while a valid mesh exists.
		/// </summary>
		public void UpdateUI()
		{
			RaisePropertyChanged(nameof(CurrentState));
			RaisePropertyChanged(nameof(IsMeshCreationState));
			RaisePropertyChanged(nameof(SinusSegmentationExists));
			DefautAcceptOrRejectActionOnClose = SinusSegmentationExists;
		}

		/// <summary>
		/// Registers the seed click handler on the new view, removing it first so there is never
		/// more than one. The deferred work then positions the view and applies the processor's
		/// visualization and current solid critical settings to it.
		/// </summary>
		public void OnOpenImplantPlanningView(object sender, ImplantPlanningEventArgs eventArgs)
		{
			if (m_processor == null || eventArgs == null || eventArgs.ipv == null || GetJaw() == null || GetJaw().ImplantPlanningData == null || DicomObject == null)
				return;

			// ok, there seems to be a new open ipv in which we want to see our segmentation.
			// register for mouse click events - yes, this will be called multiple times if multiple views are open, but for now this is fine.
			eventArgs.ipv.SceneSecondary.OnMouseDownObject -= DicomSinusSegmentationProcessorControl_OnMouseDownObject;
			eventArgs.ipv.SceneSecondary.OnMouseDownObject += DicomSinusSegmentationProcessorControl_OnMouseDownObject;

			// because the new open ipv are filled at "delay events" on background, we also execute this stuff on background
			System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
			{
				AdjustInitialPositionOfDirectionalBasedViewsToSinusRegion(eventArgs.ipv);
				m_processor.UpdateSecondaryViewVisualizationModes(eventArgs.ipv);
				m_processor.SetSolidCriticalModeForIpv(eventArgs.ipv, SwitchVisualization.IsChecked.GetValueOrDefault(), (float)SegmentationThresholdSlider.Value.GetValueOrDefault());
			}, System.Windows.Threading.DispatcherPriority.Loaded);
		}

		/// <summary>
		/// Only direction-aligned view types are moved. JawAxis views are centred above the jaw
		/// ridge, and the other types are moved to the scan centre. Without a ridge spline the
		/// JawAxis view keeps its centre.
		/// </summary>
		private void AdjustInitialPositionOfDirectionalBasedViewsToSinusRegion(ImplantPlanningView ipv)
		{
			if (GetJaw() == null || GetJaw().ImplantPlanningData == null || DicomObject == null || ipv == null)
				return;

			if (!ImplantPlanningViewTypeCollection.DirectionAlignedWithCustom.Contains(ipv.ImplantPlanningViewType))
				return;

			if (ipv.ImplantPlanningViewType == ImplantPlanningViewType.JawAxis)
			{
				if (GetJaw().ImplantPlanningData.JawRidgeSplineCurveAvailable)
				{
					Vec3 center = GetJaw().ImplantPlanningData.ImplantJawRidgeSplineCurve.GetCenter();
					Ray rray = new(center, GetJaw().ImplantPlanningData.JawAxisTop);

					double dummy = 0;
					double distFromSinusCenterToImageBoundary = 0;
					double safetyDistToBorder = Config.ApplicationSettings.DicomSegmentationProcessorSafetyDistanceToDicomObjectBorder;
					double maxJumpZ = Config.ApplicationSettings.DicomSegmentationProcessorJawRidgeToSinusCavitiesJumpDistance;
					DicomObject.BoundingBoxO.IntersectRay(rray, ref dummy, ref distFromSinusCenterToImageBoundary);

					if (!double.IsInfinity(distFromSinusCenterToImageBoundary))
					{
						// The shift is the distance to the scan border minus the safety margin,
						// capped by the jump distance. With a boundary 40 away, safety 5 and jump
						// 25, df is 25; with a boundary 20 away it is 15.
						double df = Math.Min(distFromSinusCenterToImageBoundary - safetyDistToBorder, maxJumpZ);
						CPlane cplane = new(GetJaw().ImplantPlanningData.JawAxisTop, center);
						// The scan centre is projected onto the plane through the spline centre
						// with JawAxisTop as normal, then shifted df along that axis.
						Vec3 projCenter = cplane.projectPoint(DicomObject.GetCenter());
						Vec3 c = projCenter + GetJaw().ImplantPlanningData.JawAxisTop * df;
						ipv.SecondaryCenter = c;
					}
				}
			}
			else
			{
				ipv.SecondaryCenter = DicomObject.GetCenter();
			}
		}

		public void OnCloseImplantPlanningView(object sender, ImplantPlanningEventArgs eventArgs)
		{
			if (m_processor == null || eventArgs == null || eventArgs.ipv == null)
				return;

			eventArgs.ipv.SceneSecondary.OnMouseDownObject -= DicomSinusSegmentationProcessorControl_OnMouseDownObject;
		}

		private void SetSkippedDefinitionInfo(bool skipped)
		{
			Jaw jaw = GetJaw();

			if (jaw == null || jaw.ImplantPlanningData == null)
				return;

			jaw.ImplantPlanningData.SinusCavityDefinitionWasSkippedByUser = skipped;
		}

		// This event may hit before the components are created
		private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Because && binds tighter than ||, this returns when there is no processor or when
			// the event bubbled up from another selector. A null e passes through.
			if (m_processor == null || e != null && e.OriginalSource != DicomSegmentationTabControl)
				return;

			// Every tab's tool is shut down first, so only the newly selected tab's tool is active
			// afterwards.
			IsVisualizationMode = false;

			CleanupCtSegmentationTool();
			CleanupSphereObject();
			_meshEditProcessorControl?.FinalizeMeshEditingTools();
			ActivateMeshChangedEventHandling(false);

			if (manualTab.IsSelected)
			{
				ctSegmentationToolBoxControl.Activate();
			}
			else if (tabItemFreeform.IsSelected)
			{
				// The freeform tab needs the scan as a mesh observer, while the segmentation tab
				// needs the plain pointer so seed clicks reach it.
				DicomObject.IsMouseCollider = MouseColliderState.MeshObserver;
				InitEditMeshProcessorControl();
				_meshEditProcessorControl?.ActivateCurrentSelectedMeshEditingTool();
				ActivateMeshChangedEventHandling(true);
			}
			else if (SegmentationTab.IsSelected)
			{
				DicomObject.IsMouseCollider = MouseColliderState.MousePointer;
			}
			RunCollisionDetection();
			UpdateUI();
		}

		/// <summary>
		/// Always removes first, so true leaves exactly one subscription per sinus part and false
		/// removes them all.
		/// </summary>
		private void ActivateMeshChangedEventHandling(bool activate)
		{
			foreach (ToothPart part in GetJaw().AllPartsOfTypes(_sinusCollection))
			{
				part.OnMeshChanged -= SOnOnMeshChanged;
				if (activate)
					part.OnMeshChanged += SOnOnMeshChanged;
			}
		}

		public async void StartSegmentation_Click(object sender, RoutedEventArgs e)
		{
			await RunSegmentation();
		}

		/// <summary>
		/// Requires a seed sphere and odd kernel sizes. For example, erosion 3 with dilatation 5
		/// runs, while a 4 in either field shows the message and returns.
		/// </summary>
		public async Task RunSegmentation()
		{
			if (SeedPointSphere == null)
			{
				MultiMessageBoxMoveable.Show(
						ConfigBase.Translation["DentalProcessors.DicomSinusSegmentationProcessor.SetSeedNotification.Title"],
						ConfigBase.Translation["DentalProcessors.DicomSinusSegmentationProcessor.SetSeedNotification.Text"],
						System.Windows.Application.Current.MainWindow,
						new[] { "Ok" });
				return;
			}

			if ((int)MorphologicalErosion.Value.Value % 2 == 0 || (int)MorphologicalDilatation.Value.Value % 2 == 0)
			{
				MultiMessageBoxMoveable.Show("Dicom segmentation information", "Invalid parameters: The morphological kernel sizes must be of odd size", System.Windows.Application.Current.MainWindow, new[] { "Ok" });
				return;
			}

			HourGlassHolder hour = new HourGlassHolder();
			try
			{

				// Seedpoint, ROI
				try
				{
					m_processor.Parameters.m_MorphErosion = (int)MorphologicalErosion.Value.Value;
					m_processor.Parameters.m_MorphDilatation = (int)MorphologicalDilatation.Value.Value;
					m_processor.Parameters.m_Box = m_currentObox3;
					// The lower threshold is pinned to Int32.MinValue, so the slider's upper
					// threshold is the only real bound passed.
					m_processor.Parameters.m_LThreshold = Int32.MinValue;
					m_processor.Parameters.m_UThreshold = Convert.ToInt32(SegmentationThresholdSlider.Value.Value);
					m_processor.Parameters.seedPoint = SeedPointSphere.GetCenter();
					m_processor.Parameters.writeDebugFiles = WriteDebugFiles.IsChecked.Value;

					// enable solid critical mode, if switch visualization is active. The processor handles the ROI and allowes to change the bones colors
					IsVisualizationMode = false;

					// A UserBreakException from this job clears the partial segmentation without a
					// message. Any other exception also clears it and shows the exception text.
					await AsyncAwaitHelper.callFuncAsync(() => m_processor.CreateSegmentation());

					ImplantPlanningHelper.UpdateOpenImplantPlanningViews();
				}
				catch (UserBreakException)
				{
					ctSegmentationToolBoxControl.ClearSegmentation();
				}
				catch (Exception except)
				{

					ctSegmentationToolBoxControl.ClearSegmentation();
					MultiMessageBoxMoveable.Show(
					"Mesh generation problem",
					except.Message,
						System.Windows.Application.Current.MainWindow,
					new[] { "Ok" });
				}
			}
			finally
			{
				// The hourglass is released even on failure, and UpdateUI afterwards refreshes the
				// state whether or not a segmentation was produced.
				hour?.Dispose();
			}
			UpdateUI();
		}

		public void ClearSegmentation_Click(object sender, RoutedEventArgs e)
		{
			ResetToInitialState(true);
		}

		public void RemoveSinusSegmentationMeshs_Click(object sender, RoutedEventArgs e)
		{
			DeleteAllSegmentationMeshs();
			UpdateUI();
		}

		/// <summary> Loop to delete all existing ToothParts of the sinus type </summary>
		private void DeleteAllSegmentationMeshs()
		{
			// For each sinus part, the child parts are removed from the jaw first. The part itself
			// is then taken out of the open views and the jaw, and collision coloring is
			// recomputed afterwards.
			foreach (ToothPart part in GetJaw().AllPartsOfTypes(_sinusCollection))
			{

				// We don't have to remove any collision objects, because they are just the same
				// object but different data. No copying occured.

				foreach (ViewerObject childObject in part.ChildObjectsRecursiveInAnyViewer)
				{
					GetJaw().RemovePart(childObject as ToothPart);
				}

				ImplantPlanningHelper.RemoveObjectFromViews(part, ImplantPlanningViewTypeCollection.CurrentlyOpen);
				GetJaw().RemovePart(part);
			}

			CollisionDetectionService.RunCollisionDetectionAndColorToothPartsAccordingly(m_processor.CollisionDetectionToothParts, GetJaw(), GetScene());
		}

		public void CreateMeshFromSegmentation_Click(object sender, RoutedEventArgs e)
		{
			CreateMeshFromSegmentation();
		}

		/// <summary>
		/// Clears the temporary segmentation and sets the visualization mode.
		/// </summary>
		/// <param name="previewModeEnabled"> Automatically visualize the resulting segmentation. </param>
		public void ResetToInitialState(bool previewModeEnabled)
		{
			// remove the temp mesh
			ctSegmentationToolBoxControl.ClearSegmentation();
			// Recoloring after the toolbox clears the segmentation keeps collision colors in step
			// with the parts that remain.
			RunCollisionDetection();

			// Also switch to visualization.
			IsVisualizationMode = previewModeEnabled;
			UpdateUI();
		}

		/// <summary>
		/// Switches the solid critical mode of the segmenation. Mainly used to color bony sites candidates not suiteable for implant insertion.
		/// </summary>
		/// <param name="enable_"> enables / deenables the solid critical mode of the segmentation. </param>
		private void EnableSolidCriticalMode(bool enable_)
		{
			// Applies the threshold, solid value and solid width from the UI to the processor,
			// then asks the scene to redraw. Nothing happens without a processor.
			if (m_processor == null)
				return;

			m_processor.SetSolidCriticalMode(enable_, (float)SegmentationThresholdSlider.Value.Value, (float)SegmentationSolidValue.Value.Value, (float)SegmentationSolidWidth.Value.Value);
			GetScene().EnforceDrawSoon();
		}

		/// <summary>
		/// Checks, if the changed thresholds shall be visualized right away. Automatically switches the extraction mode.
		/// </summary>
		private void SegmentationThresholdSlider_OnValueChange(object sender, RoutedEventArgs e)
		{
			// Any threshold change forces preview mode on, and the explicit call then applies the
			// new values even when the mode was already on.
			if (!IsVisualizationMode)
				IsVisualizationMode = true;

			EnableSolidCriticalMode(IsVisualizationMode);
		}

		/// <summary>
		/// On an OK result, the mesh stores the threshold, seed point, axial click point and a
		/// checksum of its mesh, and it is added to the open secondary views. The temporary
		/// segmentation is then cleared with preview off. On any other result the new object is
		/// removed from the scene.
		/// </summary>
		public void CreateMeshFromSegmentation()
		{
			ImplantPlanningCollisionObject po = new ImplantPlanningCollisionObject(GetScene());

			CTSegmentationToolBoxProcessor.Result result = ctSegmentationToolBoxControl.CreateMeshFromSegmentation(po, AsyncAwaitHelper.WatchDog, Processor.ApplicableTeeth,
				ApplicationSettingsProviderImplantPlanning.Instance.SinusSegmentationMinimumTriangleCount,
				DicomObject.BoundingBoxO);

			if (result == CTSegmentationToolBoxProcessor.Result.OK)
			{
				po.SetMeshData_Int("SinusSegmentationUpperThreshold", m_processor.Parameters.m_UThreshold);
				po.SetMeshData_Point("SinusSegmentationSeedInitialSeedpoint", m_processor.Parameters.seedPoint);
				po.SetMeshData_Point("SinusSegmentationClickPointSecondViewAxial", m_processor.Parameters.clickPointSecondViewAxial);
				po.SetMeshData_String("SinusMeshInitialChecksum", ImplantPlanningHelper.GetChecksumOfMesh(po));

				ImplantPlanningHelper.AddObjectToSecondaryViews(po, ImplantPlanningViewTypeCollection.CurrentlyOpen);

				// ok, this is the result of the task - lets delete the old segmentation and return the new one
				// remove the segmentation
				// one should now have time enough to check, if the segmentation is what we want.
				ResetToInitialState(false);
			}
			else
			{
				// mesh is not ok:  remove it
				GetScene().RemoveObject(po);
			}
		}

		/// <summary>
		/// Stores the secondary click point in the processor parameters, where
		/// CreateMeshFromSegmentation later reads it, and places the sphere at its oblique
		/// projection. It returns default without placing anything when the view or processor is
		/// missing.
		/// </summary>
		private Vec3 InsertSphereAtPositionInSecondaryCoordinates(Vec3 positionInSecondaryCoordinates, ImplantPlanningView ipvOfObject)
		{
			if (ipvOfObject == null || m_processor == null)
				return default;

			m_processor.Parameters.clickPointSecondViewAxial = positionInSecondaryCoordinates;
			Vec3 posPrimary = ipvOfObject.GetPrimaryCoordinate(positionInSecondaryCoordinates, ImplantPlanningView.ProjectionOption.Oblique);

			StartSegmentationButton.IsEnabled = true;
			InsertSphereAtPosition(posPrimary);
			return posPrimary;
		}

		/// <summary>
		/// Acts only on left clicks while the segmentation tab is selected. Every open view is then
		/// focused on the new seed.
		/// </summary>
		private void DicomSinusSegmentationProcessorControl_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
		{
			//mouse down event triggered with left mouse button on a dicom scan which is part of the currently open ipv
			if (argsMayBeNull == null || argsMayBeNull.Button != System.Windows.Forms.MouseButtons.Left || !SegmentationTab.IsSelected)
				return;

			ImplantPlanningView ipv = ImplantPlanningHelper.GetImplantPlanningViewOfSecondaryViewerObject(argsMayBeNull.ViewerObject);

			// correct the sinus click point by projecting the mouse down location into the close sinus cavity
			Vec3 positionInPrimaryCoordinates = InsertSphereAtPositionInSecondaryCoordinates(argsMayBeNull.ObjectPartInfo.LocationGlobal, ipv);

			// also ensure that the seed point will be visible in all ipv
			GetScene().EnforceDrawSoon();
			foreach (ImplantPlanningView iterIPV in ImplantPlanningHelper.OpenedImplantPlanningViews)
			{
				iterIPV.SetFocusToPosition(positionInPrimaryCoordinates);
			}
		}

		/// <summary>
		/// Removes the sphere from the primary scene and from each open view before clearing the
		/// property, so no view keeps a stale seed.
		/// </summary>
		private void CleanupSphereObject()
		{
			if (SeedPointSphere is not null)
			{
				GetScene().RemoveObject(SeedPointSphere);
				foreach (ImplantPlanningView ipv in ImplantPlanningHelper.OpenedImplantPlanningViews)
				{
					ipv.RemoveObject(SeedPointSphere);
				}
				SeedPointSphere = null;
			}
		}

		/// Inserts a seed point to the scene.
		private void InsertSphereAtPosition(Vec3 pos_)
		{
			// Only add one seed point
			CleanupSphereObject();

			// Any previous sphere has just been removed, so at most one seed exists at a time.
			SeedPointSphere = new SphereObject(GetScene(), pos_, 0.015, true);
			SeedPointSphere.ColorAmbient = System.Drawing.Color.Orange;
			SeedPointSphere.SetColorDiffuseAndSpecular(SeedPointSphere.ColorAmbient);
			SeedPointSphere.Visible = true;
			// The sphere takes no mouse hits and is excluded from serialization, so it neither
			// blocks clicks nor gets saved with the scene. It is added to the primary scene and to
			// each open view.
			SeedPointSphere.IsMouseCollider = MouseColliderState.None;
			SeedPointSphere.SerializationDisabled = true;
			SeedPointSphere.IsAddedToViewer = false;
			GetScene().AddObject(SeedPointSphere);
			foreach (ImplantPlanningView ipv in ImplantPlanningHelper.OpenedImplantPlanningViews)
			{
				ipv.AddObject(SeedPointSphere);
			}
		}

		/// <summary>
		/// Creates the editor and its processor once and reuses them until CleanupMeshEditProcessor
		/// runs. Editing is limited to sinus parts, and the editor is hosted in editMeshGroup.
		/// </summary>
		private void InitEditMeshProcessorControl()
		{
			if (_meshEditProcessorControl is null || _meshEditProcessor is null)
			{
				_meshEditProcessorControl = ProcessorFactory.CreateControlAndProcessor(out var processor_, typeof(EditMeshForImplantPlanningProcessor), Processor.ApplicableTeeth) as EditMeshForImplantPlanningProcessorControl;
				_meshEditProcessor = processor_ as EditMeshForImplantPlanningProcessor;

				// If the factory returns the wrong types, the freeform tab has no editor; callers
				// use null-conditional access for that case.
				if (_meshEditProcessorControl == null || _meshEditProcessor == null)
					return;

				_meshEditProcessor.CalledFromExternalOnlyWithTheseToothPartTypes = _sinusCollection;
				_meshEditProcessorControl.ImplantPlanningFreeFormControl.ParentProcessor = Processor;

				editMeshGroup.Children.Add(_meshEditProcessorControl);
			}
		}

		/// <summary>
		/// Unsubscribes the sinus mesh-change handlers, then disposes and clears both editor
		/// objects, so the next freeform tab selection builds fresh ones.
		/// </summary>
		private void CleanupMeshEditProcessor()
		{
			GetJaw().AllPartsOfTypes(_sinusCollection).ForEach(s => s.OnMeshChanged -= SOnOnMeshChanged);

			_meshEditProcessorControl?.Dispose();
			_meshEditProcessorControl = null;
			_meshEditProcessor?.Dispose();
			_meshEditProcessor = null;
		}

		private void CleanupCtSegmentationTool()
		{
			ctSegmentationToolBoxControl.Deactivate();
		}

		private void RunCollisionDetection()
		{
			CollisionDetectionService.RunCollisionDetectionAndColorToothPartsAccordingly(m_processor.CollisionDetectionToothParts, GetJaw(), GetScene());
		}

		private void SOnOnMeshChanged(ViewerObject objthatchanged, bool meshcoordinatesystemtransformationchanged, bool vertexpositiondatachanged,
			bool triangleindexdatachanged, int meshchangeidentifier, ref bool sendlateragainplease)
		{
			RunCollisionDetection();
		}

		/// <summary>
		/// While a mesh editor exists, every hotkey goes to it and its result is returned, even if
		/// another tab is selected.
		/// </summary>
		public override bool HandleHotkey(object sender, System.Windows.Input.Key key)
		{

			if (_meshEditProcessorControl != null)
				return _meshEditProcessorControl.HandleHotkey(sender, key);

			return base.HandleHotkey(sender, key);
		}

		/// <summary>
		/// Accept stays disabled while an async job runs and is re-enabled when it ends.
		/// </summary>
		private void AsyncAwaitRunningChanged(object sender, AsyncToggledEventArgs args)
		{
			if (args == null || m_processor == null)
				return;

			AcceptEnabled = !args.IsRunning;
		}
	}
}
