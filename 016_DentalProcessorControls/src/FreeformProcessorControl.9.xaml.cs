/*
 * Holds the per-instance state, the constructor and two processor-type checks for one part of a
 * WPF control class. The constructor builds the XAML-defined UI and binds it to the control
 * itself. It then checks the pontic toggle and, depending on an application setting, restyles the
 * three adapt-all buttons. Last, it hooks a static render-effect event. The fields hold flags,
 * backups, locks, caches and queues that other members of the class read and change, and the two
 * properties report which subtype the processor in m_processor is.
 */
using DentalData;
using DentalBaseDotNet;
using DentalHelperLib;
using DentalProcessors;
using BarProfileFileXML;
using DentalProcessorControls.PT3DGeometries;
using DentalUI;
using FalseColorsFileXML;
using FreeformProcessorHelpers;
using FalseColors;
using BarProfileEditor;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Threading;
using DentalGUIHelper;
using DentalBaseDotNet.EventArguments;
using System.Windows.Threading;


namespace DentalProcessorControls
{
    /// <summary>
    /// Interaktionslogik für FreeformProcessorControl.xaml
    /// </summary>
    public partial class FreeformProcessorControl : IProcessorControl, ICanDropFilesToMainWindow
    {
        #region Fields

        private Scene _scene;
        private AdjustingOcclusionsProcessor _adjustingOcclusionsProcessor;
        private FreeformProcessor m_processor;
        private Viewer m_Viewer;
        private bool _warnedPontic;
        private bool _warnedOcclusion;
        private bool _warnedApproximal;
        private bool _isPaintAndPullMovingPartsBandOnOnMouseDownObjectPainted;
        private DistanceToAntagonistVisualizationLock _distanceToAntagonistVisualizationLock;
        private TextStructureSettings _unfinishedTextStructureSettings;
        private bool wasInAttachmentMode;
        private bool wasInAttachmentModeOnce;
        private bool m_prepareActionExecuted;
        private bool _hasReducedParts;
        private bool _isReattached;
        private FeatureLabel m_HoldAttachmentsFeatureLabelAppliedEver;
        /// <summary>
        /// A weak reference does not keep the part alive, so its target can be gone when it is read
        /// and must be checked on each use.
        /// </summary>
        private WeakReference<ToothPart> _paintAndPullCurrentlyAffectedToothPart;
        private bool changedSomething;
        private bool needMinThicknessUpdateFromPreviousSteps;
        private bool snapToGingiva;
        private DentalToolWindow m_Registration3DToolBrushWindow;
        private Registration3DToolBrush m_Registration3DToolBrush;
        private RenderEffectProvider.SollaDorTemporaryDisabledLock registrationBrushSollaDorLock;
        private bool _inScrollMode;
        /// <summary>
        /// Internal, so other types in the same assembly can read or change this count, not just
        /// this class.
        /// </summary>
        internal int _DisablePreformVisualizationLockCount;
        private bool AdaptApproximalBlockoutFeatureAllowedAtAll;
        private Viewer.SuppressDrawLock m_SuppressDrawLock;
        private AttachmentLibraryEntry _lastUsedAttachmentLibraryEntry;
        private ToothPart CurrentAttachment;
        private BarProfileConfiguratorControl m_AttachmentBarProfileConfiguratorControl;
        private DentalToolWindow m_AttachmentBarProfileConfiguratorControlWindow;
        private CheckBox m_AttachmentIgnoreFilterCheckBox;
        private TextAttachmentConfiguratorControl m_TextAttachmentConfiguratorControl;
        private ComboBoxItem m_AttachmentLoadFromFileButtonCI;
        private ViewerObject m_AttachmentLoadFromFileButtonLast;
        private List<ViewerObject.IlluminationAcquiration> _attachment_illumns;
        private AsyncOperationWatchDog attachmentAsyncOperationWatchDog;
        private Thread attachmentAddRemoveThread;
        private LoadAttachmentProcessor.Cache _LoadAttachmentProcessorCache;
        private SplineCurveDrawingInterface m_AttachmentSplineCurve;
        private OcclusionsSelectionWithBrush _SelectionWithBrush;
        private FreeformSettings _FreeformSettingsBackup;
        private BrushSelectionUndoRedo _BiteSplintBrushSelectionUndoRedo;
        private ProductionBlankProcessorControl m_ProductionBlankProcessorControl;
        private string _GingivaThicknessFreeCheckBoxContent;
        private DispatcherTimer _redrawElasticBandTimer;
        private AdaptDiskHelper _adaptDiskHelper;
        private double? sliderDistanceApproximalValueBackup;
        private Visibility cbAdjustingOcclusionsPullToNeighborVisibilityBackup;

