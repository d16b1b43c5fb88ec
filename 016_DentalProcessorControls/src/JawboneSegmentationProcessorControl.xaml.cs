/*
 * Runs the jawbone segmentation step of implant planning. The user picks a jaw and builds a
 * segmentation, either automatically from buffers loaded from the cloud service or by hand with
 * the segmentation toolbox, then turns it into a mesh or loads a mesh from file, and may edit or
 * align that mesh. PrepareControlActionAsync snapshots the DICOM clipping, builds the jaw modes
 * and subscribes to slider, DICOM, view and connectivity events. ShutDownImplantProcessorControl
 * removes those subscriptions and restores the clipping, and both Accept and Reject call it before
 * leaving. The bone slider, the DICOM iso threshold and the open planning views are kept in step
 * through a shared ignore flag that stops updates made from code from echoing back. Tabs, the
 * expander and the mode list drive UpdateMeshEditControl, which creates or tears down the embedded
 * mesh-edit processor and activates or deactivates the toolbox.
 */
using DentalProcessorControls.Helpers;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.ComponentModel;
using DentalConfig.Ioc;
using DentalData;
using DentalData.Config;
using DentalData.ImplantPlanning;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.ImplantPlanning;
using DentalProcessors;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.Services;
using DentalProcessors.ViewModels.Interface;
using DentalServices;
using DentalServices.Remote;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using System.Runtime.CompilerServices;
using Task = System.Threading.Tasks.Task;
using Thread = System.Threading.Thread;



namespace DentalProcessorControls
{
	/// <summary>
	/// Interaction logic for JawboneSegmentationProcessorControl.xaml
	/// </summary>
	public partial class JawboneSegmentationProcessorControl : ImplantPlanningProcessorControlBase
	{
		/// <summary>
		/// Snapshot of the DICOM clipping state. It is taken when the control is prepared and
		/// handed back to the display settings service on shutdown, so clipping changes made in
		/// this step do not outlive it.
		/// </summary>
		public class DicomDisplaySettingsModelBackup
		{
			public bool UseUserDefinedAxesInsteadOfDefault { get; set; }
			public ABox3 Bounds { get; set; }
		}

		JawboneSegmentationProcessor m_processor;
		/// <summary>
		/// Resolved from the dependency locator once per instance, when the control is constructed.
		/// </summary>
		internal IDicomDisplaySettingsService DicomDisplaySettingsService { get; set; } = DependencyLocator.GetDependency<IDicomDisplaySettingsService>();
		/// <summary>
		/// Calls GetJaw up to three times; false when there is no jaw or no planning data.
		/// </summary>
		public bool IsDualJawPlanning => GetJaw() != null && GetJaw().ImplantPlanningData != null && GetJaw().ImplantPlanningData.IsDualJawPlanning;

		public class ListOfJawModes : List<JawMode> {}

		/// <summary>
		/// One selectable jaw button. The icon and label are looked up once from the icon and
		/// translation tables, and the IsActive and IsEnabled setters raise change notifications
		/// that the control listens to in order to switch jaws.
		/// </summary>
		public class JawMode : INotifyPropertyChanged
		{
			private bool _isActive;
			private bool _isEnabled = true;

			public JawMode(JawToWorkOn jawType, string imageKey, string text)
			{
				Image = ConfigBase.Icon[imageKey];
				Description = ConfigBase.Translation[text];
				JawModeType = jawType;
			}

			public JawToWorkOn JawModeType { get; }

			public BitmapSource Image { get; }

			public string Description { get; }

			public bool IsActive
			{
				get => _isActive;
				set
				{
					_isActive = value;
					RaisePropertyChanged("IsActive");
				}
			}

			public bool IsEnabled
			{
				get => _isEnabled;
				set
				{
					_isEnabled = value;
					RaisePropertyChanged("IsEnabled");
				}
			}

			public event PropertyChangedEventHandler PropertyChanged;

