/*
 * Holds the state and part of the behaviour of a WPF control that drives a freeform processor. It
 * keeps references to the processor, viewer and scene, flags and backups for paint-and-pull,
 * attachments, splines and the registration brush, and the named elements declared in its XAML.
 * The constructor loads the XAML, binds the control to itself and subscribes to two static events
 * with remove-then-add. It also watches UserControl registration: when a SpaceRuler registers or
 * unregisters, it replaces the FreeformingLockDemandedBySpaceRuler delegate and shows or hides the
 * ruler's lock toggle. The tab-changing helpers forward to an OnChangingTab object and treat a
 * null or disposed one as "not changing tab".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessorControls.AdjustingOcclusions;
using DentalProcessorControls.Utility;
using DentalProcessors;

namespace DentalProcessorControls
{
	public partial class FreeformProcessorControl : IProcessorControl, IFreeformProcessorControl, ICanDropFilesToMainWindow, IAllowArticulatorResimulate, ISupportAutoHideViewObstructions, IUserControlRegistrationObserver, ISelfTest
	{
		/// <summary>
		/// Backing field for MinThicknessSpecialHandlingViewModel. It stays null until the getter
		/// first runs or a value is set.
		/// </summary>
		private DentalProcessors.ViewModels.Interface.MinThickness.IMinThicknessSpecialHandlingViewModel  _minThicknessSpecialHandlingViewModel;
		bool _pullToNeighbor;
		DentalData.Scene _scene;
		private DentalProcessors.FreeformProcessor m_processor;
		private DentalBaseDotNet.Viewer m_Viewer;

		bool _warnedPontic;
		bool _warnedOcclusion;
		bool _warnedApproximal;
		bool _isPaintAndPullMovingPartsBandOnOnMouseDownObjectPainted;

		private DentalHelperLib.DistanceToAntagonistVisualizationLock _distanceToAntagonistVisualizationLock;

		DentalProcessors.TextStructureSettings _unfinishedTextStructureSettings;
		bool _isAttachmentUndoRedoEnabled;

		/// <summary>
		/// Tab-change tracker that the helpers in the Tab changing region consult. A null or
		/// disposed instance makes each of those helpers return false, so they never touch a
		/// disposed object.
		/// </summary>
		private FreeformProcessorControl.OnChangingTab  _isOnChangingTab;

		#region Possible part types for adaption to gingiva
		/// <summary>
		/// Initialised in the constructor from PossiblePartTypesForAdaptionToGingivaTranslated,
		/// together with the selected collection below. Both start with the same items, so at first
		/// every possible part type counts as selected.
		/// </summary>
		private ObservableCollection<ToothPartTypeTranslated> _possiblePartTypesForAdaptionToGingiva;
		/// <summary>
		/// A separate ObservableCollection built from the same source list. Adding or removing
		/// items here leaves the full list at the field above unchanged, although both collections
		/// hold the same item objects.
		/// </summary>
		private ObservableCollection<ToothPartTypeTranslated> _selectedPossiblePartTypesForAdaptionToGingiva;
		#endregion

		private bool wasInAttachmentMode = false;
		private bool wasInAttachmentModeOnce = false;

		private bool  m_prepareActionExecuted;
		private System.Windows.Controls.Expander  _collapsingExpander;
		private bool  _TabControl_SelectionChanged_Executed_With_ViewerEvents_Initialized;
		private bool  _hadOrthoReducedTeethOnStart;
		private bool _prepareFinished;

		bool _isRunning;

		#region Freeform mesh deformation area visualization
		bool _showDeformationAreaEnabled;
		private DentalBaseDotNet.ViewerObject  lastViewerObjectWithFreeformAreaVisualization;
		#endregion

		#region DeformableFreeform extensions
		bool _DeformableFreeformSomethingPaintedWithBrush;
		#endregion

		bool _hasReducedParts;

		#region Temporary function state and locks
		bool _isReattached;
		#endregion

		private DentalBaseDotNet.FeatureLabel m_HoldAttachmentsFeatureLabelAppliedEver;
		/// <summary>
		/// Held through a WeakReference, so this field does not keep the tooth part alive. Readers
		/// must use TryGetTarget and handle the case where the part has already been collected.
		/// </summary>
		WeakReference<DentalData.ToothPart> _paintAndPullCurrentlyAffectedToothPart;
		private DentalData.ToothPart _p_OnMouseDownObject_LastPart;

		/// <summary>
		/// A three-state backup of the gingiva-thickness check box. null, true and false are
		/// distinct, so "nothing stored" can be told apart from a stored unchecked state.
		/// </summary>
		private bool? GingivaThicknessFreeCheckBoxIsCheckedBackupForPaintAndPullTurnOff;

		private bool changedSomething;
		private bool needMinThicknessUpdateFromPreviousSteps;

		#region Registration3DTool
		private DentalHelperLib.DentalToolWindow  m_Registration3DToolBrushWindow;
		private Registration3DToolBrush m_Registration3DToolBrush;
		/// <summary>
		/// Lock object for the temporary SollaDor render-effect disabling tied to the registration
		/// brush. It is held as a field so it can be released later rather than in the scope that
		/// created it.
		/// </summary>
		private DentalHelperLib.RenderEffectProvider.SollaDorTemporaryDisabledLock registrationBrushSollaDorLock;
		#endregion

		private System.Windows.Controls.RadioButton   _paintPullAdvancedLastChecked;

		bool _inScrollMode;

		int _DisablePreformVisualizationLockCount;

		private DentalBaseDotNet.Viewer.SuppressDrawLock m_SuppressDrawLock;

		#region Attachments
		private BarProfileFileXML.AttachmentLibraryEntry  _lastUsedAttachmentLibraryEntry;
		private DentalData.ToothPart  _CurrentAttachment;
		private bool  _AddSubtractModeChangedWhileCurrentAttachmentLoaded;

		private BarProfileConfiguratorControl  m_AttachmentBarProfileConfiguratorControl;
		private DentalHelperLib.DentalToolWindow  m_AttachmentBarProfileConfiguratorControlWindow;
		private System.Windows.Controls.CheckBox  m_AttachmentIgnoreFilterCheckBox;
		private TextAttachmentConfiguratorControl  m_TextAttachmentConfiguratorControl;
		private System.Windows.Controls.ComboBoxItem  m_AttachmentLoadFromFileButtonCI;
		private DentalBaseDotNet.ViewerObject  m_AttachmentLoadFromFileButtonLast;
		/// <summary>
		/// Illumination acquisitions collected for attachment display. They are kept in a list so
		/// they can be given back together.
		/// </summary>
		private List<DentalBaseDotNet.ViewerObject.IlluminationAcquiration>  _attachment_illumns;
		private DentalBaseDotNet.AsyncOperationWatchDog  attachmentAsyncOperationWatchDog;
		/// <summary>
		/// Thread object for attachment add/remove work. WPF elements such as the named fields
		/// below may only be touched on the dispatcher thread, so work done on this thread has to
		/// marshal back before updating them.
		/// </summary>
		private Thread  attachmentAddRemoveThread;
		/// <summary>
		/// Cache instance for LoadAttachmentProcessor, kept on the control so it lasts across calls
		/// instead of being rebuilt each time.
		/// </summary>
		private DentalProcessors.LoadAttachmentProcessor.Cache  _LoadAttachmentProcessorCache;
		#endregion

		#region Splines
		private DentalBaseDotNet.SplineCurveDrawingInterface  m_AttachmentSplineCurve;
		#endregion

		#region Smile design with Freeforming
		/// <summary>
		/// Backup of viewer-object and scene properties for smile design with freeforming. It is
		/// stored so the properties can be restored after the temporary changes end.
		/// </summary>
		private DentalHelperLib.ViewerObjectAndScenePropertiesBackup  _ViewerObjectAndScenePropertiesBackup;
		#endregion

		#region Smile design library
		private DentalProcessors.BrushSelectionUndoRedo  _BiteSplintBrushSelectionUndoRedo;
		#endregion

		#region Messaging
		private DentalHelperLib.DentalToolWindow  _popUp;
		#endregion

		private bool _SelectionBrushIsActive;
		/// <summary>
		/// Copy of the anatomic tab's freeform settings, taken so they can be put back later.
		/// </summary>
		private DentalBaseDotNet.FreeformSettings _tabItemAnatomicFreeformSettingBackup;
		private ProductionBlankProcessorControl m_ProductionBlankProcessorControl;

		private DentalProcessorControls.TotalProsthesis.TotalProsthesisRenderEffectHelper.RenderEffectHolder  _TotalProsthesisRenderEffectHolder;

		private string _GingivaThicknessFreeCheckBoxContent;
		/// <summary>
		/// A DispatcherTimer raises Tick on the dispatcher thread, so its handler may update UI
		/// elements directly.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer _redrawElasticBandTimer;
		private DentalBaseDotNet.SplineCurveDrawingInterface  m_spline;
		private DentalProcessors.FreeformApproximalBlockoutVisualizer _blockoutVisualizer;

		#region Named elements
		/// <summary>
		/// Named elements declared in the XAML. They are null until InitializeComponent has run,
		/// which is why the constructor calls it before touching buttonAdaptAllFree or
		/// buttonAdaptAllAnatomic.
		/// </summary>
		internal FreeformProcessorControl ThisUI;
		internal System.Windows.Controls.Grid RootGrid;
		internal System.Windows.Controls.TabControl mainTabControl;
		internal System.Windows.Controls.TabItem tabItemFreeform;
		internal System.Windows.Controls.ContentControl popupFreeform;
		internal System.Windows.Controls.Grid buttonAdaptAllFreePanel;
		internal System.Windows.Controls.Button buttonAdaptAllFree;
		internal UndoRedoControl undoRedoControlFreeform;
		internal System.Windows.Controls.DockPanel pnlFreeform;
		internal System.Windows.Controls.RadioButton buttonAddRemoveMaterial;
		internal DentalGUIHelper.AutoSizingTextBlock labelAddRemoveMaterial;
		internal System.Windows.Controls.RadioButton buttonSmoothFlatten;
		internal DentalGUIHelper.AutoSizingTextBlock labelSmoothFlatten;
		internal System.Windows.Controls.RadioButton btnAdaptMode;
		internal System.Windows.Controls.StackPanel pnlAdaptContent;
		internal System.Windows.Controls.Grid surgicalGuideSelectionFreeformHeaderIcon;
		internal DentalProcessorControls.Utility.ToothPartTypeSelector surgicalGuideSelectionFreeform;
		internal System.Windows.Controls.StackPanel brushContent;
		internal DentalGUIHelper.ValueSlider StrengthSlider;
		internal DentalGUIHelper.ValueSlider BrushSlider;
		internal System.Windows.Controls.StackPanel BrushStylePanel;
		internal System.Windows.Controls.RadioButton tbDefaultBrush;
		internal System.Windows.Controls.Image BrushIcon;
		internal System.Windows.Controls.RadioButton tbPointOfKnife;
		internal System.Windows.Controls.Image PointOfKnifeIcon;
		internal System.Windows.Controls.RadioButton tbCylinder;
		internal System.Windows.Controls.Image ZylinderIcon;
		internal System.Windows.Controls.CheckBox checkBoxFreeformEmergenceProfiles;
		internal System.Windows.Controls.CheckBox checkBoxShowBrush;
		internal System.Windows.Controls.Expander brushExpander;
		internal System.Windows.Controls.StackPanel adaptationPanel;
		internal DentalProcessorControls.AdjustingOcclusions.AdjustingOcclusionsControl adaptControl;
		internal System.Windows.Controls.Expander panelHoldInFree;
		internal System.Windows.Controls.Primitives.UniformGrid panelHoldInFreeAttachments;
		internal System.Windows.Controls.CheckBox checkBoxHoldAttachmentsFree;
		internal System.Windows.Controls.CheckBox checkBoxHoldAttachmentsEverythingElseFree;
		internal System.Windows.Controls.CheckBox chbFreeformModelProcessorFixPreparations;
		internal System.Windows.Controls.CheckBox checkBoxVisualizeThickness;
		internal System.Windows.Controls.Grid falseColorBarGrid;
		internal DentalHelperLib.FalseColorBar falseColors;
		internal DentalHelperLib.FalseColorBar FalseColorBarThicknessFree;
		internal System.Windows.Controls.StackPanel VirtualGingivaFreeGroup;
		internal System.Windows.Controls.StackPanel GingivaThicknessFreeGroup;
		internal System.Windows.Controls.Button GingivaAdaptToThimbleCrown;
		internal System.Windows.Controls.CheckBox FreeformGingivaHoldBottom;
		internal System.Windows.Controls.StackPanel GingivaThicknessFreeGroupWithoutChaeckBox;
		internal System.Windows.Controls.DockPanel boxGingivaThicknessEnforceFreeCheckBox;
		internal System.Windows.Controls.CheckBox GingivaThicknessEnforceFreeCheckBox;
		internal DentalGUIHelper.ValueSlider MinimumVirtualGingivaThicknessSlider;
		internal System.Windows.Controls.TextBlock tbDescription;
		internal System.Windows.Controls.CheckBox GingivaThicknessFreeCheckBox;
		internal DentalHelperLib.FalseColorBar GingivaDesignFalseColorBarThicknessFree;
		internal DentalGUIHelper.ValueSlider MaxGingivaThicknessFreeSlider;
		internal System.Windows.Controls.StackPanel GingivaFreeformWithPinkProductionBlankArea;
		internal System.Windows.Controls.CheckBox FreeformGingivaStayInPinkAreaCheckbox;
		internal System.Windows.Controls.Button FreeformGingivaAdaptInPinkAreaButton;
		internal System.Windows.Controls.Grid SurgicalGuideVisualizationsGroupFree;
		internal System.Windows.Controls.StackPanel SurgicalGuideVisualizationsGroup;
		internal System.Windows.Controls.Primitives.ToggleButton checkBoxFreeformProtectedAreas;
		internal System.Windows.Controls.Primitives.ToggleButton surgicalGuideFreeformVisualizeStackedGuideIntersections;
		internal System.Windows.Controls.Primitives.ToggleButton surgicalGuideFreeformVisualizeThickness;
		internal DentalGUIHelper.RangeSlider SurgicalGuideFreeformThicknessRangeSlider;
		internal DentalHelperLib.FalseColorBar SurgicalGuideFreeformThicknessFalseColorBar;
		internal System.Windows.Controls.StackPanel panelSwappingOtherControlsItemsBetweenTabsFree;
		internal System.Windows.Controls.ComboBox comboboxFreeformHoldFixedTopOrBottomOrNone;
		internal System.Windows.Controls.ComboBoxItem comboboxFreeformHoldFixedNone;
		internal System.Windows.Controls.ComboBoxItem comboboxFreeformHoldFixedBottom;
		internal System.Windows.Controls.ComboBoxItem comboboxFreeformHoldFixedTop;
		internal System.Windows.Controls.TabItem tabItemAnatomic;
		internal System.Windows.Controls.Grid buttonAdaptAllAnatomicPanel;
		internal System.Windows.Controls.Button buttonAdaptAllAnatomic;
		internal System.Windows.Controls.StackPanel panelSwappingOtherControlsItemsBetweenTabsAnatomic;
		internal UndoRedoControl undoRedoControlAnatomic;
		internal UndoRedoControl undoRedoControlFormWithBrush;
		internal System.Windows.Controls.Grid surgicalGuideSelectionAnatomicHeaderIcon;
		internal DentalProcessorControls.Utility.ToothPartTypeSelector surgicalGuideSelectionAnatomic;
		internal System.Windows.Controls.Expander surgicalGuidePresetsExpander;
		internal System.Windows.Controls.Expander expanderPresets;
		internal System.Windows.Controls.StackPanel anatomicPresetsContent;
		internal System.Windows.Controls.RadioButton DeformCuspTips;
		internal System.Windows.Controls.Image DeformCuspsImg;
		internal System.Windows.Controls.TextBlock labelDeformCusps;
		internal System.Windows.Controls.RadioButton DeformToothParts;
		internal System.Windows.Controls.Image DeformToothPartsImg;
		internal System.Windows.Controls.Image DeformProstheticBasePartsImg;
		internal System.Windows.Controls.TextBlock labelDeformToothParts;
		internal System.Windows.Controls.RadioButton DeformEntireTooth;
		internal System.Windows.Controls.Image DeformEntireToothImg;
		internal System.Windows.Controls.Image DeformEntireProstheticBaseImg;
		internal System.Windows.Controls.TextBlock labelDeformEntireTooth;
		internal System.Windows.Controls.RadioButton DeformRidge;
		internal System.Windows.Controls.Image DeformRidgeImg;
		internal DentalGUIHelper.ValueSlider freeformBrushMaxDistance;
		internal System.Windows.Controls.StackPanel panelAnatMovementRestrictionAndFixedLabels;
		internal System.Windows.Controls.Primitives.UniformGrid MovementRestrictionGrid;
		internal System.Windows.Controls.Primitives.ToggleButton radioButtonOcclusal;
		internal System.Windows.Controls.Primitives.ToggleButton checkBoxHoldCusps;
		internal System.Windows.Controls.Primitives.ToggleButton checkBoxHoldEquator;
		internal System.Windows.Controls.Primitives.ToggleButton checkBoxHoldAttachments;
		internal System.Windows.Controls.CheckBox checkBoxHoldFissures;
		internal DentalHelperLib.FalseColorBar FalseColorBarThicknessAnatomic;
		internal System.Windows.Controls.StackPanel VirtualGingivaAnatomicGroup;
		internal System.Windows.Controls.Button bContinueWithShrinkGingiva;
		internal System.Windows.Controls.Grid SurgicalGuideVisualizationsGroupAnatomic;
		internal System.Windows.Controls.Expander expanderCustom;
		internal System.Windows.Controls.RadioButton buttonMarkPassiveDynamicParts;
		internal System.Windows.Controls.Border rectangleMarkPassiveDynamicParts;
		internal System.Windows.Controls.RadioButton buttonMarkActiveDynamicParts;
		internal System.Windows.Controls.Border rectangleMarkActiveDynamicParts;
		internal System.Windows.Controls.RadioButton buttonMarkStaticParts;
		internal System.Windows.Controls.Border rectangleMarkStaticParts;
		internal System.Windows.Controls.RadioButton buttonMarkPassiveDynamicPartsBasic;
		internal System.Windows.Controls.RadioButton buttonActivateDeformMode;
		internal DentalGUIHelper.ImageAndTextToggleButton btnShowDistanceToAntagonists;
		internal System.Windows.Controls.Grid gridBrushSize;
		internal DentalGUIHelper.ValueSlider FreeformBrushSlider;
		internal DentalGUIHelper.ValueSlider sliderActiveDynamicBoundary;
		internal System.Windows.Controls.Button btnPaintAndPullEditingMode;
		internal System.Windows.Controls.CheckBox chbKeepStaticpartsFixedInFreeformTab;
		internal System.Windows.Controls.Primitives.UniformGrid gridResetInvert;
		internal System.Windows.Controls.Button buttonReset;
		internal System.Windows.Controls.Button buttonInvert;
		internal System.Windows.Controls.DockPanel gridCloseAll;
		internal System.Windows.Controls.Button buttonFillNotchMode;
		internal System.Windows.Controls.Button buttonFillNotch;
		internal System.Windows.Controls.ContextMenu dropdownPlaneDefinition;
		internal System.Windows.Controls.ComboBox comboFillNotchMode;
		internal System.Windows.Controls.ComboBox comboBoxAdvancedMode;
		internal System.Windows.Controls.ComboBoxItem NoAdvancedBrushModeSelected;
		internal System.Windows.Controls.ComboBoxItem splineMode;
		internal System.Windows.Controls.ComboBoxItem offsetMode;
		internal System.Windows.Controls.Button applyOffset;
		internal DentalGUIHelper.ValueSlider sliderOffset;
		internal System.Windows.Controls.Button clearSplineCurve;
		internal System.Windows.Controls.Button markElasticBand;
		internal DentalGUIHelper.ValueSlider sliderSplineActiveDynamicBoundary;
		internal System.Windows.Controls.ContentControl popupAnatomic;
		internal System.Windows.Controls.TabItem tabAttachments;
		internal UndoRedoControl undoRedoAttachmentChanges;
		internal System.Windows.Controls.ListBox AttachmentModeListBox;
		internal System.Windows.Controls.ScrollViewer AttachmentContentScroller;
		internal System.Windows.Controls.Label label2;
		internal System.Windows.Controls.ComboBox comboBox1;
		internal System.Windows.Controls.Label label3;
		internal System.Windows.Controls.ComboBox comboBox2;
		internal System.Windows.Controls.RadioButton attachment_radioMove;
		internal System.Windows.Controls.Image MoveAttachmentIcon;
		internal System.Windows.Controls.RadioButton attachment_radioRot;
		internal System.Windows.Controls.Image RotateAttachmentIcon;
		internal System.Windows.Controls.RadioButton attachment_checkBoxAllowInsertionScaling;
		internal System.Windows.Controls.Image ScaleAttachmentIcon;
		internal UndoRedoControl attachmentUndoRedo;
		internal System.Windows.Controls.GroupBox panelAttachmentAxis;
		internal System.Windows.Controls.Button attachmentInsertionFromDesign;
		internal System.Windows.Controls.Button attachmentInsertionFomViewButton;
		internal System.Windows.Controls.Primitives.ToggleButton attachmentInsertionFomSurfaceNormal;
		internal System.Windows.Controls.DockPanel panelCutOnBiteSplintBottom;
		internal System.Windows.Controls.CheckBox cbAttachmentCutOnBiteSplintBottom;
		internal System.Windows.Controls.Grid panelDistanceToGingiva;
		internal DentalGUIHelper.ValueSlider AttachmentAdaptToGingivaDistanceSlider;
		internal System.Windows.Controls.CheckBox cbAttachmentAdaptToGingivaDistanceSlider;
		internal System.Windows.Controls.StackPanel TextAttachmentControls;
		internal System.Windows.Controls.DockPanel panelAttachmentAllowTouchAnything;
		internal System.Windows.Controls.CheckBox cbAttachmentAllowTouchAnything;
		internal System.Windows.Controls.Image MedicalPrototypeWarningIcon;
		internal System.Windows.Controls.StackPanel panelAttachmentActions;
		internal System.Windows.Controls.Button attachmentAddButton;
		internal System.Windows.Controls.Button attachmentReplaceButton;
		internal DentalGUIHelper.ExostyleProgressBar attachmentProgressBar;
		internal System.Windows.Controls.TabItem tabAnatomicSplitCrownMinThicknessSlider;
		internal System.Windows.Controls.TextBlock tbAnatomicSplitCrownMinThickness;
		internal DentalGUIHelper.ValueSlider sldAnatomicSplitCrownMinThickness;
		internal System.Windows.Controls.Button btnAnatomicSplitCrownMinThickness;
		internal System.Windows.Controls.TabItem tabSurgicalGuideAdaption;
		internal System.Windows.Controls.Primitives.ToggleButton cutIntersectingAreasOfStackedGuides;
		internal System.Windows.Controls.Button cutIntersectingAreasBetweenStackedGuides;
		internal DentalHelperLib.AsyncAwaitHelperControl asyncHelperControlForGuideAdaption;
		internal UndoRedoControl undoRedoControlSurgicalGuideAdapt;
		internal System.Windows.Controls.Grid PopupContent;
		internal System.Windows.Controls.StackPanel pnlElements;
		internal DentalGUIHelper.ValueSlider sliderSelectionBrushSize;
		internal System.Windows.Controls.Button SelectAll;
		internal System.Windows.Controls.Button DeselectAll;
		internal System.Windows.Controls.Button InvertSelection;
		internal System.Windows.Controls.Button MarkAutomatic;
		internal DentalGUIHelper.MultipleChoiceComboBox cbPossiblePartTypesForAdaptionToGingiva;
		internal System.Windows.Controls.Primitives.ToggleButton btnEnableBrush;
		internal System.Windows.Controls.Image SelectionBrushTurnOffIcon;
		#endregion

		/// <summary>
		/// Resolves the view model lazily. On the first get, ?? finds the field null, asks the
		/// dependency locator for an IMinThicknessSpecialHandlingViewModel, stores the result and
		/// returns it. Later gets return the cached instance. Assigning null through the setter
		/// makes the next get resolve again.
		/// </summary>
		public DentalProcessors.ViewModels.Interface.MinThickness.IMinThicknessSpecialHandlingViewModel MinThicknessSpecialHandlingViewModel
		{
			get => _minThicknessSpecialHandlingViewModel ?? (_minThicknessSpecialHandlingViewModel = DentalConfig.Ioc.DependencyLocator.GetDependency<DentalProcessors.ViewModels.Interface.MinThickness.IMinThicknessSpecialHandlingViewModel>());
			set => _minThicknessSpecialHandlingViewModel = value;
		}

		/// <summary>
		/// Reacts only to UserControl instances whose exact runtime type is in ObservableTypes.
		/// GetType is compared by equality, so a subclass of SpaceRuler does not pass the Contains
		/// test. For a matching ruler, the freeforming-lock delegate is replaced and the ruler's
		/// lock toggle is shown on registration and hidden on unregistration.
		/// </summary>
		void IUserControlRegistrationObserver.Update(object control, bool registeredElseUnregistered)
		{
			if (!(control is System.Windows.Controls.UserControl))
			{
				return;
			}

			// ObservableTypes builds a fresh list on every access, so this check always sees
			// exactly the one entry, SpaceRuler.
			if (!((IUserControlRegistrationObserver)this).ObservableTypes.Contains(control.GetType()))
			{
				return;
			}
			// The lambda captures the control and the flag. On registration it reads
			// AllowFreeformingInScene each time it is invoked, so it follows later changes on the
			// ruler: a ruler that disallows freeforming makes the delegate return true. After
			// unregistration the delegate returns false. The captured ruler stays referenced as
			// long as this delegate is held.
			FreeformingLockDemandedBySpaceRuler = () =>
			{
				return registeredElseUnregistered ?
					!(control as SpaceRuler).AllowFreeformingInScene
					: false;
			};
			(control as SpaceRuler).IsLockFreeformingToggleButtonVisible = registeredElseUnregistered;
		}

		/// <summary>
		/// Returns a new list on every call, so a caller that modifies the returned list does not
		/// change what later calls return.
		/// </summary>
		List<Type> IUserControlRegistrationObserver.ObservableTypes
		{
			get
			{
				return new List<Type>()
				{
					typeof(SpaceRuler),
				};
			}
		}

		#region IAllowArticulatorResimulate Members

		/// <summary>
		/// True only when dynamic adaptation is possible, the freeform tab exists and is selected,
		/// and btnAdaptMode exists and is checked. A null IsChecked counts as false through
		/// GetValueOrDefault. The null checks also cover calls made before InitializeComponent has
		/// assigned the named elements.
		/// </summary>
		public bool ArticulatorResimulatePossibleRightNow
		{
			get
			{
				if (AdjustingOcclusionsViewModel.DynamicAdaptationPossible && tabItemFreeform != null && tabItemFreeform.IsSelected && btnAdaptMode != null)
				{
					return btnAdaptMode.IsChecked.GetValueOrDefault(false);
				}
				return false;
			}
		}

		#endregion

		/// <summary>
		/// Field and auto-property initializers run before the constructor body. This service is
		/// therefore resolved from the dependency locator on every construction, even before the
		/// XAML is loaded, and the internal setter lets it be replaced afterwards.
		/// </summary>
		internal DentalData.ICrownGenerationToothPartInformationService  CrownGenerationToothPartInformationService { get; set; } = DentalConfig.Ioc.DependencyLocator.GetDependency<ICrownGenerationToothPartInformationService>();
		/// <summary>
		/// The default delegate reports no lock demand. IUserControlRegistrationObserver.Update
		/// replaces it once a SpaceRuler registers or unregisters, so callers should invoke it each
		/// time instead of caching its result.
		/// </summary>
		public System.Func<bool> FreeformingLockDemandedBySpaceRuler = () => false;

		private Dictionary<ToothPart, bool>  _vertexColoringBackup = new Dictionary<ToothPart, bool>();
		private Dictionary<ToothPart, bool>  UseVertexColoringTurnBackOn = new Dictionary<ToothPart, bool>()
			;

		/// <summary>
		/// Defaults to a concrete ResaveScandataService. The private setter allows another
		/// IResaveScandataService to be assigned from within this class.
		/// </summary>
		private DentalHelperLib.Service.IResaveScandataService ResaveScandataService
		{ get; set; } = new DentalHelperLib.Service.ResaveScandataService();

		/// <summary>
		/// Built by a field initializer, so it is ready before the constructor body copies it into
		/// the two observable collections.
		/// </summary>
		private List<ToothPartTypeTranslated>  PossiblePartTypesForAdaptionToGingivaTranslated = DentalData.ToothPartTypeTranslated.FromList(DentalProcessors.AdaptToGingiva.PossiblePartTypesForAdaptionToGingiva);
		private bool _allowPaintAndPull = true;
		private bool _IsBasicPaintAndPullEditingMode = true;
		/// <summary>
		/// Public mutable list of check boxes. Code outside the control can add to or clear it
		/// directly.
		/// </summary>
		public List<System.Windows.Controls.CheckBox>  _checkedExcludeCheckboxes =
			new List<System.Windows.Controls.CheckBox>();

		private DentalProcessorControls.AdjustingOcclusions.IAdjustingOcclusionsServices AdjustingOcclusionsServices
		{ get; set; } = new AdjustingOcclusionsServices();
		private DentalProcessorControls.AdjustingOcclusions.AdjustingOcclusionsViewModel  _adjustingOcclusionsViewModel = new DentalProcessorControls.AdjustingOcclusions.AdjustingOcclusionsViewModel();

		/// <summary>
		/// Part types allowed when adapting a merged bridge or waxup to gingiva: the merged
		/// bridge/waxup types plus Base, Gingiva and WelnodorMesh.
		/// </summary>
		private DentalData.ToothPartTypeCollection  MergedBridgeOrWaxupForAdaptingToGingivaPossiblePartTypes = DentalData.ToothPartTypeCollection.MergedBridgesOrWaxups
			.Join(DentalData.ToothPartType.Base)
			.Join(DentalData.ToothPartType.Gingiva)
			.Join(DentalData.ToothPartType.WelnodorMesh);

		#region Paint and pull
		/// <summary>
		/// The three feature labels are combined with bitwise OR into one value. Code can then test
		/// any of them at once with a single flag check on this field.
		/// </summary>
		private DentalBaseDotNet.FeatureLabel  _paintAndPullStaticFeatureLabels =
			DentalBaseDotNet.FeatureLabel.CompleteAnatomySplitRightModel
			| DentalBaseDotNet.FeatureLabel.CompleteAnatomySplitLeftModel
			| DentalBaseDotNet.FeatureLabel.MarginLine;
		#endregion

		Dictionary<ToothPart, bool> _vertexColoringBackupTmp =
			new Dictionary<ToothPart, bool>();

		/// <summary>
		/// Per-part bookkeeping for preform visualization updates. It is keyed by ToothPart, so
		/// lookups follow ToothPart's own equality.
		/// </summary>
		Dictionary<ToothPart, bool> m_UpdatePreformVisualuzationIfPossibleTries
			= new Dictionary<ToothPart, bool>();
		/// <summary>
		/// For each tooth part, stores a timestamp together with the viewer-object change numbers
		/// recorded with it. Later calls can compare the current change numbers against the stored
		/// pair.
		/// </summary>
		Dictionary<ToothPart, KeyValuePair<DateTime, ViewerObjectChangeNumbers>> m_UpdatePreformVisualuzationIfPossibleLastDrawCalls
			= new Dictionary<ToothPart, KeyValuePair<DateTime, ViewerObjectChangeNumbers>>();

		/// <summary>
		/// Label used for brush deformation. It starts as BrushDeformed and is a field, so it can
		/// be switched to another label.
		/// </summary>
		FeatureLabel BrushFeatureLabel = FeatureLabel.BrushDeformed;

		/// <summary>
		/// m_brushModifiedParts while the brush is in work
		/// </summary>
		private List<DentalData.ToothPart>  m_brushModifiedParts = new List<DentalData.ToothPart>();
		/// <summary>
		/// Render-effect disabled locks collected in a list. Each one refreshes SollaDor on
		/// dispose, according to its type name, so disposing the whole list releases them together.
		/// </summary>
		private List<DentalProcessorControls.SmileDesign.Models.RenderEffectDisabledLockWithRefreshSollaDorOnDispose>  renderEffectDisabledLocks = new List<DentalProcessorControls.SmileDesign.Models.RenderEffectDisabledLockWithRefreshSollaDorOnDispose>();

		/// <summary>
		/// Entry for the add mode of the attachment list. Text, icon and tooltip are read from the
		/// translation and icon tables once, when the control is constructed, and the entry starts
		/// active.
		/// </summary>
		public AddSubtractAttachment  AddAttachment = new AddSubtractAttachment(
				DentalConfig.ConfigBase.Translation["FreeformAttachmentAddTypesButton.Text"],
				DentalConfig.ConfigBase.Icon["FreeformAttachmentAddTypesButton.Icon_16x16"],
				AddSubtractAttachment.AddSubtractAttachmentMode.AddAttachment,
				isModeActive: true,
				tooltip: DentalConfig.ConfigBase.Translation["FreeformAttachmentAddTypesButton.ToolTip"]
				);
		/// <summary>
		/// Counterpart of AddAttachment for the subtract mode, with its own translation keys and
		/// icon. It is also created active at construction.
		/// </summary>
		public AddSubtractAttachment  SubtractAttachment = new AddSubtractAttachment(
				DentalConfig.ConfigBase.Translation["FreeformAttachmentRemoveTypesButton.Text"],
				DentalConfig.ConfigBase.Icon["FreeformAttachmentRemoveTypesButton.Icon_16x16"],
				AddSubtractAttachment.AddSubtractAttachmentMode.SubstractAttachment,
				isModeActive: true,
				tooltip: DentalConfig.ConfigBase.Translation["FreeformAttachmentRemoveTypesButton.ToolTip"]
				);

		/// <summary>
		/// Starts as Vec3.NaN rather than a real direction, so no usable surface normal is
		/// available until one is assigned. Any use must first test for that value.
		/// </summary>
		Vec3 _attachmentNextSurfaceNormalForRiderAlongSpline = Vec3.NaN;
		Dictionary<ToothPart, double> attachment_visibility_backup = new Dictionary<ToothPart, double>();

		bool attachmentNotifyOnSuccess = true;
		/// <summary>
		/// Queue of attachment jobs. Each entry is a pair of tooth parts with a double and a bool,
		/// appended here for processing one after another.
		/// </summary>
		private List<Tuple<DentalData.ToothPart, DentalData.ToothPart, double, bool>>  nextAttachmentQueue = new List<Tuple<DentalData.ToothPart, DentalData.ToothPart, double, bool>>();

		/// <summary>
		/// For each tooth part, stores whether flat shading was active together with its
		/// parameters. This lets the shading be put back after attachment mode changes it.
		/// </summary>
		Dictionary<ToothPart, KeyValuePair<bool, ViewerObject.FlatShadingParameter>> attachment_flatshading_parameter_backup
			= new Dictionary<ToothPart, KeyValuePair<bool, ViewerObject.FlatShadingParameter>>();

		#region Brush features
		/// <summary>
		/// Undo/redo for brush selection. Its temporary backup is stored under the metadata name
		/// given here. Mesh deformation weights are restored when the registration brush is created
		/// and stored when it is disposed.
		/// </summary>
		private DentalProcessors.BrushSelectionUndoRedo  _BrushSelectionUndoRedo = new DentalProcessors.BrushSelectionUndoRedo()
		{
			TempValuesBackupMetaDataName = "FreeformProcessorControl_BrushBackup"
			,
			RestoreMeshDeformationWeightsOnRegistration3DToolBrushCreation = true,
			StoreQuickMeshDeformationWeightsOnRegistration3DToolBrushDisposing = true,
		};
		#endregion

		#region Placeholder-Positionsvorgabe
		int _TextureID = 2;
		#endregion

		#region Constructor, destructor

		/// <summary>
		/// Order matters here. InitializeComponent must come first so the named buttons exist
		/// before their style is changed. DataContext = this makes the XAML bindings resolve
		/// against this control's own properties.
		/// </summary>
		public FreeformProcessorControl()
		{
			InitializeComponent();
			DataContext = this;
			// SetResourceReference looks the "LinkButton" style up dynamically. If that resource
			// key is not found, the buttons keep their default style and no exception is raised.
			if (DentalData.Config.ApplicationSettings.FreeformCutAllIntersectionsAsLinkButton)
			{
				buttonAdaptAllFree.SetResourceReference(System.Windows.FrameworkElement.StyleProperty, "LinkButton");
				buttonAdaptAllAnatomic.SetResourceReference(System.Windows.FrameworkElement.StyleProperty, "LinkButton");
			}

			// These events are reached through type names, so they are static. Removing the
			// handler before adding it leaves at most one subscription of this instance's handler.
			// Static events keep this instance reachable until the handlers are removed.
			DentalHelperLib.IDistanceToAntagonists.OnDistanceToAntagonistsModeChanged -= OnDistanceToAntagonistsModeChanged;
			DentalHelperLib.IDistanceToAntagonists.OnDistanceToAntagonistsModeChanged += OnDistanceToAntagonistsModeChanged;
			DentalHelperLib.RenderEffectProvider.RenderEffectDrawModeChanged -= OnRenderEffectDrawModeChanged;
			DentalHelperLib.RenderEffectProvider.RenderEffectDrawModeChanged += OnRenderEffectDrawModeChanged;

			// ObservableCollection copies the source list's elements into a new collection. The
			// full and the selected collection are therefore independent containers that start
			// with identical contents.
			_possiblePartTypesForAdaptionToGingiva = new ObservableCollection<ToothPartTypeTranslated>(PossiblePartTypesForAdaptionToGingivaTranslated);
			_selectedPossiblePartTypesForAdaptionToGingiva = new ObservableCollection<ToothPartTypeTranslated>(PossiblePartTypesForAdaptionToGingivaTranslated);
		}

		#endregion

		#region Smile design with Freeforming

		/// <summary>
		/// Nullable, so "not yet decided" (null) is distinct from an explicit yes or no from the
		/// user.
		/// </summary>
		public System.Nullable<bool>  SmileDesignFreeformAcceptAskUserToOverwrite { get; set; }

		#endregion

		#region Distance to antagonists

		/// <summary>
		/// Raises the change notification first, so bindings re-read IsActiveDistanceToAntagonists
		/// before the button state is adjusted. If this control is no longer the active one, the
		/// toggle is unchecked and the second branch is skipped. If it is still checked, the
		/// Checked handler is called directly with null sender and arguments to re-apply the
		/// visualization for the new mode, so that handler must accept nulls.
		/// </summary>
		void OnDistanceToAntagonistsModeChanged(DentalHelperLib.IDistanceToAntagonists currentlyActiveControl, DentalData.IDistanceToAntagonistVisualizationMode currentMode)
		{
			this.RaisePropertyChanged(nameof(IsActiveDistanceToAntagonists));

			if (!IsActiveDistanceToAntagonists)
			{
				btnShowDistanceToAntagonists.IsChecked = false;
			}

			if (btnShowDistanceToAntagonists.IsChecked == true)
			{
				btnShowDistanceToAntagonists_Checked(null, null);
			}
		}

		#endregion

		#region Tab changing

		/// <summary>
		/// Shared guard for the helpers below: false when the tracker is missing or already
		/// disposed.
		/// </summary>
		private bool IsOnChangingTabValid()
		{
			return _isOnChangingTab != null && !_isOnChangingTab.IsDisposed;
		}

		/// <summary>
		/// True only while a valid tracker reports that a tab change is in progress.
		/// </summary>
		private bool IsOnChangingTabNow()
		{
			return IsOnChangingTabValid() && _isOnChangingTab.IsOnChangingTabNow;
		}

		/// <summary>
		/// Asks the tracker whether the given tab item was added during the current change. Without
		/// a valid tracker it returns false for any tab.
		/// </summary>
		private bool IsTabItemAdded(System.Windows.Controls.TabItem tb)
		{
			return IsOnChangingTabValid() && _isOnChangingTab.IsTabItemAdded(tb);
		}

		/// <summary>
		/// Mirror of IsTabItemAdded for removed tab items, with the same false result when the
		/// tracker is null or disposed.
		/// </summary>
		private bool IsTabItemDeleted(System.Windows.Controls.TabItem tb)
		{
			return IsOnChangingTabValid() && _isOnChangingTab.IsTabItemDeleted(tb);
		}

		#endregion
	}
}