        /// <summary>
        /// Created here, like the other collections below, so it is never null, while the reference
        /// fields above stay null until assigned.
        /// </summary>
        private Dictionary<ToothPart, bool> UseVertexColoringTurnBackOn = new Dictionary<ToothPart, bool>();
        /// <summary>
        /// Only this flag and attachmentNotifyOnSuccess start as true; every other bool field
        /// starts false.
        /// </summary>
        private bool _IsBasicPaintAndPullEditingMode = true;
        private Dictionary<FrameworkElement, bool> IsVisibleAndEnabledCache = new Dictionary<FrameworkElement, bool>();
        /// <summary>
        /// A fixed label value kept as a numeric cast.
        /// </summary>
        private FeatureLabel _paintAndPullStaticFeatureLabels = (FeatureLabel)286720;
        /// <summary>
        /// Null means no checkbox state has been backed up yet; true or false is the saved state.
        /// </summary>
        private bool? GingivaThicknessFreeCheckBoxIsCheckedBackupForPaintAndPullTurnOff = null;
        /// <summary>
        /// A fixed set of three part types, built once for each instance.
        /// </summary>
        private ToothPartTypeCollection AdaptGingivaBottomAvoidTeethWithThosePartTypes = new ToothPartTypeCollection(new ToothPartType[] { (ToothPartType)2, (ToothPartType)5, (ToothPartType)37 });
        /// <summary>
        /// A fixed set of four part types, built once for each instance.
        /// </summary>
        private ToothPartTypeCollection IsPonticAdaptationMissingCheckParts = new ToothPartTypeCollection(new ToothPartType[] { (ToothPartType)14, (ToothPartType)15, (ToothPartType)28, (ToothPartType)29 });
        /// <summary>
        /// Nullable so that null can stand for a state not yet decided, apart from true and false.
        /// </summary>
        private bool? _IsButtonAdaptAllVisible = null;
        private bool? ponticAdaptationHardCutModeSkipCaseAskedUserResult = null;
        private bool? ponticAdaptationHardCutModeAvoidDoingAgainAskedUser = null;
        private Dictionary<ToothPart, bool> m_UpdatePreformVisualuzationIfPossibleTries = new Dictionary<ToothPart, bool>();
        /// <summary>
        /// For each part, pairs a timestamp with a set of change numbers.
        /// </summary>
        private Dictionary<ToothPart, KeyValuePair<DateTime, ViewerObjectChangeNumbers>> m_UpdatePreformVisualuzationIfPossibleLastDrawCalls = new Dictionary<ToothPart, KeyValuePair<DateTime, ViewerObjectChangeNumbers>>();
        private FeatureLabel BrushFeatureLabel = (FeatureLabel)33554432;
        private List<ToothPart> m_brushModifiedParts = new List<ToothPart>();
        private List<RenderEffectDisabledLockWithRefreshSollaDorOnDispose> renderEffectDisabledLocks = new List<RenderEffectDisabledLockWithRefreshSollaDorOnDispose>();
        /// <summary>
        /// NaN marks that no surface normal has been stored yet.
        /// </summary>
        private Vec3 _attachmentNextSurfaceNormalForRiderAlongSpline = Vec3.NaN;
        private Dictionary<ToothPart, double> attachment_visibility_backup = new Dictionary<ToothPart, double>();
        private bool attachmentNotifyOnSuccess = true;
        /// <summary>
        /// Entries keep the order in which they were added, so they can be worked through first in,
        /// first out.
        /// </summary>
        private List<Tuple<ToothPart, ToothPart, double, bool>> nextAttachmentQueue = new List<Tuple<ToothPart, ToothPart, double, bool>>();
        private Dictionary<ToothPart, KeyValuePair<bool, int>> attachment_flatshading_parameter_backup = new Dictionary<ToothPart, KeyValuePair<bool, int>>();

        #endregion

        #region FreeformProcessorControl()

        public FreeformProcessorControl()
        {
            // Must run first, because it creates the named elements that the next lines use;
            // before it, tbPontic and the adapt-all buttons are null.
            InitializeComponent();
            // XAML bindings with no explicit source resolve against this control's own properties.
            DataContext = this;
            this.tbPontic.IsChecked = true;

            // SetResourceReference looks the "LinkButton" style up dynamically, so a change to
            // that resource later also reaches these buttons; with the setting off they keep their
            // default style.
            if (Config.ApplicationSettings.FreeformCutAllIntersectionsAsLinkButton)
            {
                this.buttonAdaptAllFree.SetResourceReference(StyleProperty, "LinkButton");
                this.buttonAdaptAllAnatomic.SetResourceReference(StyleProperty, "LinkButton");
                this.buttonAdaptAll.SetResourceReference(StyleProperty, "LinkButton");
            }


            // Removing the handler before adding it leaves at most one subscription for this
            // instance. The static event keeps a reference to this control for as long as the
            // handler stays attached.
            RenderEffectProvider.RenderEffectDrawModeChanged -= new RenderEffectProvider.RenderEffectDrawModeChangedHandler(OnRenderEffectDrawModeChanged);
            RenderEffectProvider.RenderEffectDrawModeChanged += new RenderEffectProvider.RenderEffectDrawModeChangedHandler(OnRenderEffectDrawModeChanged);

        }
        #endregion

        #region Properties

        /// <summary>
        /// Backing field that starts false.
        /// </summary>
        private bool _pullToNeighbor;

        /// <summary>
        /// False while no processor is set; true when m_processor is a FreeformMergedProcessor or
        /// any type derived from it.
        /// </summary>
        public bool IsFreeformMergedProcessor
        {
            get
            {
                return m_processor != null && m_processor is FreeformMergedProcessor;
            }
        }

        /// <summary>
        /// Same test as the previous property, here for SurgicalGuideFreeformProcessorBase and its
        /// subtypes; false while m_processor is null.
        /// </summary>
        public bool IsSurgicalGuideFreeformProcessorBase
        {
            get
            {
                return m_processor != null && m_processor is SurgicalGuideFreeformProcessorBase;
            }
        }
        #endregion
    }
}