			protected void RaisePropertyChanged([CallerMemberName] string pname = null)
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pname));
			}
		}

		ListOfJawModes _jawModes = new ListOfJawModes();

		/// <summary>
		/// Replacing the list raises JawModes, but change subscriptions on the individual modes are
		/// made separately in PrepareControlActionAsync.
		/// </summary>
		public ListOfJawModes JawModes { 
			get {
				return _jawModes;
			}

			set {
				_jawModes = value;
				RaisePropertyChanged("JawModes");
			}
		}

		public bool IsJawSelected => JawModes.Any(mode => mode.IsActive);

		/// <summary>
		/// True only when a jaw is active and a segmentation part with a tooth on that jaw exists;
		/// changes to it show or hide the DICOM object through
		/// OnSegmentationMeshAvailableForCurrentJawChanged.
		/// </summary>
		public bool SegmentationMeshAvailableForCurrentJaw => IsJawSelected && GetExtractedDICOMJawBoneSegmentationObjectForCurrentJaw() != null;

		public bool HasSegmentation => m_processor != null && m_processor.HasSegmentation();

		private JawType _jawForPlanning;
		private EditMeshForImplantPlanningProcessor _meshEditProcessor;
		private EditMeshForImplantPlanningProcessorControl _meshEditProcessorControl;
		/// <summary>
		/// Filled at the start of PrepareControlActionAsync and read in
		/// ShutDownImplantProcessorControl, so shutdown expects preparation to have run first.
		/// </summary>
		private DicomDisplaySettingsModelBackup _clippingBackup;
		private bool _cloudDownloadFailed;
		private bool _isCloudServiceOnline;
		/// <summary>
		/// Preset in force before the align tool opened; it is put back when the tool window
		/// closes.
		/// </summary>
		private ImplantPlanningVisualizationPreset _backupVisualizationPreset;

		override public IProcessor Processor
		{
			get { return m_processor; }
			// The cast throws InvalidCastException for any other processor type; null passes
			// through.
			set { m_processor = (JawboneSegmentationProcessor) value; }
		}

		/// <summary>
		/// Set while sliders are moved from code, so that their change handlers return early
		/// instead of writing the value back to the DICOM settings.
		/// </summary>
		bool ignore_slider_changed_events = false;

		override public string Title => ConfigBase.Translation["DentalProcessors.JawboneSegmentationProcessor.Title"];
		public string EmbeddedControlTitle => ConfigBase.Translation["DentalProcessors.JawboneSegmentationProcessor.EmbeddedControlTitle"];
		public string EmbeddedControlDescription => ConfigBase.Translation["DentalProcessors.JawboneSegmentationProcessor.EmbeddedControlDescription"];
		public string EmbeddedControlInfoDescription =>
			ConfigBase.Translation["DentalProcessors.JawboneSegmentationProcessor.EmbeddedControlInfoDescription"];

		public BitmapSource EmbeddedControlIcon => ConfigBase.Icon["ImplantPlanning.UpperAndLower.White"];

		/// <summary>
		/// Saving the scene is allowed only while no processor is attached to this control.
		/// </summary>
		public override bool AllowSaveSceneInCurrentState => Processor == null;


		public IDicomDisplaySettingsModel DicomDisplaySettingsModel => DicomDisplaySettingsService.GetOrCreateDicomDisplaySettingsModel(Jaw);

		/// <summary>
		/// Every change calls PropertyChangedCallback, which switches the wizard's next-button
		/// label to the skip text while the embedded next-step prompt is shown.
		/// </summary>
		public static readonly DependencyProperty ShowEmbeddedNextStepControlProperty = DependencyProperty.Register(
			nameof(ShowEmbeddedNextStepControl), typeof(bool), typeof(JawboneSegmentationProcessorControl),
			new PropertyMetadata(PropertyChangedCallback));

		public override ToothPartTypeCollection DefaultVisibleToothParts => new ToothPartTypeCollection {ToothPartType.ImplantPlanningSegmentationObject};

		/// <summary>
		/// Everything in ToothPartTypeCollection.All except the segmentation object type.
		/// </summary>
		public override ToothPartTypeCollection DefaultInvisibleToothParts => [.. ToothPartTypeCollection.All.Minus(DefaultVisibleToothParts)];

		public override List<Type> DefaultVisibleViewerObjects => new List<Type> {typeof(DicomScan)};

		public override List<Type> DefaultInvisibleViewerObjects => new List<Type> {typeof(SplineCurveDrawingInterface), typeof(TextObject)};

		/// <summary>
		/// Reads the processor directly, so it needs a processor to be attached.
		/// </summary>
		public bool UserDecidedToDoBoneSegmentation => m_processor.UserDecidedToDoBoneSegmentation;

		private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			JawboneSegmentationProcessorControl control = (JawboneSegmentationProcessorControl)d;
			UpdateNextLabel(control, control.ShowEmbeddedNextStepControl);
		}

		public bool ShowEmbeddedNextStepControl
		{
			get => (bool) GetValue(ShowEmbeddedNextStepControlProperty);
			set => SetValue(ShowEmbeddedNextStepControlProperty, value);
		}


		private bool _isVisualizationMode;

		/// <summary>
		/// Entering visualization mode hides the segmentation mask. Either transition switches the
		/// processor's solid-critical rendering using the current bone threshold, and setting the
		/// same value again does nothing.
		/// </summary>
		public bool IsVisualizationMode
		{
			get => _isVisualizationMode;
			set
			{
				if (value == _isVisualizationMode) {
					return;
				}

				if (value) {
					ctSegmentationToolBoxControl.IsShowSegmentationMask = false;
				}

				_isVisualizationMode = value;
				EnableSolidCriticalMode(_isVisualizationMode);
				RaisePropertyChanged("IsVisualizationMode");
			}
		}


		public string AutoSegmentationToolTip
		{
			get {
				if (!IsAutoSegmentationAvailable) {
					return ConfigBase.Translation["DentalProcessors.JawboneSegmentationProcessor.AutoSegmentation.ToolTip.CloudConnectionFailed"];
				}
				
				return ConfigBase.Translation["DentalProcessors.JawboneSegmentationProcessor.AutoSegmentation.ToolTip.Start"];
			}
		}

		/// <summary>
		/// Automatic segmentation needs the backend online and the last model download not to have
		/// come back empty; both setters below re-raise this and the tool tip.
		/// </summary>
		public bool IsAutoSegmentationAvailable => IsCloudServiceOnline && !CloudDownloadFailed;

		public bool CloudDownloadFailed
		{
			get => _cloudDownloadFailed;
			set
			{
				if (value == _cloudDownloadFailed) {
					return;
				}

				_cloudDownloadFailed = value;
				RaisePropertyChanged("CloudDownloadFailed");
				RaisePropertyChanged("IsAutoSegmentationAvailable");
				RaisePropertyChanged("AutoSegmentationToolTip");
			}
		}

		public bool IsCloudServiceOnline
		{
			get => _isCloudServiceOnline;
			set
			{
				if (value == _isCloudServiceOnline) {
					return;
				}

				_isCloudServiceOnline = value;
				RaisePropertyChanged("IsCloudServiceOnline");
				RaisePropertyChanged("IsAutoSegmentationAvailable");
				RaisePropertyChanged("AutoSegmentationToolTip");
			}
		}

		/// <summary>
		/// Looks at both jaws, unlike SegmentationMeshAvailableForCurrentJaw; GetJaw must not
		/// return null here.
		/// </summary>
		public bool IsAnySegmentationMeshDefined => GetJaw().AllPartsOfType(ToothPartType.ImplantPlanningSegmentationObject).Any();
		/// <summary>
		/// Enabled only when at least one segmentation object exists and the helper allows the user
		/// to move at least one of them in implant planning mode.
		/// </summary>
		public bool IsAlignMeshButtonEnabled
		{
			get {
				Jaw jaw = Jaw;
				if (jaw == null) {
					return false;
				}

				List<ToothPart> segmentationObjects = jaw.AllPartsOfType(ToothPartType.ImplantPlanningSegmentationObject);
				if (!segmentationObjects.Any()) {
					return false;
				}

				return segmentationObjects.Any(ImplantPlanningHelper.ObjectIsAllowedToBeMovedByUserInImplantPlanningMode);
			}
		}

		public enum JawToWorkOn
		{
			Upper,
			Lower
		}

		/// <summary>
		/// Index 0 of the mode list is the semi-automatic mode; this is false before the XAML list
		/// box exists.
		/// </summary>
		public bool IsSemiAutomaticModeSelected => segmentationModeSelectionListBox != null && segmentationModeSelectionListBox.SelectedIndex == 0;

		public string AlignMeshButtonTooltip => IsAlignMeshButtonEnabled
			? ConfigBase.Translation["DentalProcessors.JawboneSegmentationProcessor.AlignMeshesTool.ToolTip"]
			: ConfigBase.Translation["DentalProcessors.JawboneSegmentationProcessor.AlignMeshesTool.Disabled.ToolTip"];


		/// <summary>
		/// First active mode in list order, falling back to Lower when no mode is active or the
		/// list is empty.
		/// </summary>
		public JawToWorkOn CurrentJaw => JawModes.FirstOrDefault(m => m.IsActive)?.JawModeType ?? JawToWorkOn.Lower;
		
		
		public JawboneSegmentationProcessorControl()
		{
			InitializeComponent();
			// Binds the XAML to this control's own properties.
			DataContext = this;
		}

		public override Task PrepareControlActionAsync()
		{
			ShowEmbeddedNextStepControl = true;
			
			// Taken before anything in this method can change the clipping, so shutdown restores
			// the state the user had before the step.
			_clippingBackup = new DicomDisplaySettingsModelBackup
			{
				Bounds = DicomDisplaySettingsModel.GetBounds(),
				UseUserDefinedAxesInsteadOfDefault = DicomDisplaySettingsModel.UseUserDefinedAxesInsteadOfDefault
			};
			
			// While this step is open, the user may move only segmentation objects; shutdown
			// resets this to null.
			ImplantPlanningHelper.AllowMovementOnlyOfThesePartsByUserFromOpenProcessor = new ToothPartTypeCollection(ToothPartType.ImplantPlanningSegmentationObject);
			base.PrepareControlAction();
			InitAsyncAwaitHelper();

			m_processor.PrepareAction();
			ctSegmentationToolBoxControl.Setup(this, m_processor, ToothPartType.ImplantPlanningSegmentationObject);
			(DentalCADWindow as DentalCADWindow)?.ShowGroupSelector();
			// Cloud availability needs both the backend and the bone filter service. When the
			// cloud is offline, the call below also moves the mode list to index 1.
			IsCloudServiceOnline = DentalServiceFactory.IsBackendOnline && RemoteBoneSenseFilterService.GetRequiredCloudServiceIsOnline();
			ShowNotificationAboutNotAvailableCloudServiceAndSwitchToFallbackIfNecessary();

			ListOfJawModes m = new ListOfJawModes();

			
			// Lower is added before Upper, so with Both the lower jaw starts active. The planning
			// jaw must be Both, LowerJawOnly or UpperJawOnly; otherwise the list stays empty and
			// First() below throws.
			_jawForPlanning = GetJaw().ImplantPlanningData.SelectedJawForPlanning;
			if (_jawForPlanning is JawType.Both or JawType.LowerJawOnly)
			{
				m.Add(new JawMode(JawToWorkOn.Lower, "ImplantPlanning.UpperorLower.LowerJawWhite", "SelectDICOMAlignmentWorkflowProcessorControl.DualJawPlanning.LowerJawButton"));
			}

			if (_jawForPlanning is JawType.Both or JawType.UpperJawOnly)
			{
				m.Add(new JawMode(JawToWorkOn.Upper, "ImplantPlanning.UpperorLower.UpperJawWhite", "SelectDICOMAlignmentWorkflowProcessorControl.DualJawPlanning.UpperJawButton"));
			}

			JawModes = m;

			JawModes.First().IsActive = true;

			// Starts from the scan's bone density reference value when it has one, and from the
			// application default otherwise; UpdateDicomDataValues then pushes that value to the
			// jaw settings, the DICOM object and the open views.
			BoneSlider.Value = DicomObject.GetDensityReferenceValue(VoxelationObject.density_t.Bone).HasValue
				? DicomObject.GetDensityReferenceValue(VoxelationObject.density_t.Bone).GetValueOrDefault() 
				: ApplicationSettingsProviderImplantPlanning.Instance.DefaultSuggestionDensityBone;

			UpdateDicomDataValues();

			DicomDisplaySettingsModel.RegisterOnPropertyChanged(this, OnDicomHeadScanBoundingBoxOChanged, "DicomHeadScanBoundingBoxO");
			this.RegisterOnPropertyChanged(this, OnSegmentationMeshAvailableForCurrentJawChanged, "SegmentationMeshAvailableForCurrentJaw");

			// Each handler is removed before it is added, which keeps a single subscription when
			// ReattachExistingProcessorAsync prepares the control again.
			EmbeddedNextStepControl.UseControlButtonClick -= EmbeddedNextStepControlOnUseControlButtonClick;
			EmbeddedNextStepControl.UseControlButtonClick += EmbeddedNextStepControlOnUseControlButtonClick;

			// Any IsActive or IsEnabled change on a mode refreshes jaw visibilities and the
			// current-jaw bindings.
			JawModes.ForEach(m => m.RegisterOnPropertyChanged(this, OnCurrentJawChanged));

			RestoreControlsForVisualizationParameters();
			
			rsClipPlaneX.DifferenceMode = true;
			rsClipPlaneY.DifferenceMode = true;
			rsClipPlaneZ.DifferenceMode = true;

			// Forces the setter past its equality guard, so solid-critical mode is explicitly
			// switched off and the bindings refresh.
			_isVisualizationMode = true;
			IsVisualizationMode = false;

			ImplantPlanningHelper.OpenImplantPlanningViewEvent -= OnOpenImplantPlanningView;
			ImplantPlanningHelper.OpenImplantPlanningViewEvent += OnOpenImplantPlanningView;
			// Loads the saved view arrangement for this processor; each open planning view then
			// sizes its cut texture to cover the DICOM object.
			ImplantPlanningProcessorBase.SetImplantPlanningViewUserArrangementsFromFile(Processor.ProcessorName, ImplantPlanningVisualizationPreset.JawBoneSegmentationPreset);

			foreach (ImplantPlanningView ipv in ImplantPlanningHelper.OpenedImplantPlanningViews)
			{
				ipv.AdjustCutTextureSizeToCoverDicomObject();
			}

			// Outside a wizard the user always works on the segmentation. Inside a wizard, this
			// happens only if a segmentation mesh already exists; otherwise the embedded next-step
			// prompt is shown first.
			SetUserDecidedToDoBoneSegmentation(!IsInsideWizard || IsAnySegmentationMeshDefined);

			RejectEnabled = true;

			BoneSlider.ValueChanged -= BoneSliderOnValueChanged;
			BoneSlider.ValueChanged += BoneSliderOnValueChanged;

			DicomObject.VisualizationParameterChangedEvent -= DicomObject_VisualizationParameterChangedEvent;
			DicomObject.VisualizationParameterChangedEvent += DicomObject_VisualizationParameterChangedEvent;
			
			DentalServiceFactory.ConnectivityChanged -= OnCloudServiceConnectivityChanged;
			DentalServiceFactory.ConnectivityChanged += OnCloudServiceConnectivityChanged;

			// Key 3 toggles the segmentation mask button, including unchecking it.
			RegisterHotkey(new HotkeyDefinition
			{
				Key = Key.D3,
				TargetControl = ShowHideSegmentationMaskButton,
				ToggleButtonAllowUncheckByHotkey = true
			});

			// Refreshes bindings that depend on translations and on the jaw modes just built.
			RaisePropertyChanged("EmbeddedControlDescription");
			RaisePropertyChanged("EmbeddedControlIcon");
			RaisePropertyChanged("EmbeddedControlInfoDescription");
			RaisePropertyChanged("EmbeddedControlTitle");
			RaisePropertyChanged("SegmentationMeshAvailableForCurrentJaw");
			RaisePropertyChanged("CurrentJaw");
			UpdateJawsVisibilities();
			UpdateAlignMeshButtonStatus();

			return Task.CompletedTask;
		}


		private void OnCurrentJawChanged(object sender, PropertyChangedEventArgs args)
		{
			UpdateJawsVisibilities();
			RaisePropertyChanged("SegmentationMeshAvailableForCurrentJaw");
			RaisePropertyChanged("CurrentJaw");
		}

		/// <summary>
		/// A segmentation part is visible only when its own upper or lower flag matches CurrentJaw;
		/// parts with neither flag set are hidden.
		/// </summary>
		private void UpdateJawsVisibilities()
		{
			Jaw.AllPartsOfType(ToothPartType.ImplantPlanningSegmentationObject).ForEach(p =>
			{
				p.Visible =  (p.IsUpper.GetValueOrDefault(false) && CurrentJaw == JawToWorkOn.Upper)   || (p.IsLower.GetValueOrDefault(false) && CurrentJaw == JawToWorkOn.Lower);
			});
		}

		/// <summary>
		/// Matches parts through their teeth, not through the part's own flags. Returns the first
		/// part of the given type with any tooth on the requested jaw, or null when there is no jaw
		/// or no match.
		/// </summary>
		public ToothPart GetFirstOrDefaultOfToothPartForJaw(ToothPartType tpt, JawToWorkOn jawToWorkOn)
		{
			List<ToothPart> parts = GetJaw()?.AllPartsOfType(tpt);

			switch (jawToWorkOn)
			{
				case JawToWorkOn.Upper:
					return parts?.FirstOrDefault(p => p.Teeth.Any(t => t.IsUpper.GetValueOrDefault(false)));

				case JawToWorkOn.Lower:
					return parts?.FirstOrDefault(p => p.Teeth.Any(t => t.IsLower.GetValueOrDefault(false)));
			}

			return null;
		}

		/// <summary>
		/// Undoes the subscriptions and helper state set up in PrepareControlActionAsync and
		/// disposes the edit and toolbox tools. Clipping is restored last, after the base shutdown,
		/// from the snapshot taken during preparation.
		/// </summary>
		protected override void ShutDownImplantProcessorControl()
		{
			ImplantPlanningHelper.AllowMovementOnlyOfThesePartsByUserFromOpenProcessor = null;
			ImplantPlanningHelper.OpenImplantPlanningViewEvent -= OnOpenImplantPlanningView;
			BoneSlider.ValueChanged -= BoneSliderOnValueChanged;
			DentalServiceFactory.ConnectivityChanged -= OnCloudServiceConnectivityChanged;
			(DentalCADWindow as DentalCADWindow)?.CloseToolWindow(typeof(Registration3DTool), false);
			JawModes.ForEach(m => m.UnRegisterPropertyChanged(this));
			CleanupMeshEditProcessor();
			CleanupCtSegmentationTool();
			base.ShutDownImplantProcessorControl();
			DicomDisplaySettingsService.RestoreDicomScanClippingBounds(DicomDisplaySettingsModel, _clippingBackup.Bounds, _clippingBackup.UseUserDefinedAxesInsteadOfDefault);
		}

		/// <summary>
		/// Points the processor at the current jaw's teeth and flushes its cached applicable teeth
		/// before preparing again, so jaw modes and teeth filters use fresh data. The skipped flags
		/// for both jaws are cleared afterwards.
		/// </summary>
		public override async Task ReattachExistingProcessorAsync(IProcessor processor)
		{
			await base.ReattachExistingProcessorAsync(processor);

			m_processor.Teeth = ((IProcessorControl)this).GetJaw().Teeth;
			m_processor.ApplicableTeethFlushCache();

			await PrepareControlActionAsync();
			ResetSkippedDefinitionInfo();
		}

		/// <summary>
		/// Returns false to keep the step open. If the user declined segmentation, jaws without a
		/// mesh are marked skipped. Otherwise a missing mesh prompts Skip (index 0) or Cancel
		/// (index 1), and any existing mesh needs a second approval before the processor is
		/// finalized and the control shut down.
		/// </summary>
		public override async Task<bool> AcceptAsync()
		{
			if (!await base.AcceptAsync())
			{
				return false;
			}

			if (!UserDecidedToDoBoneSegmentation)
			{
				SetSkippedDefinitionInfo(true);
			}
			else
			{
				// Example: planning Both with only a lower mesh yields UpperJawOnly, which selects
				// the upper-jaw text below; Invalid means no mesh is missing.
				JawType missing = IsSegmentationMeshMissingForAnyJaw();
				if (missing != JawType.Invalid)
				{
					var buttons = new List<MultiMessageBoxItemData>
					{
						new(ConfigBase.Translation["Skip"], ConfigBase.Translation["DentalProcessors.JawboneSegmentationProcessor.NoSegmentation.SkipDescription"], (ImageSource)ConfigBase.Icon["SkipIcon"]),
						new(ConfigBase.Translation["Cancel"], ConfigBase.Translation["DentalProcessors.JawboneSegmentationProcessor.NoSegmentation.CancelDescription"], (ImageSource)ConfigBase.Icon["Cancel.Icon"])
					};
					string title = Translation["DentalProcessors.JawboneSegmentationProcessor.NoSegmentation.Title"];
					string text = "";

					switch (missing)
					{
						case JawType.UpperJawOnly:
						{
							text = Translation["DentalProcessors.JawboneSegmentationProcessor.NoSegmentation.Text.Upper"];
							break;
						}
						case JawType.LowerJawOnly:
						{
							text = Translation["DentalProcessors.JawboneSegmentationProcessor.NoSegmentation.Text.Lower"];
							break;
						}

						case JawType.Both:
						{
							text = Translation["DentalProcessors.JawboneSegmentationProcessor.NoSegmentation.Text.Both"];
							break;
						}
					}

					// A result other than 0 or 1 falls through without marking anything skipped.
					int result = MultiMessageBoxMoveable.Show(title, text, buttons, MessageBoxImage.Exclamation);
					if (result == 0)
					{
						//skip 
						SetSkippedDefinitionInfo(true);
					}
					else if (result == 1)
					{
						//cancel 
						return false;
					}
				}

				// Shown whenever at least one jaw has a mesh, even after the user chose Skip for
				// the other jaw.
				if (IsSegmentationMeshForLowerJawDefined()||IsSegmentationMeshForUpperJawDefined())
				{
					var approvalButtons = new List<MultiMessageBoxItemData>
					{
						new(ConfigBase.Translation["DentalProcessors.JawboneSegmentationProcessor.Approval.OkTitle"], ConfigBase.Translation["DentalProcessors.JawboneSegmentationProcessor.Approval.OkDescription"], (ImageSource)ConfigBase.Icon["Ok.Icon"]),
						new(ConfigBase.Translation["DentalProcessors.JawboneSegmentationProcessor.Approval.CancelTitle"], ConfigBase.Translation["DentalProcessors.JawboneSegmentationProcessor.Approval.CancelDescription"], (ImageSource)ConfigBase.Icon["Cancel.Icon"])
					};
					string approvalTitle = Translation["DentalProcessors.JawboneSegmentationProcessor.Approval.Title"];
					string  approvalText= Translation["DentalProcessors.JawboneSegmentationProcessor.Approval.Text"];
					int result = MultiMessageBoxMoveable.Show(approvalTitle, approvalText, approvalButtons, MessageBoxImage.Exclamation);

					if (result == 0)
					{
						//Yes 
					}
					else if (result == 1)
					{
						//Return to definition 
						return false;
					}
				}
			}

			m_processor.FinalizeAction();
			ShutDownImplantProcessorControl();
			return true;
		}

		/// <summary>
		/// Inside a wizard with segmentation chosen, reject stays in the step. After confirmation
		/// it deletes both the full and the reduced segmentation meshes, clears the mask, tears
		/// down the tools and returns to the embedded prompt, then returns false. In every other
		/// case the control shuts down before the base reject runs.
		/// </summary>
		public override async Task<bool> RejectAsync()
		{
			if (IsInsideWizard && UserDecidedToDoBoneSegmentation)
			{
				if (AskForReject())
				{
					IsVisualizationMode = false;
					segmentationTab.IsSelected = true;
					Jaw jaw = ((IProcessorControl)this).GetJaw();
					jaw.AllPartsOfTypes(new ToothPartTypeCollection { ToothPartType.ImplantPlanningSegmentationObject, ToothPartType.ImplantPlanningSegmentationObjectReduced}).ForEach(RemoveMesh);
					ctSegmentationToolBoxControl.ClearSegmentation();
					CleanupMeshEditProcessor();
					CleanupCtSegmentationTool();

					SetUserDecidedToDoBoneSegmentation(false);
				}

				return false;
			}
		
			ShutDownImplantProcessorControl();
			await base.RejectAsync();
			return true;
		}


		/// <summary>
		/// Routes the async helper's busy display to asyncHelperControl, disables MainGrid while
		/// work runs and enables cancel; nothing is set up while no processor is attached.
		/// </summary>
		private void InitAsyncAwaitHelper()
		{
			if (Processor == null)
			{
				return;
			}
			
			AsyncAwaitHelper.HelperControl = asyncHelperControl;
			AsyncAwaitHelper.DisableTheseControlsWhileRunning = new List<FrameworkElement> { MainGrid };
			ProcessorAsyncSettings.ShowBusyControlWhileRunning = true;
			ProcessorAsyncSettings.EnableCancel = true;

			AsyncAwaitHelper.OnIsRunningChanged -= AsyncAwaitRunningChanged;
			AsyncAwaitHelper.OnIsRunningChanged += AsyncAwaitRunningChanged;
		}

		private void EnableSolidCriticalMode(bool enable_)
		{
			if(m_processor == null)
				return;

			// Passes the current bone slider threshold; a null slider value becomes 0.
			m_processor.SetSolidCriticalMode(enable_, (float)BoneSlider.Value.GetValueOrDefault(), 0.5f, 0.5f);
			GetScene().EnforceDrawSoon();
		}

		private void AsyncAwaitRunningChanged(object sender, AsyncAwaitHelper.AsyncToggledEventArgs args)
		{
			if(args == null || m_processor == null)
				return;

			// Follows the async helper: Accept is turned off when a run starts and back on when it
			// ends.
			AcceptEnabled = !args.IsRunning;
		}

		private void ResetSkippedDefinitionInfo()
		{
			ImplantPlanningData dat = GetJaw()?.ImplantPlanningData;
			if(dat != null)
			{
				dat.UpperJawBoneSegmentationWasSkippedByUser = false;
				dat.LowerJawBoneSegmentationWasSkippedByUser = false;
			}
		}

		/// <summary>
		/// Only jaws with no segmentation mesh get the flag, so a jaw that has a mesh is never
		/// marked skipped here.
		/// </summary>
		private void SetSkippedDefinitionInfo(bool skipped)
		{
			Jaw jaw = GetJaw();

			if (jaw == null || jaw.ImplantPlanningData == null)
			{
				return;
			}
			
			if (!IsSegmentationMeshForUpperJawDefined())
			{
				jaw.ImplantPlanningData.UpperJawBoneSegmentationWasSkippedByUser = skipped;
			}	

			if (!IsSegmentationMeshForLowerJawDefined())
			{
				jaw.ImplantPlanningData.LowerJawBoneSegmentationWasSkippedByUser = skipped;
			}
		}

		/// <summary>
		/// Any existing mesh for the current jaw is removed before the new one is built into tp. On
		/// OK the mesh gets an initial checksum, plus the threshold used and a modified flag for
		/// automatic segmentations. On any other result or a user cancel, tp is removed from the
		/// scene and the current-jaw mesh is removed again; other exceptions are not caught here.
		/// </summary>
		private async Task RunMeshCreationFromSegmentation()
		{
			ToothPart tp = new ToothPart(GetScene());
			CTSegmentationToolBoxProcessor.Result result = default;
			
			try
			{
				RemoveSegmentationMesh();
				using (AsyncAwaitHelper.CreateTemporarySetRunning())
				{
					// The mesh is built from the current jaw's teeth, with the configured minimum
					// triangle count and the clipped head-scan box.
					await AsyncAwaitHelper.callFuncAsync(() => result = ctSegmentationToolBoxControl.CreateMeshFromSegmentation(tp, AsyncAwaitHelper.WatchDog, GetTeethForCurrentJaw(), ApplicationSettingsProviderImplantPlanning.Instance.JawBoneSegmentationMinimumTriangleCount, DicomDisplaySettingsModel.DicomHeadScanBoundingBoxOClipped));

					if (result == CTSegmentationToolBoxProcessor.Result.OK)
					{
						var ipm = m_processor.GetVoxelationDicomSegmentationDataManager();
						
						if (ipm.IsCreatedAutomatically)
						{
							tp.SetMeshData_Double("AutomaticJawboneSegmentationThreshold", ipm.IsosurfaceThresholdUsedForAutomaticJawboneSegmentation);
							// Stores 0 only when IsModifiedManually is false; any other value
							// stores 1.
							tp.SetMeshData_Int("AutomaticJawboneSegmentationWasManuallyModified", ipm.IsModifiedManually != false ? 1 : 0);
						}
						tp.SetMeshData_String("JawboneMeshInitialChecksum", ImplantPlanningHelper.GetChecksumOfMesh(tp));

						RaisePropertyChanged("SegmentationMeshAvailableForCurrentJaw");
						RaisePropertyChanged("IsAnySegmentationMeshDefined");
					}
				}
			}
			catch (UserBreakException)
			{
				result = CTSegmentationToolBoxProcessor.Result.CancelledByUser;
			}

			if (result != CTSegmentationToolBoxProcessor.Result.OK)
			{
				GetScene().RemoveObject(tp, true);
				RemoveSegmentationMesh();
			}
		}

		/// <summary>
		/// Does nothing before the control is loaded. It activates the toolbox when the
		/// segmentation expander is open and the non-semi-automatic mode is selected, and
		/// deactivates it otherwise. It creates the embedded mesh editor when the mesh creation tab
		/// is selected, and finalizes and disposes it otherwise.
		/// </summary>
		private void UpdateMeshEditControl()
		{
			if (!IsLoaded)
			{
				return;
			}

			if (SegmentationExpander.IsExpanded && !IsSemiAutomaticModeSelected)
			{
				ctSegmentationToolBoxControl?.Activate();
			}
			else
			{
				CleanupCtSegmentationTool();
			}

			if (MeshCreationTab.IsSelected)
			{
				InitEditMeshProcessorControl();
				_meshEditProcessorControl?.ActivateCurrentSelectedMeshEditingTool();
			}
			else
			{
				_meshEditProcessorControl?.FinalizeMeshEditingTools();
				CleanupMeshEditProcessor();
			}

			RaisePropertyChanged("HasSegmentation");
		}

		/// <summary>
		/// The threshold is read from the slider before any await. Drawing is suppressed on the
		/// main scene and on each open planning view's secondary scene until finally disposes the
		/// locks. Cancel or failure clears the segmentation, and every outcome leaves visualization
		/// mode and shows the mask.
		/// </summary>
		private async Task RunAutomaticSegmentation()
		{
			List<Viewer.SuppressDrawLock> locks = new List<Viewer.SuppressDrawLock>();
			try
			{
				ReadOnlyMemory<byte>[] readOnlyMemories;
				float threshold = (float)BoneSlider.Value.GetValueOrDefault();
				using (AsyncAwaitHelper.CreateTemporarySetRunning())
				{
					locks.Add(GetScene().GetSuppressDrawLock());
					ImplantPlanningHelper.OpenedImplantPlanningViews.ForEach(delegate(ImplantPlanningView ipv)
					{
						locks.Add(ipv.SceneSecondary.GetSuppressDrawLock());
					});
					Task<List<ReadOnlyMemory<byte>>> task = RemoteBoneSenseFilterService.LoadRemoteModel("JawboneSegmentationProcessor.RunAutomaticSegmentation", AsyncAwaitHelper.WatchDog.CancellationToken);
					// Awaited through the async helper, so the watchdog's cancel token and busy
					// state apply to the download.
					List<ReadOnlyMemory<byte>> result = await AsyncAwaitHelper.AddExternalTaskAndAwait(task);
					readOnlyMemories = result.ToArray();
					await AsyncAwaitHelper.callFuncAsync(delegate
					{
						m_processor.CreateSegmentation(readOnlyMemories, threshold);
					});

					ImplantPlanningHelper.UpdateOpenImplantPlanningViews();
					// An empty download marks the cloud download as failed, which disables
					// automatic segmentation through IsAutoSegmentationAvailable.
					CloudDownloadFailed = readOnlyMemories.Length == 0;
					RaisePropertyChanged("AutoSegmentationToolTip");
				}
			}
			catch (UserBreakException)
			{
				ctSegmentationToolBoxControl.ClearSegmentation();
			}
			catch (Exception ex)
			{
				ctSegmentationToolBoxControl.ClearSegmentation();
				ErrorReporting.AddSessionEvent("Auto segmentation failed with: " + ex);
				SolverenMessageBox.Show(ConfigBase.Translation["DentalProcessors.JawboneSegmentationProcessor.AutoSegmentation.Failed.Text"]);
			}
			finally
			{
				locks.ForEach(l => l.Dispose());
				GetScene().EnforceDrawSoon();
				IsVisualizationMode = false;
				ctSegmentationToolBoxControl.IsShowSegmentationMask = true;
				RaisePropertyChanged("HasSegmentation");
			}
		}

		/// <summary>
		/// Creates the embedded edit processor only while none exists, and adds nothing if the
		/// factory returns other types. The edit processor is limited to segmentation objects. Only
		/// jaw modes that have a segmentation mesh stay enabled, and the first enabled mode is made
		/// active.
		/// </summary>
		private void InitEditMeshProcessorControl()
		{
			if (_meshEditProcessorControl == null || _meshEditProcessor == null)
			{
				_meshEditProcessorControl = ProcessorFactory.CreateControlAndProcessor(out IProcessor proc, typeof(EditMeshForImplantPlanningProcessor),
					m_processor.ApplicableTeeth) as EditMeshForImplantPlanningProcessorControl;
				_meshEditProcessor = proc as EditMeshForImplantPlanningProcessor;
				if (_meshEditProcessorControl == null || _meshEditProcessor == null)
				{
					return;
				}

				_meshEditProcessor.CalledFromExternalOnlyWithTheseToothPartTypes = new ToothPartTypeCollection(ToothPartType.ImplantPlanningSegmentationObject);

				_meshEditProcessorControl.ImplantPlanningFreeFormControl.ParentProcessor = Processor;
				editMeshGroup.Children.Add(_meshEditProcessorControl);

				List<ToothPart> parts = Jaw.AllPartsOfType(ToothPartType.ImplantPlanningSegmentationObject);

				JawModes.ForEach(m => m.IsEnabled = m.JawModeType is JawToWorkOn.Upper && parts.Any(p => p.IsUpper.GetValueOrDefault(false)) ||
				                                    m.JawModeType is JawToWorkOn.Lower && parts.Any(p => p.IsLower.GetValueOrDefault(false)));

				JawMode enabledMode = JawModes.FirstOrDefault(m => m.IsEnabled);
				if (enabledMode != null)
				{
					enabledMode.IsActive = true;
				}
			}
		}

		/// <summary>
		/// Removes the editor from the panel before disposing it, and re-enables every jaw mode.
		/// </summary>
		private void CleanupMeshEditProcessor()
		{
			if (_meshEditProcessorControl != null)
			{
				editMeshGroup.Children.Remove(_meshEditProcessorControl);
			}

			_meshEditProcessorControl?.Dispose();
			_meshEditProcessorControl = null;

			_meshEditProcessor?.Dispose();
			_meshEditProcessor = null;

			JawModes.ForEach(m =>
			{
				m.IsEnabled = true;
			});
		}

		private void CleanupCtSegmentationTool()
		{
			ctSegmentationToolBoxControl.Deactivate();
		}

		/// <summary>
		/// Rebuilds the clip slider ranges with the ignore flag set, so the range handlers do not
		/// write clipping back.
		/// </summary>
		private void RestoreControlsForVisualizationParameters()
		{
			ignore_slider_changed_events = true;
			UpdateDicomWindowIndependentSliderBoundaries();
			ignore_slider_changed_events = false;
		}

		/// <summary>
		/// Each axis spans the box center minus its axis length to the center plus its axis length;
		/// for example, center x 10 and length 40 give -30 to 50. The sliders are opened to the
		/// full range and then set to the model's current bounds.
		/// </summary>
		private void UpdateDicomWindowIndependentSliderBoundaries()
		{
			var bounds = DicomDisplaySettingsModel.DicomHeadScanBoundingBoxO;

			rsClipPlaneX.AbsoluteMin = bounds.Center.x - bounds.AxisLengths.x;
			rsClipPlaneX.AbsoluteMax = bounds.Center.x + bounds.AxisLengths.x;
			rsClipPlaneY.AbsoluteMin = bounds.Center.y - bounds.AxisLengths.y;
			rsClipPlaneY.AbsoluteMax = bounds.Center.y + bounds.AxisLengths.y;
			rsClipPlaneZ.AbsoluteMin = bounds.Center.z - bounds.AxisLengths.z;
			rsClipPlaneZ.AbsoluteMax = bounds.Center.z + bounds.AxisLengths.z;

			rsClipPlaneX.MinSlider = rsClipPlaneX.AbsoluteMin;
			rsClipPlaneX.MaxSlider = rsClipPlaneX.AbsoluteMax;
			rsClipPlaneY.MinSlider = rsClipPlaneY.AbsoluteMin;
			rsClipPlaneY.MaxSlider = rsClipPlaneY.AbsoluteMax;
			rsClipPlaneZ.MinSlider = rsClipPlaneZ.AbsoluteMin;
			rsClipPlaneZ.MaxSlider = rsClipPlaneZ.AbsoluteMax;

			updateClippingSliderValues();
		}

		/// <summary>
		/// The GetBounds values are handed to SetClippingFractions, matching the fractions that
		/// rsClip_RangeChanged computes.
		/// </summary>
		private void updateClippingSliderValues()
		{
			ignore_slider_changed_events = true;

			var cp = DicomDisplaySettingsModel.GetBounds();

			rsClipPlaneX.SetClippingFractions(cp.Min.x, cp.Max.x);
			rsClipPlaneY.SetClippingFractions(cp.Min.y, cp.Max.y);
			rsClipPlaneZ.SetClippingFractions(cp.Min.z, cp.Max.z);

			ignore_slider_changed_events = false;
		}

		private void SetClippingBounds(ABox3 bounds)
		{
			DicomDisplaySettingsService.ApplyDicomScanClipping(bounds, DicomDisplaySettingsModel);
			Scene.EnforceDrawLater();
		}

		/// <summary>
		/// Choosing segmentation hides the embedded next-step prompt, declining shows it, and the
		/// tools are rebuilt for the new state.
		/// </summary>
		private void SetUserDecidedToDoBoneSegmentation(bool b)
		{
			m_processor.UserDecidedToDoBoneSegmentation = b;
			ShowEmbeddedNextStepControl = !b;
			UpdateMeshEditControl();
		}

		private static void UpdateNextLabel(JawboneSegmentationProcessorControl control, bool skip)
		{
			control.WizardNextLabelIsCustomizedWithKey = skip ? "DentalProcessors.JawboneSegmentationProcessor.ButtonSkip" : null;
		}

		/// <summary>
		/// Names the jaw or jaws still without a segmentation mesh among those being planned.
		/// JawType.Invalid means none is missing, or the planning jaw is none of the handled
		/// values.
		/// </summary>
		private JawType IsSegmentationMeshMissingForAnyJaw()
		{
			if (_jawForPlanning == JawType.UpperJawOnly)
			{
				if (!IsSegmentationMeshForUpperJawDefined())
				{
					return JawType.UpperJawOnly;
				}

				return JawType.Invalid;
			}

			if (_jawForPlanning == JawType.LowerJawOnly)
			{
				if (!IsSegmentationMeshForLowerJawDefined())
				{
					return JawType.LowerJawOnly;
				}

				return JawType.Invalid;
			}

			if(_jawForPlanning == JawType.Both)
			{
				bool lower = IsSegmentationMeshForLowerJawDefined();
				bool upper = IsSegmentationMeshForUpperJawDefined();
			
				if(!lower)
				{
					if(!upper)
					{
						return JawType.Both;
					}

					return JawType.LowerJawOnly;
				}
				
				if(!upper)
				{
					return JawType.UpperJawOnly;
				}

				return JawType.Invalid; 
			}

			return JawType.Invalid; 
		}
		
		public ToothPart GetExtractedDICOMJawBoneSegmentationObjectReducedForCurrentJaw()
		{
			return GetFirstOrDefaultOfToothPartForJaw(ToothPartType.ImplantPlanningSegmentationObjectReduced, CurrentJaw);
		}

		public ToothPart GetExtractedDICOMJawBoneSegmentationObjectForCurrentJaw()
		{
			return GetFirstOrDefaultOfToothPartForJaw(ToothPartType.ImplantPlanningSegmentationObject, CurrentJaw);
		}

		/// <summary>
		/// Uses the part's own lower flag, unlike GetFirstOrDefaultOfToothPartForJaw, which checks
		/// its teeth.
		/// </summary>
		private bool IsSegmentationMeshForLowerJawDefined()
		{
			return GetJaw().AllPartsOfType(ToothPartType.ImplantPlanningSegmentationObject).Any(p => p.IsLower.GetValueOrDefault(false));
		}

		private bool IsSegmentationMeshForUpperJawDefined()
		{
			return GetJaw().AllPartsOfType(ToothPartType.ImplantPlanningSegmentationObject).Any(p => p.IsUpper.GetValueOrDefault(false));
		}

		private void UpdateAlignMeshButtonStatus()
		{
			RaisePropertyChanged("IsAlignMeshButtonEnabled");
			RaisePropertyChanged("AlignMeshButtonTooltip");
		}

		/// <summary>
		/// When the cloud is unavailable, the user is notified and the mode list moves to index 1,
		/// the selection for which IsSemiAutomaticModeSelected is false.
		/// </summary>
		private void ShowNotificationAboutNotAvailableCloudServiceAndSwitchToFallbackIfNecessary()
		{
			if(IsCloudServiceOnline)
			{
				return;
			}

			SolverenNotification.Show(
				ConfigBase.Translation["JawboneSegmentationProcessor.ShowInformationAboutMissingCloudService.Message"],
				ConfigBase.Translation["JawboneSegmentationProcessor.ShowInformationAboutMissingCloudService.Title"],
				MessageBoxImage.Information);

			if(segmentationModeSelectionListBox != null)
			{
				segmentationModeSelectionListBox.SelectedIndex = 1;
			}
		}

		/// <summary>
		/// Work for a newly opened planning view is queued on the UI dispatcher at Loaded priority.
		/// It applies this step's visualization modes and solid-critical state to that view and
		/// zooms the main scene to the scaled DICOM box.
		/// </summary>
		private void OnOpenImplantPlanningView(object sender, ImplantPlanningEventArgs eventArgs)
		{
			System.Windows.Application.Current.Dispatcher.InvokeAsync(
				delegate
				{
					m_processor.UpdateSecondaryViewVisualizationModes(eventArgs.ipv);
					m_processor.SetSolidCriticalModeForIpv(
						eventArgs.ipv,
						SwitchVisualization.IsChecked.GetValueOrDefault(),
						(float)BoneSlider.Value.GetValueOrDefault());
					
					if (Scene != null && DicomObject != null)
					{
						Scene.ZoomToBox(DicomObject.BoundingBoxO.GetScaled(ImplantPlanningHelper.DEFAULT_ZOOM_FACTOR_FOR_DICOM_OBJECT_AT_PROCESSOR_START));
					}
				},
				DispatcherPriority.Loaded);
		}

		public async void CreateMeshButton_OnClick(object sender, RoutedEventArgs e)
		{
			await RunMeshCreationFromSegmentation();
		}

		/// <summary>
		/// Returns early before a processor is attached and while an async operation runs. It also
		/// ignores SelectionChanged events bubbling up from selectors nested inside the tab
		/// control, whose OriginalSource differs from the sender.
		/// </summary>
		public void ActiveTabChanged(object sender, SelectionChangedEventArgs e)
		{
			//blocks the method from being executed during constructor
			if (m_processor == null || (AsyncAwaitHelper != null && AsyncAwaitHelper.IsRunningGUIState) || !Equals(e.OriginalSource, sender))
			{
				return;
			}

			IsVisualizationMode = false;
			UpdateJawsVisibilities();
			UpdateMeshEditControl();
		}

		private void SegmentationModeSelectionListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			IsVisualizationMode = false; 
			UpdateMeshEditControl();
			RaisePropertyChanged("IsSemiAutomaticModeSelected");
		}

		private void ctSegmentationToolBoxControl_BrushUpdated(object sender, RoutedEventArgs e)
		{
			RaisePropertyChanged("HasSegmentation");
		}

		private void DeleteSegmentationResult_Click(object sender, RoutedEventArgs e)
		{
			ctSegmentationToolBoxControl?.ClearSegmentation();
			RaisePropertyChanged("HasSegmentation");
		}

		public async void StartSegmentation_Click(object sender, RoutedEventArgs e)
		{
			await RunAutomaticSegmentation();
		}

		/// <summary>
		/// Ignored while the slider is set from code; a user change pushes the threshold out and
		/// switches to visualization mode.
		/// </summary>
		private void BoneSliderOnValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
		{
			if (ignore_slider_changed_events || sender != BoneSlider)
			{
				return;
			}
			UpdateDicomDataValues();

			IsVisualizationMode = true;
		}

		/// <summary>
		/// Copies the slider value to the jaw's iso-surface threshold setting when one exists, to
		/// the DICOM object's inner iso threshold, and to the implant density reference of each
		/// open planning view. A null slider value becomes 0 for the float targets.
		/// </summary>
		private void UpdateDicomDataValues()
		{
			if (GetJaw() != null)
			{
				if (GetJaw().DicomDataSettings != null)
				{
					GetJaw().DicomDataSettings.CurrentIsoSurfaceThresholdValue = BoneSlider.Value;
				}
				DicomObject.IsoInnerThreshold = (float)BoneSlider.Value.GetValueOrDefault();
			}

			ImplantPlanningHelper.OpenedImplantPlanningViews.ForEach(ipv =>
			{
				ipv.DicomObject.SetDensityReferenceValue(VoxelationObject.density_t.Implant, (float)BoneSlider.Value.GetValueOrDefault());
			});
		}

		/// <summary>
		/// Works in the reverse direction. A threshold change made on the DICOM object moves the
		/// slider under the ignore flag, so BoneSliderOnValueChanged does not write it back, then
		/// updates and redraws each open view. Skipped while SwitchVisualization is not visible.
		/// </summary>
		private void DicomObject_VisualizationParameterChangedEvent()
		{
			if (DicomObject == null || BoneSlider == null || !SwitchVisualization.IsVisible)
			{
				return;
			}

			ignore_slider_changed_events = true;
			BoneSlider.Value = DicomObject.IsoInnerThreshold;
			ignore_slider_changed_events = false;

			ImplantPlanningHelper.OpenedImplantPlanningViews.ForEach(ipv =>
			{
				ipv.DicomObject.SetDensityReferenceValue(VoxelationObject.density_t.Implant, DicomObject.IsoInnerThreshold);
				ipv.SceneSecondary.EnforceDrawSoon();
			});
		}

		/// <summary>
		/// Converts each slider's lower and upper values to fractions of its absolute range and
		/// applies the resulting box; for example, range -30 to 50 with lower value 10 gives (10 +
		/// 30) / 80 = 0.5.
		/// </summary>
		private void rsClip_RangeChanged(object sender, double rmin, double rmax)
		{
			if (ignore_slider_changed_events)
				return;

			if(Scene == null)
				return;

			Vec3 pmin = new Vec3((rsClipPlaneX.LowerValue - rsClipPlaneX.AbsoluteMin) / (rsClipPlaneX.AbsoluteMax - rsClipPlaneX.AbsoluteMin),
				(rsClipPlaneY.LowerValue - rsClipPlaneY.AbsoluteMin) / (rsClipPlaneY.AbsoluteMax - rsClipPlaneY.AbsoluteMin),
				(rsClipPlaneZ.LowerValue - rsClipPlaneZ.AbsoluteMin) / (rsClipPlaneZ.AbsoluteMax - rsClipPlaneZ.AbsoluteMin));

			Vec3 pmax = new Vec3((rsClipPlaneX.UpperValue - rsClipPlaneX.AbsoluteMin) / (rsClipPlaneX.AbsoluteMax - rsClipPlaneX.AbsoluteMin),
				(rsClipPlaneY.UpperValue - rsClipPlaneY.AbsoluteMin) / (rsClipPlaneY.AbsoluteMax - rsClipPlaneY.AbsoluteMin),
				(rsClipPlaneZ.UpperValue - rsClipPlaneZ.AbsoluteMin) / (rsClipPlaneZ.AbsoluteMax - rsClipPlaneZ.AbsoluteMin));

			SetClippingBounds(new ABox3 (pmin, pmax));
		}

		private void EmbeddedNextStepControlOnUseControlButtonClick(object sender, RoutedEventArgs e)
		{
			SetUserDecidedToDoBoneSegmentation(true);
		}

		/// <summary>
		/// While the embedded mesh editor exists, its result is returned and the base handling is
		/// not reached.
		/// </summary>
		public override bool HandleHotkey(object sender, Key key)
		{
			if (_meshEditProcessorControl != null)
			{
				return _meshEditProcessorControl.HandleHotkey(sender, key);
			}

			return base.HandleHotkey(sender, key);
		}

		private void DeleteSelectedMesh_Click(object sender, RoutedEventArgs e)
		{
			RemoveSegmentationMesh();
		}

		/// <summary>
		/// Removes both the full and the reduced segmentation mesh of the current jaw; RemoveMesh
		/// skips any that are absent.
		/// </summary>
		private void RemoveSegmentationMesh()
		{
			RemoveMesh(GetExtractedDICOMJawBoneSegmentationObjectForCurrentJaw());
			RemoveMesh(GetExtractedDICOMJawBoneSegmentationObjectReducedForCurrentJaw());
			RaisePropertyChanged("SegmentationMeshAvailableForCurrentJaw");
			RaisePropertyChanged("IsAnySegmentationMeshDefined");
		}

		/// <summary>
		/// Each removal redraws and refreshes the align-mesh button and the mesh-existence
		/// bindings.
		/// </summary>
		private void RemoveMesh(ToothPart tp)
		{
			if (tp == null)
			{
				return;
			}
			GetJaw().RemovePart(tp);
			
			GetScene().EnforceDrawSoon();
			RaisePropertyChanged("IsAnySegmentationMeshDefined");
			UpdateAlignMeshButtonStatus();
		}

		private async void LoadJawSegmentationMeshFromFileButton_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{
				await LoadJawSegmentationMeshFromFile();
			}
			catch (UserBreakException) //currently no special cancel button, so we just catch the exception
			{
			}
		}

		/// <summary>
		/// Nothing happens without a processor, a jaw, a scene and at least one tooth on the
		/// current jaw. If a mesh already exists, the user must first confirm replacement, and 1
		/// cancels. The old full and reduced meshes are removed only after a new part has loaded,
		/// so a cancelled file dialog keeps them; failures are logged to the session events.
		/// </summary>
		private async Task LoadJawSegmentationMeshFromFile()
		{
			if (m_processor == null || ((IProcessorControl) this).GetJaw() == null || GetScene() == null || !GetTeethForCurrentJaw().Any())
			{
				return;
			}

			try
			{
				ToothPart oldMesh = GetExtractedDICOMJawBoneSegmentationObjectForCurrentJaw();
				int result = 0;
				if (oldMesh != null)
				{
					List<MultiMessageBoxItemData> buttons = new List<MultiMessageBoxItemData>
					{
						new(ConfigBase.Translation["DentalProcessors.JawboneSegmentationProcessor.ReplaceMesh.Title"], ConfigBase.Translation["DentalProcessors.JawboneSegmentationProcessor.ReplaceMesh.OkDescription"], (ImageSource)ConfigBase.Icon["Ok.Icon"]),
						new(ConfigBase.Translation["Cancel"], ConfigBase.Translation["DentalProcessors.JawboneSegmentationProcessor.ReplaceMesh.CancelDescription"], (ImageSource)ConfigBase.Icon["Cancel.Icon"])
					};
					result = MultiMessageBoxMoveable.Show(ConfigBase.Translation["DentalProcessors.JawboneSegmentationProcessor.ReplaceMesh.Title"], ConfigBase.Translation["DentalProcessors.JawboneSegmentationProcessor.ReplaceMesh.Text"], buttons, MessageBoxImage.Exclamation);
				}

				if (result == 1)
				{
					return;
				}

				ToothPartType typeToBeLoaded = ToothPartType.ImplantPlanningSegmentationObject;
				string text = ConfigBase.Translation["LoadJaw"] + " " + ConfigBase.Translation[typeToBeLoaded.ToString()];
				ToothPart toothPart =
					await ImplantPlanningHelper.LoadToothPartByDialogAsync(((IProcessorControl) this).GetJaw(), GetScene(), text,
						typeToBeLoaded, GetTeethForCurrentJaw(),
						addIfNotPresent: true, applySceneTransformation: ApplicationSettings.AddRemoveMeshApplySceneMatrixFromConstructionInfo, fixSegmentationObjectNormals : true);

				if (toothPart != null)
				{
					toothPart.SetMeshData_String("JawboneMeshInitialChecksum", ImplantPlanningHelper.GetChecksumOfMesh(toothPart));
					// Renamed and retyped so the rest of this step finds it as the segmentation
					// object.
					toothPart.NameShort = "Segmentation";
					toothPart.PartType = typeToBeLoaded;
					RemoveMesh(oldMesh);
					RemoveMesh(GetExtractedDICOMJawBoneSegmentationObjectReducedForCurrentJaw());
				}

				RaisePropertyChanged("SegmentationMeshAvailableForCurrentJaw");
				RaisePropertyChanged("IsAnySegmentationMeshDefined");
				DicomObject.Visible = true;
				UpdateAlignMeshButtonStatus();
			}
			catch (Exception ex)
			{
				ErrorReporting.AddSessionEvent("Loading of jaw segmentation object from file in " + m_processor.GetType() + " failed due to: " + ex.Message);
			}
		}

		/// <summary>
		/// A tooth qualifies only when its lower and upper flags both equal the current jaw's; for
		/// Lower that means IsLower true and IsUpper false. A null flag matches neither jaw.
		/// </summary>
		private List<Tooth> GetTeethForCurrentJaw()
		{
			return m_processor.ApplicableTeeth.Where(t => t.IsLower == (CurrentJaw == JawToWorkOn.Lower) && t.IsUpper == (CurrentJaw == JawToWorkOn.Upper)).ToList();
		}

		/// <summary>
		/// Opens the 3D registration tool only if it is not already open. While it is open, the
		/// planning view preset is replaced, an overlay blocks this control and accept and reject
		/// are disabled; the window's Closed handler undoes all of this.
		/// </summary>
		private void OpenAlignMeshTool_Click(object sender, RoutedEventArgs e)
		{
			if (GetScene() == null || m_processor == null)
			{
				return;
			}

			bool isToolOpenRightNow = (DentalCADWindow as DentalCADWindow).IsToolWindowOpen(typeof(Registration3DTool), activateIfAvailableAndOpen: true)
				is DentalToolWindow;
			if (!isToolOpenRightNow)
			{
				_backupVisualizationPreset = ImplantPlanningHelper.CurrentImplantPlanningVisualizationPreset;
				ImplantPlanningHelper.CurrentImplantPlanningVisualizationPreset =
					new ImplantPlanningVisualizationPreset(
						new ImplantPlanningViewTypeCollection(unchecked((ImplantPlanningViewType)(-1))));

				Registration3DTool registration3DTool = new Registration3DTool(GetScene())
				{
					Registration3DAllowToMoveAllVisibleObjects = true,
					AllowRegistration3DToolAllowManualAlignment = true
				};
				((DentalCADWindow)DentalCADWindow).OpenToolWindow(registration3DTool).Closed += delegate
				{
					ImplantPlanningHelper.CurrentImplantPlanningVisualizationPreset = _backupVisualizationPreset;
					overlayRectangle.Visibility = Visibility.Collapsed;
					AcceptEnabled = true;
					RejectEnabled = true;
				};

				overlayRectangle.ShowingMessage = ConfigBase.Translation.StringFormat("UIBlockingOverlayShowingMessageText", ConfigBase.Translation["DentalHelperLib.Registration3DTool.Title"]);
				overlayRectangle.ShowingIcon = (ImageSource)ConfigBase.Icon["Alert.Circle.Outline.Icon_48x48"];
				overlayRectangle.Visibility = Visibility.Visible;

				AcceptEnabled = false;
				RejectEnabled = false;
			}
		}

		private void OnDicomHeadScanBoundingBoxOChanged(object sender, PropertyChangedEventArgs e)
		{
			updateClippingSliderValues();
		}

		private void JawboneSegmentationProcessorControl_OnLoaded(object sender, RoutedEventArgs e)
		{
			// Applies the skip label once the control has loaded, since the dependency property
			// callback fires only on changes.
			UpdateNextLabel(this, ShowEmbeddedNextStepControl);
		}

		private void SegmentationExpander_OnExpanded(object sender, RoutedEventArgs e)
		{
			UpdateMeshEditControl();
		}

		private void SegmentationExpander_OnCollapsed(object sender, RoutedEventArgs e)
		{
			UpdateMeshEditControl();
		}

		private void OnSegmentationMeshAvailableForCurrentJawChanged(object sender, PropertyChangedEventArgs e)
		{
			// The DICOM scan is shown only while the current jaw has no segmentation mesh.
			DicomObject.Visible = !SegmentationMeshAvailableForCurrentJaw;
		}

		/// <summary>
		/// Handled on the UI thread. When the service is back online, the feature list is refreshed
		/// before the combined cloud state is recomputed and the fallback notification is shown if
		/// needed.
		/// </summary>
		private void OnCloudServiceConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
		{
			Dispatcher.BeginInvoke(async () =>
			{
				if (e == null || m_processor == null)
					return;

				if (e.IsOnline)
				{
					await DentalServiceFactory.MonitoringServiceInstance?.GetFeatures(false);
				}
				IsCloudServiceOnline = e.IsOnline && RemoteBoneSenseFilterService.GetRequiredCloudServiceIsOnline();
				ShowNotificationAboutNotAvailableCloudServiceAndSwitchToFallbackIfNecessary();
			});
		}
	}


}
