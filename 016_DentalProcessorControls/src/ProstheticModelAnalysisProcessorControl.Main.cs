using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Services;
using DentalHelperLib;
using DentalProcessorControls.BiteOpening.Views;
using DentalProcessorControls.ProstheticPlaneRegistrationDevice;
using DentalProcessorControls.ProstheticPlaneRegistrationDevice.ProstheticPlaneRegistrationDevice;
using DentalProcessorControls.ProstheticPlaneRegistrationDevice.Services;
using DentalProcessors;

namespace DentalProcessorControls
{
    /// <summary>
    /// The part of the model analysis control no file held: the fields of its layout, its state, constructor,
    /// preparation, accept and reject, the handlers its layout wires and the auto detections its rests call. The
    /// landmarks are held in m_Data (values) and shown by m_Visualization (scene objects).
    /// </summary>
    public partial class ProstheticModelAnalysisProcessorControl
    {
        #region Fields of the layout

        internal System.Windows.Controls.Button cancelButton;
        internal DentalGUIHelper.OnlineHelpButton onlineHelpButton;
        internal System.Windows.Controls.ComboBox comboBox;
        internal System.Windows.Controls.Grid ContentGrid;
        internal System.Windows.Controls.TabControl tabControl;
        internal System.Windows.Controls.TabItem tabOcclusalPlane;
        internal System.Windows.Controls.Button buttonDefineOcclusalPlaneBy3Points;
        internal System.Windows.Controls.ComboBox articulatorComboBox;
        internal System.Windows.Controls.Primitives.ToggleButton buttonDefineByProstheticPlaneRegistrationDevice;
        internal System.Windows.Controls.Button buttonOpeningBite;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_OcclusalPlane_Preview;
        internal System.Windows.Controls.TabItem tabPapillaIncisiva;
        internal DentalGUIHelper.InfoBox tabPapillaIncisivaDescription;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_PapillaIncisiva_Preview;
        internal System.Windows.Controls.TabItem tabTuber;
        internal DentalGUIHelper.InfoBox tabTuberDescription;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_Tuber_Preview;
        internal System.Windows.Controls.TabItem tabRapheMedianPlaneUpperJaw;
        internal System.Windows.Controls.Button buttonAutoDetectRapheMedianPlane;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_RapheMedianPlaneUpperJaw_Preview;
        internal System.Windows.Controls.TabItem tabLabialSurfacesLimitUpperJaw;
        internal System.Windows.Controls.Button buttonAutoDetectLabialSurfacesLimitUpperJaw;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_LabialSurfacesLimitUpperJaw_Preview;
        internal System.Windows.Controls.TabItem tabFirstRugaLateral;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_FirstRugaLateral_Preview;
        internal System.Windows.Controls.Expander firstRugaLateralOptionalInformationExpander;
        internal DentalGUIHelper.ValueSlider noseWidth;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_NoseWidth;
        internal System.Windows.Controls.TabItem tabFirstPremolarPosition_Upper;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_FirstPremolarPosition_Upper_Preview;
        internal System.Windows.Controls.TabItem tabRaphePterygomandibularis;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_RaphePterygomandibularis_Preview;
        internal System.Windows.Controls.TabItem tabRelievedPapillaeArea;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_RelievedPapillaeArea_Preview;
        internal System.Windows.Controls.TabItem tabCheekFraenum;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_CheekFraenum_Preview;
        internal System.Windows.Controls.TabItem tabFirstPremolarPosition_Lower;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_FirstPremolarPosition_Lower_Preview;
        internal System.Windows.Controls.TabItem tabLingualFrenulum;
        internal DentalGUIHelper.InfoBox tabLingualFrenulumDescription;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_LingualFrenulum_Preview;
        internal System.Windows.Controls.TabItem tabTuberculumAlveolareMandibulae;
        internal DentalGUIHelper.InfoBox tabTuberculumAlveolareMandibulaeDescription;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_TuberculumAlveolareMandibulae_Preview;
        internal System.Windows.Controls.TabItem tabRapheMedianPlaneLowerJaw;
        internal System.Windows.Controls.Button buttonAutoDetectRapheMedianPlaneLowerJaw;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_RapheMedianPlaneLowerJaw_Preview;
        internal System.Windows.Controls.TabItem tabFrontalRidgeLineCenter;
        internal System.Windows.Controls.Button buttonAutoDetectFrontalRidgeLineCenter;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_FrontalRidgeLineCenter_Preview;
        internal System.Windows.Controls.TabItem tabLabialSurfacesLimitLowerJaw;
        internal System.Windows.Controls.Button buttonAutoDetectLabialSurfacesLimitLowerJaw;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_LabialSurfacesLimitLowerJaw_Preview;
        internal System.Windows.Controls.TabItem tabAlveolarRidgeLine;
        internal System.Windows.Controls.Button buttonAutoDetectAlveolarRidgeLine;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_AlveolarRidgeLine_Preview;
        internal System.Windows.Controls.TabItem tabMolarPoints;
        internal System.Windows.Controls.Button buttonAutoDetectMolarPoints;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_MolarPoints_Preview;
        internal System.Windows.Controls.TabItem tabStopLine;
        internal System.Windows.Controls.Button buttonAutoDetectStopLine;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_StopLine_Preview;
        internal System.Windows.Controls.TabItem tabTransferMolarPointsToUpperJaw;
        internal System.Windows.Controls.Button buttonAutoDetectMolarPointsOnUpperJaw;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_TransferMolarPointsToUpperJaw_Preview;
        internal System.Windows.Controls.TabItem tabCorrectionAreasUpperJaw;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_CorrectionAreasUpperJaw_Preview;
        internal System.Windows.Controls.TabItem tabCorrectionAreasLowerJaw;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_CorrectionAreasLowerJaw_Preview;
        internal System.Windows.Controls.TabItem tabFinalSetupLines;
        internal System.Windows.Controls.Button buttonAutoDetectFinalSetupLines;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_FinalSetupLines_Preview;
        internal System.Windows.Controls.TabItem tabMolarPointsSingleArch;
        internal DentalGUIHelper.InfoBox tabMolarPointsSingleArchDescription;
        internal System.Windows.Controls.Image ProstheticModelAnalysis_MolarPointsSingleArch_Preview;
        internal DentalGUIHelper.ImageAndTextButton backButton;
        internal System.Windows.Controls.Button buttonOK;
        internal DentalGUIHelper.ImageAndTextButton nextButton;
        private bool _contentLoaded;

        #endregion

        #region Fields

        private ProstheticModelAnalysisProcessor m_processor;
        private ProstheticModelAnalysisData m_Data;
        private ProstheticModelAnalysisDataVisualization m_Visualization;

        // The analysis step of each tab (InitializeAnalysisStepForTab).
        private Dictionary<TabItem, AnalysisStep> m_AnalysisStepPerTab;

        // The visibilities of the scene objects when the control was prepared (restored when it ends).
        private Dictionary<ViewerObject, bool> m_Visibilities;

        // The marker the current mouse press moves (-1: none).
        private int m_CurrentlySelectedViewerObjectID = -1;
        private bool m_IsMouseDownOn;
        private bool m_IsMouseDownOnPapillaIncisivaSphere;
        private bool m_IsMouseDownOnRapheMedianRotationSphere;
        private bool IsRightMouseButtonPressed;

        // The mouse ray of the left press that moves a labial surface limit (null: no such press).
        private Ray? m_MouseRayOnLastUpdate;

        // Where the rotation of a median plane (with Alt) started.
        private Vec3 m_PlaneRotationStartVector;

        // The sphere about which a median plane is rotated, and the papilla incisiva helpers.
        private ViewerObject m_RapheMedianRotationSphere;
        private ViewerObject m_PapillaIncisivaMarkerSphere;
        private List<ViewerObject> m_PapillaIncisivaCenterLine = new List<ViewerObject>();
        private ViewerObject m_PapillaIncisivaLabialSurfaceDistanceArrow;
        private ViewerObject m_PapillaIncisivaLabialSurfaceDistanceText;
        private ViewerObject m_TuberculumAlveolareMandibulae_InnermostPoint_Left;
        private ViewerObject m_TuberculumAlveolareMandibulae_InnermostPoint_Right;

        private double m_IntersectionLinesThickness = ProstheticModelAnalysisStyle.IntersectionLinesThickness;
        private double m_IntersectionLinesOpacity = ProstheticModelAnalysisStyle.IntersectionLinesOpacity;

        // The tool windows of the occlusal plane (three points or the registration device) and of the bite opening.
        private DentalToolWindow m_OcclusalPlane_Window;
        private DentalToolWindow m_OpeningBite_Window;
        private bool m_OcclusalPlaneWindowIsClosingRightNow_DefineOcclusalPlaneToolView;
        private bool m_BiteOpeningWindowIsClosingRightNow;
        private ProstheticPlaneRegistrationDeviceModel m_DefineOcclusalPlaneToolModel;
        private IProstheticPlaneRegistrationDeviceService m_ProstheticPlaneRegistrationDeviceService;
        private BiteOpeningControl m_BiteOpeningControl;
        private bool m_UppeJawVisibilityBackupBiteOpening;
        private bool m_LowerJawVisibilityBackupBiteOpening;
        private DefinePlaneInSpaceInformation m_OcclusionPlane_Information;

        // The articulator entry of an occlusal plane the user defined himself.
        private readonly ArticulatorSettingsXML.Articulator m_UserDefinedItem = new ArticulatorSettingsXML.Articulator
        {
            FolderName = "UserDefined",
            DisplayInformation = ConfigBase.Translation["ProstheticModelAnalysis.Articulator.UserDefined"],
        };

        private bool m_IsBiteOpeningAllowed;
        private bool m_IsArtiComboboxEnabled = true;

        #endregion

        public ProstheticModelAnalysisProcessorControl()
        {
            InitializeComponent();
            InitializeAnalysisStepForTab();
            articulatorComboBox.ItemsSource = ArticulatorModelList;
            articulatorComboBox.DisplayMemberPath = nameof(ArticulatorSettingsXML.Articulator.DisplayInformation);
        }

        public override IProcessor Processor
        {
            get { return m_processor; }
            // The cast throws InvalidCastException for any other processor type; null stays null.
            set { m_processor = (ProstheticModelAnalysisProcessor)value; }
        }

        #region Properties

        /// <summary>The kind of analysis the steps follow.</summary>
        private ProstheticModelAnalysisData.ModelAnalyseType Mode { get; set; }

        private ToothPart UpperJaw => m_Data?.UpperJaw;
        private ToothPart LowerJaw => m_Data?.LowerJaw;
        private ToothPart ToothPartForStorage => m_Data?.ToothPartForStorage;
        private Vec3? TuberLeftCenterOrNull => m_Data?.TuberLeftCenterOrNull;
        private Vec3? TuberRightCenterOrNull => m_Data?.TuberRightCenterOrNull;

        /// <summary>The occlusal axis of the analysis: that of the lower jaw, which a newly defined occlusal plane sets.</summary>
        private Vec3 AxisOcclusal
        {
            // NaN when there is no data. Callers test isNaN_Or_Infinity before using it.
            get => m_Data?.AxisOcclusal ?? Vec3.NaN;
            set
            {
                // Only the lower jaw takes the axis. Without a lower jaw the value is dropped.
                if (LowerJaw != null)
                    LowerJaw.AxisOcclusal = value;
            }
        }

        /// <summary>The median plane the lower landmarks use: the upper jaw's in a single-arch analysis of upper teeth.</summary>
        private ViewerObject RapheMedianPlaneLowerJawToUseInCurrentMode
            => Mode == ProstheticModelAnalysisData.ModelAnalyseType.SingleArch && (m_processor?.ApplicapleTeethAreLowerOrUpper ?? false)
                ? m_Visualization?.RapheMedianPlaneUpperJaw
                : m_Visualization?.RapheMedianPlaneLowerJaw;

        /// <summary>A bite template case: its teeth were ordered with an occlusal plane registration device.</summary>
        private bool IsBiteTemplateCase => !string.IsNullOrEmpty(GetJaw()?.Teeth.GetOcclusalPlaneRegistrationDeviceID());

        /// <summary>
        /// The steps of the current analysis type: those that name prerequisites for it and their prerequisites; the
        /// occlusal plane is a step of every type. In tab order.
        /// </summary>
        private IEnumerable<AnalysisStep> AnalysisStepsUsedInCurrentMode
        {
            get
            {
                // Before the step table exists, no step is used.
                if (m_AnalysisStepPerTab == null)
                    return Enumerable.Empty<AnalysisStep>();
                // The occlusal plane is always a step, whatever the type.
                var used = new HashSet<TabItem> { tabOcclusalPlane };
                foreach (var step in m_AnalysisStepPerTab.Values)
                {
                    // A step joins the type only by naming prerequisites for this Mode; its
                    // prerequisite tabs join with it, even if they name none themselves.
                    if (step.RequiredSteps != null && step.RequiredSteps.TryGetValue(Mode, out var required))
                    {
                        used.Add(step.TabItem);
                        used.UnionWith(required);
                    }
                }
                // Order comes from the tab control, not from the table, so after preparation
                // reorders the tabs this follows the shown order. ToList makes each read a
                // snapshot.
                return tabControl.Items.OfType<TabItem>().Where(used.Contains).Select(t => m_AnalysisStepPerTab[t]).ToList();
            }
        }

        public ObservableCollection<ArticulatorSettingsXML.Articulator> ArticulatorModelList { get; } = new ObservableCollection<ArticulatorSettingsXML.Articulator>();

        /// <summary>The articulator chosen for the occlusal plane (stored with the analysis).</summary>
        public string SelectedArticulatorFolderName { get; set; }

        /// <summary>The articulator a plane defined by three points is saved for (the first one listed).</summary>
        public string PreferredArticulatorFolderName { get; set; }

        public bool IsBiteOpeningAllowed
        {
            get => m_IsBiteOpeningAllowed;
            set
            {
                m_IsBiteOpeningAllowed = value;
                buttonOpeningBite.IsEnabled = value;
            }
        }

        public bool IsArtiComboboxEnabled
        {
            get => m_IsArtiComboboxEnabled;
            set
            {
                m_IsArtiComboboxEnabled = value;
                articulatorComboBox.IsEnabled = value;
            }
        }

        /// <summary>The parts hidden while the bite is opened, with their visibility before.</summary>
        private Dictionary<ToothPart, bool> ToothPartsToHideForBiteOpening { get; } = new Dictionary<ToothPart, bool>();

        private IDenturePlacementCoordinatesMetaDataService DenturePlacementCoordinatesService { get; set; } = DenturePlacementCoordinatesMetaDataService.DefaultInstance;
        private IDefineOcclusalPlaneToolGetOcclusalPlaneService GetOcclusalPlaneService { get; set; } = DefineOcclusalPlaneToolGetOcclusalPlaneService.DefaultInstance;
        private IDefineOcclusalPlaneToolModelMetaDataService ModelMetaDataService { get; set; } = DefineOcclusalPlaneToolModelMetaDataService.DefaultInstance;
        private IDefineOcclusalPlaneToolVisualizeOcclusalPlaneService VisualizeOcclusalPlaneService { get; set; } = DefineOcclusalPlaneToolVisualizeOcclusalPlaneService.DefaultInstance;

        #endregion

        #region Preparation

        public override void PrepareControlAction()
        {
            base.PrepareControlAction();

            m_processor.PrepareAction();
            // Reset for each run and set again only once the data is stored.
            IsSuccess = false;

            noseWidth.AcceptEmptyTextBoxAfterValueWasSet = true;

            SaveTransparencyAndMouseColliderFlag();
            SaveVisibilityFlags();
            // Taken before m_Data and m_Visualization add their objects. Dispose restores only
            // objects listed here, so anything created later gets no restore.
            m_Visibilities = GetScene().ViewerObjects.ToDictionary(o => o, o => o.Visible);

            m_Data = new ProstheticModelAnalysisData(GetScene(), GetJaw(), m_processor.ApplicapleTeethAreLowerOrUpper);
            m_Data.RestoreFromMeshMetaData();
            // Null when there is no storage part or nothing was stored.
            m_Data.SelectedArticulator = ToothPartForStorage?.GetMeshData_String("ModelAnalysis.SelectedArticulator");
            noseWidth.Value = m_Data.NoseWidth;

            // The type of analysis: a single-arch case and a bite template case have their own, otherwise the one stored
            // before, and the full analysis of a two-arch denture for a new one.
            if (GetJaw()?.IsSingleArchDentureCase == true)
                Mode = ProstheticModelAnalysisData.ModelAnalyseType.SingleArch;
            else if (IsBiteTemplateCase)
                Mode = ProstheticModelAnalysisData.ModelAnalyseType.BiteTemplate;
            else if (m_Data.Mode != ProstheticModelAnalysisData.ModelAnalyseType.Undefined)
                Mode = m_Data.Mode;
            else
                Mode = ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw;
            // Runs again now that Mode is set, because the step table is read per Mode from here
            // on.
            InitializeAnalysisStepForTab();

            var papillaIncisivaCenter = ToothPartForStorage?.GetMeshData_Point("ModelAnalysis.PapillaIncisiva.Center", true);
            // Placed on m_Data before the visualization is built from it.
            if (papillaIncisivaCenter != null)
                m_Data.CreateOrUpdatePapillaIncisivaSphereVisualization(papillaIncisivaCenter.Value, Mode);

            m_Visualization = new ProstheticModelAnalysisDataVisualization(m_Data, true);
            m_Visualization.CreateOrUpdateOcclusalPlaneVisualization();
            m_Visualization.CreateOrUpdateRapheMedianPlaneWhileModelAnalysisIsActiveVisualization(true);
            m_Visualization.CreateOrUpdateRapheMedianPlaneWhileModelAnalysisIsActiveVisualization(false);
            m_Visualization.CreateOrUpdateLabialSurfaceLimitWhileModelAnalysisIsActive(true);
            m_Visualization.CreateOrUpdateLabialSurfaceLimitWhileModelAnalysisIsActive(false);
            m_Visualization.CreateOrUpdateFirstRugaLateralVisualization();
            m_Visualization.CreateOrUpdateFirstPremolarPositionVisualization();
            m_Visualization.CreateOrUpdateRaphePterygomandibularisVisualization(true);
            m_Visualization.CreateOrUpdateRaphePterygomandibularisVisualization(false);
            m_Visualization.CreateOrUpdateCheekFreanumVisualization(true);
            m_Visualization.CreateOrUpdateCheekFreanumVisualization(false);
            m_Visualization.CreateOrUpdateLingualFrenulumVisualization();
            m_Visualization.CreateOrUpdateFrontalRidgeLineCenterVisualization();
            m_Visualization.CreateOrUpdateMolarPointsVisualization();
            m_Visualization.CreateOrUpdateStopLineVisualization();
            m_Visualization.CreateOrUpdateBasicStaticLineVisualization(ProstheticModelAnalysisStyle.IntersectionLinesOpacity);
            m_Visualization.UpdateFinalSetupLineVisualization(Vec3.NaN);

            m_ProstheticPlaneRegistrationDeviceService = new ProstheticPlaneRegistrationDeviceService();
            FillArticulatorModelList();
            RestoreArticulatorSelection();

            var scene = GetScene();
            // Removed again in Dispose.
            scene.OnMouseDownObject += OnMouseDownObjectEvent;
            scene.OnMouseMoveOverObject += OnMouseMoveOverObject;
            scene.MouseUp += OnMouseUp;
            scene.MouseDown += OnMouseDown;
            scene.MouseLeave += OnMouseLeave;
            scene.MouseMove += OnMouseMove;

            // The tabs of the analysis type come first, in their order; the combo box lists them.
            var used = AnalysisStepsUsedInCurrentMode.ToList();
            // Steps outside the type are collapsed but kept, and they follow the used tabs.
            foreach (var step in m_AnalysisStepPerTab.Values)
                step.UpdateVisibility(used.Contains(step) ? Visibility.Visible : Visibility.Collapsed);
            // ToList matters: the query reads tabControl.Items, which the next line clears, so a
            // lazy sequence would see no tabs when it is added back.
            var tabs = used.Select(s => s.TabItem).Concat(tabControl.Items.OfType<TabItem>().Where(t => !used.Any(s => s.TabItem == t))).ToList();
            tabControl.Items.Clear();
            tabs.ForEach(t => tabControl.Items.Add(t));
            comboBox.ItemsSource = used;

            IsBiteOpeningAllowed = CheckIfBiteOpeningIsAllowed();
            tabControl.SelectedIndex = 0;
            UpdateButtonState();

            // Posted at Input priority, so it runs only after preparation has returned and the
            // dispatcher reaches it.
            if (Config.ApplicationSettings.AutoRun)
                Dispatcher.BeginInvoke(new Action(CompleteAllStepsAndAccept), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>The articulators of the library's articulator folder that have settings.</summary>
        private void FillArticulatorModelList()
        {
            // Cleared so that a repeated preparation does not list articulators twice.
            ArticulatorModelList.Clear();
            // Any failure ends the listing, and the articulators added so far stay in the list.
            try
            {
                var settings = new ArticulatorSettingsXML();
                // With LibDir null the path is the relative "articulator", resolved against the
                // current working directory.
                var dir = new DirectoryInfo(Path.Combine(Config.ApplicationSettings.LibDir ?? string.Empty, "articulator"));
                if (!dir.Exists)
                    return;
                foreach (var folder in dir.GetDirectories())
                {
                    var articulator = settings.GetArticulatorByKey(folder.Name);
                    // Folders without articulator settings are skipped. A missing display text
                    // falls back on the folder name.
                    if (articulator == null)
                        continue;
                    if (string.IsNullOrEmpty(articulator.DisplayInformation))
                        articulator.DisplayInformation = folder.Name;
                    ArticulatorModelList.Add(articulator);
                    // Keeps any value set earlier, since the list clear does not reset it.
                    // Otherwise this is the first folder that has settings.
                    PreferredArticulatorFolderName ??= articulator.FolderName;
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Steps and buttons

        /// <summary>Back and next follow the visible steps; accept needs every step of the analysis type complete.</summary>
        private void UpdateButtonState()
        {
            if (m_AnalysisStepPerTab == null || m_Data == null)
                return;
            backButton.IsEnabled = GetPreviousTabItem() != null;
            var current = tabControl.SelectedItem as TabItem;
            // With no tab selected, the current step counts as complete.
            var currentComplete = current == null || GetAnalysisStepForTab(current).IsComplete;
            nextButton.IsEnabled = currentComplete && GetNextTabItem() != null;
            // Accept needs every step of the type complete, not only the ones visited.
            AcceptEnabled = AnalysisStepsUsedInCurrentMode.All(s => s.IsComplete);
            buttonOK.IsEnabled = AcceptEnabled;
        }

        /// <summary>The completion marks of the steps follow the data, then the buttons.</summary>
        private void UpdateCurrentStepCompletion()
        {
            if (m_AnalysisStepPerTab == null)
                return;
            foreach (var step in m_AnalysisStepPerTab.Values)
                step.TriggerIsCompletePropertyChanged();
            UpdateButtonState();
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event and also bubbles up from selectors inside the
            // tabs, such as the articulator combo box. Only the tab control's own change switches
            // steps.
            if (e.Source != tabControl || m_AnalysisStepPerTab == null || m_Data == null)
                return;
            // A tab change drops any marker drag still in progress.
            m_IsMouseDownOn = false;
            m_CurrentlySelectedViewerObjectID = -1;
            if (tabControl.SelectedItem is TabItem tab && m_AnalysisStepPerTab.TryGetValue(tab, out var step))
            {
                comboBox.SelectedItem = step;
                // Visibility rule. The current step's objects are shown. Another step's objects
                // stay visible only if that step is complete or shares them with the current step.
                // The last loop covers current objects that no other step lists.
                var shown = new HashSet<ViewerObject>(step.GetCorrespondingViewerObjects?.Invoke(Mode) ?? new List<ViewerObject>());
                foreach (var other in m_AnalysisStepPerTab.Values.Where(s => s != step))
                    foreach (var o in other.GetCorrespondingViewerObjects?.Invoke(Mode) ?? new List<ViewerObject>())
                        o.Visible = shown.Contains(o) || other.IsComplete;
                foreach (var o in shown)
                    o.Visible = true;
            }
            UpdateButtonState();
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            var next = GetNextTabItem();
            if (next != null)
                tabControl.SelectedItem = next;
            UpdateButtonState();
        }

        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            var previous = GetPreviousTabItem();
            if (previous != null)
                tabControl.SelectedItem = previous;
            UpdateButtonState();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            CompleteAllStepsAndAccept();
        }

        private void OnCancelButtonClicked(object sender, RoutedEventArgs e)
        {
            // Walks up the visual tree to the hosting dialog and raises its cancel button's Click.
            // Cancelling then takes the dialog's own path. Outside such a dialog nothing happens.
            DependencyObject x = this;
            while ((x = System.Windows.Media.VisualTreeHelper.GetParent(x)) != null)
            {
                if (x is ControlHostDialog dialog)
                {
                    dialog.buttonCancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, dialog.buttonCancel));
                    return;
                }
            }
        }

        // The combo box chooses the step to show; the wheel and the keys do not step through it.
        private void comboBox_PreviewKeyDown(object sender, KeyEventArgs e) => e.Handled = e.Key == Key.Up || e.Key == Key.Down;

        /// <summary>
        /// The wheel scrolls only while the drop-down is open.
        /// </summary>
        private void comboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e) => e.Handled = !comboBox.IsDropDownOpen;

        private void ComboBoxItem_PreviewMouseDown(object sender, MouseButtonEventArgs e) => SelectStepOfComboBoxItem(sender, e);

        private void ComboBoxItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                SelectStepOfComboBoxItem(sender, e);
        }

        /// <summary>A step is shown from the combo box only when it and the steps before it are reachable.</summary>
        private void SelectStepOfComboBoxItem(object sender, RoutedEventArgs e)
        {
            // Handled is set in every branch so the combo box never selects the item itself. Its
            // selection follows the tab at tabControl_SelectionChanged. A step outside the current
            // type, or one with an incomplete step before it, cannot be reached.
            if ((sender as ComboBoxItem)?.DataContext is not AnalysisStep step || step.TabItem == null)
                return;
            var steps = AnalysisStepsUsedInCurrentMode.ToList();
            var index = steps.IndexOf(step);
            if (index < 0 || steps.Take(index).Any(s => !s.IsComplete))
            {
                e.Handled = true;
                return;
            }
            tabControl.SelectedItem = step.TabItem;
            comboBox.IsDropDownOpen = false;
            e.Handled = true;
        }

        private void articulatorControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, for example while the list is refilled, keeps the previous choice.
            if (articulatorComboBox.SelectedItem is ArticulatorSettingsXML.Articulator articulator)
            {
                SelectedArticulatorFolderName = articulator.FolderName;
                if (m_Data != null)
                    m_Data.SelectedArticulator = articulator.FolderName;
            }
        }

        #endregion

        #region Occlusal plane and bite opening tools

        private void buttonDefineOcclusalPlaneBy3Points_Click(object sender, RoutedEventArgs e)
        {
            // Only one occlusal plane window at a time.
            if (m_processor == null || m_OcclusalPlane_Window != null)
                return;
            var tool = new SetPlaneInSpaceTool(GetScene(), AxisOcclusal, m_OcclusionPlane_Information);
            tool.OnApplyPlaneDelegate += m_OcclusalPlane_OnApplyPlaneDelegate;
            OpenOcclusalPlaneWindow(tool, ConfigBase.Translation["ProstheticModelAnalysis.DefineOcclusalPlaneBy3Points"]);
        }

        private void ButtonDefineByProstheticPlaneRegistrationDevice_OnClick(object sender, RoutedEventArgs e)
        {
            if (m_processor == null || m_OcclusalPlane_Window != null)
            {
                // A click has already toggled the button. This resets it to show whether the
                // window is open.
                buttonDefineByProstheticPlaneRegistrationDevice.IsChecked = m_OcclusalPlane_Window != null;
                return;
            }
            try
            {
                // A device model stored in the storage part's metadata takes priority over loading
                // it from the jaw.
                m_DefineOcclusalPlaneToolModel = ModelMetaDataService.LoadFromMetaData(ToothPartForStorage)
                    ?? m_ProstheticPlaneRegistrationDeviceService.LoadModel(GetJaw(), IProstheticPlaneRegistrationDeviceService.ProstheticPlaneRegistrationDeviceMode.ProstheticPlaneRegisterRegistration);
            }
            catch (Exception ex)
            {
                // On failure no window opens and the toggle is released.
                SolverenMessageBox.Show(ex.Message);
                buttonDefineByProstheticPlaneRegistrationDevice.IsChecked = false;
                return;
            }
            var view = new DefineOcclusalPlaneToolView(m_DefineOcclusalPlaneToolModel, m_processor, m_ProstheticPlaneRegistrationDeviceService,
                DefineOcclusalPlaneToolCopyService.DefaultInstance, VisualizeOcclusalPlaneService, GetOcclusalPlaneService,
                DentalConfig.Ioc.DependencyLocator.GetDependency<ISetViewOnJawToothPartService>(), DefineOcclusalPlaneToolAverageHeightService.DefaultInstance);
            // Accept applies the plane, and the success and reject events end the tool.
            view.Accept += m_OcclusalPlane_OnApplyPlaneDelegate;
            view.AcceptSuccess += OnOcclusalPlaneToolAccepted;
            view.RejectSuccess += OnOcclusalPlaneToolCanceled;
            OpenOcclusalPlaneWindow(view, ConfigBase.Translation["ProstheticModelAnalysis.SetByProstheticPlaneRegistrationDevice"]);
        }

        /// <summary>Shows the tool in its window; while it is open the plane objects are hidden and the other tools off.</summary>
        private void OpenOcclusalPlaneWindow(UIElement content, string title)
        {
            // Reset for each new window, so a close from an earlier one is not taken for this one.
            m_OcclusalPlaneWindowIsClosingRightNow_DefineOcclusalPlaneToolView = false;
            m_OcclusalPlane_Window = new DentalToolWindow(Window.GetWindow(this), GetScene(), content, title, "ProstheticModelAnalysis.OcclusalPlane");
            m_OcclusalPlane_Window.Closing += OcclusalPlaneWindow_Closing;
            m_OcclusalPlane_Window.Closed += m_OcclusalPlane_Window_Closed;
            // While the tool is open, the plane objects are hidden and the other tools and the
            // articulator choice are disabled.
            if (m_Visualization.OcclusalPlane != null)
                m_Visualization.OcclusalPlane.Visible = false;
            if (m_Visualization.OcclusalPlaneBorder != null)
                m_Visualization.OcclusalPlaneBorder.Visible = false;
            buttonDefineByProstheticPlaneRegistrationDevice.IsEnabled = false;
            buttonDefineOcclusalPlaneBy3Points.IsEnabled = false;
            IsBiteOpeningAllowed = false;
            IsArtiComboboxEnabled = false;
            m_OcclusalPlane_Window.Show();
        }

        private void buttonOpeningBite_OnClick(object sender, RoutedEventArgs e)
        {
            // Rechecked on click rather than relying on the button's enabled state. Only one bite
            // opening window at a time.
            if (m_processor == null || m_OpeningBite_Window != null || !CheckIfBiteOpeningIsAllowed())
                return;
            m_UppeJawVisibilityBackupBiteOpening = UpperJaw?.Visible ?? false;
            m_LowerJawVisibilityBackupBiteOpening = LowerJaw?.Visible ?? false;
            // Cleared first so that parts from an earlier opening do not keep stale visibilities.
            // Each part's visibility is recorded before it is hidden.
            ToothPartsToHideForBiteOpening.Clear();
            foreach (var part in GetJaw().AllPartsOfType(ToothPartTypeCollection.ProstheticBiteTemplatePartsMinusBasePlates))
            {
                ToothPartsToHideForBiteOpening[part] = part.Visible;
                part.Visible = false;
            }
            if (m_Visualization.OcclusalPlane != null)
                m_Visualization.OcclusalPlane.Visible = false;
            if (m_Visualization.OcclusalPlaneBorder != null)
                m_Visualization.OcclusalPlaneBorder.Visible = false;

            m_BiteOpeningWindowIsClosingRightNow = false;
            m_BiteOpeningControl = new BiteOpeningControl(GetJaw(), GetScene(), m_processor.GetModifiedParts());
            m_BiteOpeningControl.Accept += m_BiteOpening_OnApplyDelegate;
            m_BiteOpeningControl.AcceptSuccess += OnBiteOpeningToolAccepted;
            m_BiteOpeningControl.RejectSuccess += OnBiteOpeningToolCanceled;
            m_OpeningBite_Window = new DentalToolWindow(Window.GetWindow(this), GetScene(), m_BiteOpeningControl, ConfigBase.Translation["ProstheticModelAnalysis.OpeningBite"], "ProstheticModelAnalysis.OpeningBite");
            m_OpeningBite_Window.Closing += BiteOpeningWindow_Closing;
            m_OpeningBite_Window.Closed += m_OpeningBite_Window_Closed;
            buttonDefineByProstheticPlaneRegistrationDevice.IsEnabled = false;
            buttonDefineOcclusalPlaneBy3Points.IsEnabled = false;
            IsArtiComboboxEnabled = false;
            m_OpeningBite_Window.Show();
        }

        #endregion

        #region Landmark helpers

        /// <summary>
        /// The median plane through three points of the occlusal plane: through the third and the middle of the first
        /// two, upright on the plane with the normal.
        /// </summary>
        private static CPlane FindRapheMedianPlane(Vec3 point1, Vec3 point2, Vec3 point3, Vec3 normal)
        {
            // Example: point1 (-1,0,0), point2 (1,0,0), point3 (0,5,0), normal (0,0,1). The middle
            // is (0,0,0), (middle − point3) × normal = (0,−5,0) × (0,0,1) = (−5,0,0), which
            // normalises to (−1,0,0). The result is the plane x = 0 through point3.
            var middle = point1 + (point2 - point1) / 2;
            return new CPlane((middle - point3).Cross(normal).GetNormalized(), point3);
        }

        /// <summary>
        /// The rotation sphere of the median plane of a jaw: on the plane, at its front landmark (papilla incisiva
        /// above, lingual frenulum below).
        /// </summary>
        private void InitRapheMedianPlaneHelpers(bool upperJaw)
        {
            var plane = upperJaw ? m_Data.RapheMedianPlaneUpperJaw : m_Data.RapheMedianPlaneLowerJaw;
            var front = upperJaw ? m_Data.PapillaIncisivaSphere?.Location : m_Data.LingualFrenulum;
            // No sphere is placed without a valid plane and a front landmark.
            if (plane == null || !plane.Value.IsValid || front == null)
                return;
            var location = plane.Value.projectPoint(front.Value);
            // The sphere is created once. While it is being dragged it is not moved, because that
            // would undo the drag.
            if (m_RapheMedianRotationSphere == null)
            {
                m_RapheMedianRotationSphere = GetScene().AddSphereMarker(location, ProstheticModelAnalysisStyle.SphereMarkerRadius, ProstheticModelAnalysisStyle.SphereMarkerColorBlue, true);
                m_RapheMedianRotationSphere.Lighting = ProstheticModelAnalysisStyle.SphereLighting;
            }
            else if (!m_IsMouseDownOnRapheMedianRotationSphere)
            {
                m_RapheMedianRotationSphere.Location = location;
            }
        }

        /// <summary>A changed median plane changes the planes built on it: the labial limit and the correction areas.</summary>
        private void OnRahpeMedianPlaneChanged(bool upperJaw)
        {
            // The labial limit is rebuilt before the correction areas, then completion and buttons
            // follow.
            m_Visualization.CreateOrUpdateLabialSurfaceLimitWhileModelAnalysisIsActive(upperJaw);
            AutoDetectCommonCorrectionAreas();
            UpdateCurrentStepCompletion();
        }

        private void OnLabialSurfaceLimitChanged(bool upperJaw)
        {
            UpdateCurrentStepCompletion();
        }

        /// <summary>
        /// The left landmark of each pair lies on the patient's left of the median plane; a pair placed the other way
        /// round is swapped (values and markers).
        /// </summary>
        private void CheckIfLeftRightMarkingsNeedToBeSwapped()
        {
            if (m_Data == null)
                return;
            // Each jaw falls back on the other jaw's median plane, so pairs can still be checked
            // when only one plane is defined.
            var upperPlane = m_Data.RapheMedianPlaneUpperJaw ?? m_Data.RapheMedianPlaneLowerJaw;
            var lowerPlane = m_Data.RapheMedianPlaneLowerJaw ?? m_Data.RapheMedianPlaneUpperJaw;
            // The patient's left: the centre of the parts of the teeth of the left quadrants (2 and 3).
            var leftParts = GetJaw()?.Teeth.Where(t => t.ToothNumber / 10 % 10 == 2 || t.ToothNumber / 10 % 10 == 3).SelectMany(t => t.Parts).Where(p => !p.GetCenter().isNaN_Or_Infinity).ToList();
            // This is the mean centre of those parts. It is null when no tooth of quadrant 2 or 3
            // has a usable part, and LeftAndRightAreSwapped then gets no reference point.
            m_LeftReference = leftParts?.Count > 0 ? leftParts.Aggregate(Vec3.Zero, (sum, p) => sum + p.GetCenter()) / leftParts.Count : null;
            SwapIfNeeded(upperPlane, ref m_Data.FirstRugaLateralLeft, ref m_Data.FirstRugaLateralRight, ref m_Visualization.FirstRugaLateralLeft, ref m_Visualization.FirstRugaLateralRight);
            SwapIfNeeded(upperPlane, ref m_Data.FirstPremolarPositionUpperLeft, ref m_Data.FirstPremolarPositionUpperRight, ref m_Visualization.FirstPremolarPositionUpperLeft, ref m_Visualization.FirstPremolarPositionUpperRight);
            SwapIfNeeded(upperPlane, ref m_Data.RaphePterygomandibularisLeft, ref m_Data.RaphePterygomandibularisRight, ref m_Visualization.RaphePterygomandibularisLeft, ref m_Visualization.RaphePterygomandibularisRight);
            SwapIfNeeded(upperPlane, ref m_Data.MolarPointUpperLeft, ref m_Data.MolarPointUpperRight, ref m_Visualization.MolarPointUpperLeft, ref m_Visualization.MolarPointUpperRight);
            SwapIfNeeded(lowerPlane, ref m_Data.CheekFraenumLeft, ref m_Data.CheekFraenumRight, ref m_Visualization.CheekFraenumLeft, ref m_Visualization.CheekFraenumRight);
            SwapIfNeeded(lowerPlane, ref m_Data.FirstPremolarPositionLowerLeft, ref m_Data.FirstPremolarPositionLowerRight, ref m_Visualization.FirstPremolarPositionLowerLeft, ref m_Visualization.FirstPremolarPositionLowerRight);
            SwapIfNeeded(lowerPlane, ref m_Data.MolarPointLowerLeft, ref m_Data.MolarPointLowerRight, ref m_Visualization.MolarPointLowerLeft, ref m_Visualization.MolarPointLowerRight);
            SwapIfNeeded(lowerPlane, ref m_Data.StopLineLeft, ref m_Data.StopLineRight, ref m_Visualization.StopLineLeft, ref m_Visualization.StopLineRight);
        }

        private Vec3? m_LeftReference;

        private void SwapIfNeeded(CPlane? medianPlane, ref Vec3? left, ref Vec3? right, ref ViewerObject leftMarker, ref ViewerObject rightMarker)
        {
            // Values and markers are swapped together, and the labels are rewritten so each
            // marker's text names the side it now stands for. Only SphereObject markers carry
            // text.
            if (!ProstheticModelAnalysisData.LeftAndRightAreSwapped(medianPlane, left, right, m_LeftReference))
                return;
            (left, right) = (right, left);
            (leftMarker, rightMarker) = (rightMarker, leftMarker);
            if (leftMarker is SphereObject l)
                l.Text = ConfigBase.Translation["Left"];
            if (rightMarker is SphereObject r)
                r.Text = ConfigBase.Translation["Right"];
        }

        /// <summary>The direction of the papilla incisiva marker line: from the papilla curve's centre to the sphere.</summary>
        private Vec3 PapillaIncisivaMarkerLineDirection()
        {
            // A missing sphere or curve turns the difference into NaN.
            var sphere = m_Data.PapillaIncisivaSphere?.Location ?? Vec3.NaN;
            var center = m_Data.PapillaIncisiva?.Location ?? Vec3.NaN;
            return (sphere - center).GetNormalized();
        }

        /// <summary>The direction the marker line is projected along: the occlusal axis.</summary>
        private Vec3 PapillaIncisivaMarkerLineProjectDirection()
        {
            // Falls back on AxisOcclusal when the occlusal plane object is not a cylinder.
            return (m_Visualization.OcclusalPlane as CylinderObject)?.AxisDirection ?? AxisOcclusal;
        }

        /// <summary>Where the papilla incisiva sphere meets the upper labial surface limit (projected onto it).</summary>
        private Vec3 PapillaIncisivaLabialSurfaceProjectionPoint()
        {
            var sphere = m_Data.PapillaIncisivaSphere?.Location ?? Vec3.NaN;
            // Without a valid upper labial limit the sphere location itself is returned.
            if (m_Data.LabialSurfacesLimitUpperJaw is CPlane limit && limit.IsValid)
                return limit.projectPoint(sphere);
            return sphere;
        }

        #endregion

        #region Auto detection

        private void buttonAutoDetectRapheMedianPlaneUpperJaw_Click(object sender, RoutedEventArgs e)
        {
            var front = m_Data?.PapillaIncisivaSphere?.Location;
            // Each side prefers its tuber centre and falls back on its upper molar point on its
            // own. Mixed pairs can therefore occur.
            var back = Middle(TuberLeftCenterOrNull ?? m_Data?.MolarPointUpperLeft, TuberRightCenterOrNull ?? m_Data?.MolarPointUpperRight);
            if (!SetRapheMedianPlane(true, front, back))
                return;
            OnRahpeMedianPlaneChanged(true);
        }

        private void buttonAutoDetectRapheMedianPlaneLowerJaw_Click(object sender, RoutedEventArgs e)
        {
            var front = m_Data?.LingualFrenulum;
            // Each side prefers its tuberculum centre and falls back on its lower molar point on
            // its own.
            var back = Middle(m_Data?.TuberculumAlveolareMandibulaeLeftCenterOrNull ?? m_Data?.MolarPointLowerLeft, m_Data?.TuberculumAlveolareMandibulaeRightCenterOrNull ?? m_Data?.MolarPointLowerRight);
            if (!SetRapheMedianPlane(false, front, back))
                return;
            OnRahpeMedianPlaneChanged(false);
        }

        /// <summary>
        /// Example: Middle((0,0,0), (4,2,0)) = (2,1,0). It is null if either side is missing, and
        /// then no median plane is set.
        /// </summary>
        private static Vec3? Middle(Vec3? a, Vec3? b) => a != null && b != null ? a.Value + (b.Value - a.Value) / 2 : null;

        /// <summary>The median plane of a jaw: through its front landmark and the middle of its back ones, upright on the occlusal plane.</summary>
        private bool SetRapheMedianPlane(bool upperJaw, Vec3? front, Vec3? back)
        {
            // Returns false without touching m_Data when a landmark or the occlusal axis is
            // missing. The callers then skip OnRahpeMedianPlaneChanged.
            if (m_Data == null || front == null || back == null || AxisOcclusal.isNaN_Or_Infinity)
                return false;
            // The plane holds both the front-to-back line and the occlusal axis. Example: front
            // (0,10,0), back (0,−20,0), axis (0,0,1). (0,−30,0) × (0,0,1) = (−30,0,0), which gives
            // the plane x = 0. A back point straight along the axis from the front gives a zero
            // cross product and is rejected below.
            var normal = (back.Value - front.Value).Cross(AxisOcclusal).GetNormalized();
            if (normal.isNaN_Or_Infinity || normal.isZeroVector)
                return false;
            var plane = new CPlane(normal, front.Value);
            if (upperJaw)
                m_Data.RapheMedianPlaneUpperJaw = plane;
            else
                m_Data.RapheMedianPlaneLowerJaw = plane;
            m_Visualization.CreateOrUpdateRapheMedianPlaneWhileModelAnalysisIsActiveVisualization(upperJaw);
            InitRapheMedianPlaneHelpers(upperJaw);
            return true;
        }

        private void buttonAutoDetectLabialSurfacesLimitUpperJaw_Click(object sender, RoutedEventArgs e)
        {
            SetLabialSurfacesLimit(true, m_Data?.PapillaIncisivaSphere?.Location, m_Data?.RapheMedianPlaneUpperJaw);
        }

        private void buttonAutoDetectLabialSurfacesLimitLowerJaw_Click(object sender, RoutedEventArgs e)
        {
            SetLabialSurfacesLimit(false, m_Data?.FrontalRidgeLineCenter, m_Data?.RapheMedianPlaneLowerJaw);
        }

        /// <summary>The labial surface limit of a jaw: upright on the occlusal and the median plane, through the front landmark.</summary>
        private void SetLabialSurfacesLimit(bool upperJaw, Vec3? front, CPlane? medianPlane)
        {
            if (m_Data == null || front == null || medianPlane == null || AxisOcclusal.isNaN_Or_Infinity)
                return;
            // The result is upright on both planes. Example: median normal (1,0,0) and axis
            // (0,0,1) give (1,0,0) × (0,0,1) = (0,−1,0), so the limit faces front to back through
            // the front landmark.
            var normal = medianPlane.Value.Normal.Cross(AxisOcclusal).GetNormalized();
            if (normal.isNaN_Or_Infinity || normal.isZeroVector)
                return;
            if (upperJaw)
                m_Data.LabialSurfacesLimitUpperJaw = new CPlane(normal, front.Value);
            else
                m_Data.LabialSurfacesLimitLowerJaw = new CPlane(normal, front.Value);
            m_Visualization.CreateOrUpdateLabialSurfaceLimitWhileModelAnalysisIsActive(upperJaw);
            OnLabialSurfaceLimitChanged(upperJaw);
        }

        /// <summary>The frontal ridge line centre: the point of the lower alveolar ridge line nearest the lower median plane.</summary>
        private void buttonAutoDetectFrontalRidgeLineCenter_Click(object sender, RoutedEventArgs e)
        {
            var ridge = m_Data?.AlveolarRidgeLineLower;
            var median = m_Data?.RapheMedianPlaneLowerJaw;
            if (ridge == null || ridge.ControlPointCount == 0 || median == null)
                return;
            // OrderBy is stable, so when distances are equal the earliest render point wins. This
            // searches the render points, not the control points.
            m_Data.FrontalRidgeLineCenter = ridge.RenderPoints.OrderBy(p => median.Value.distanceTo(p)).First();
            m_Visualization.CreateOrUpdateFrontalRidgeLineCenterVisualization();
            UpdateCurrentStepCompletion();
        }

        /// <summary>
        /// The lower alveolar ridge line through the lower landmarks, from the left tuberculum over the left premolar,
        /// the frontal ridge line centre and the right premolar to the right tuberculum.
        /// </summary>
        private void buttonAutoDetectAlveolarRidgeLine_Click(object sender, RoutedEventArgs e)
        {
            if (m_Data == null || LowerJaw == null)
                return;
            // All five landmarks are needed. With any one missing, the old ridge line stays
            // untouched.
            var points = new[]
            {
                m_Data.TuberculumAlveolareMandibulaeLeftCenterOrNull, m_Data.FirstPremolarPositionLowerLeft, m_Data.FrontalRidgeLineCenter,
                m_Data.FirstPremolarPositionLowerRight, m_Data.TuberculumAlveolareMandibulaeRightCenterOrNull,
            };
            if (points.Any(p => p == null))
                return;
            // The previous ridge line is disposed before it is replaced, so its scene objects do
            // not stay behind.
            m_Data.AlveolarRidgeLineLower?.Dispose();
            var ridge = new SplineCurveDrawingInterface(GetScene(), true, false, 3);
            foreach (var p in points)
                ridge.AddControlPoint(p.Value, AxisOcclusal);
            ridge.ControlPointRadius = ProstheticModelAnalysisStyle.SplineControlPointRadius;
            ridge.ControlPointRadiusNearMouse = ProstheticModelAnalysisStyle.SplineControlPointRadiusNearMouse;
            ridge.ColorOfLine = ridge.ColorOfErrors = ProstheticModelAnalysisStyle.SplineColor;
            ridge.ColorOfControlPoints = ProstheticModelAnalysisStyle.SplineControlPointColor;
            ridge.LineThickness = ProstheticModelAnalysisStyle.SplineThickness;
            // Clicks that edit the ridge line target the lower jaw.
            ridge.CurrentClickTargetObjectSingle = LowerJaw;
            // Render points are built here; the frontal ridge line centre detection reads them.
            ridge.RecomputeRenderPoints();
            ridge.VisibilityGroupName = "TotalProsthesis.ModelAnalysis\\AlveolarRidgeLines\\AlveolarRidgeLinesLower$";
            m_Data.AlveolarRidgeLineLower = ridge;
            UpdateCurrentStepCompletion();
        }

        /// <summary>
        /// The lower molar points on the alveolar ridge line, starting from the tuberculum centres; the processor fits
        /// them to the ridge line and the median plane.
        /// </summary>
        private void AutoDetectMolarPointsOnLowerJaw()
        {
            // Nothing is detected unless the median plane in use is a CylinderObject, since its
            // axis and location feed the fit.
            var rahpe = RapheMedianPlaneLowerJawToUseInCurrentMode as CylinderObject;
            if (m_Data?.OcclusalPlane == null || rahpe == null || LowerJaw == null)
                return;
            // Each side starts from its tuberculum centre, else its lower first premolar position,
            // chosen independently.
            var left = m_Data.TuberculumAlveolareMandibulaeLeftCenterOrNull ?? m_Data.FirstPremolarPositionLowerLeft;
            var right = m_Data.TuberculumAlveolareMandibulaeRightCenterOrNull ?? m_Data.FirstPremolarPositionLowerRight;
            if (left == null || right == null)
                return;
            // Copies, because the processor moves the start points through ref.
            Vec3 l = left.Value, r = right.Value;
            ProstheticModelAnalysisProcessor.UpdateMolarPoints(m_Visualization.MolarPointHelperlines, ref l, ref r, LowerJaw, m_Data.AlveolarRidgeLineLower, rahpe.AxisDirection, rahpe.Location, m_Data.OcclusalPlane.Value);
            m_Data.MolarPointLowerLeft = l;
            m_Data.MolarPointLowerRight = r;
            m_Visualization.CreateOrUpdateMolarPointsVisualization(false);
            UpdateCurrentStepCompletion();
        }

        /// <summary>The stop lines, starting from the lower molar points; the processor fits them.</summary>
        private void AutoDetectStopLine()
        {
            var rahpe = RapheMedianPlaneLowerJawToUseInCurrentMode as CylinderObject;
            if (m_Data?.OcclusalPlane == null || rahpe == null || LowerJaw == null || m_Data.MolarPointLowerLeft == null || m_Data.MolarPointLowerRight == null)
                return;
            Vec3 l = m_Data.MolarPointLowerLeft.Value, r = m_Data.MolarPointLowerRight.Value;
            // The lower molar points go in both as start values and as fixed references.
            ProstheticModelAnalysisProcessor.UpdateStopLines(m_Visualization.StopLineHelperlines, ref l, ref r, LowerJaw, m_Data.AlveolarRidgeLineLower, rahpe.AxisDirection, rahpe.Location, m_Data.OcclusalPlane.Value, m_Data.MolarPointLowerLeft.Value, m_Data.MolarPointLowerRight.Value);
            m_Data.StopLineLeft = l;
            m_Data.StopLineRight = r;
            m_Visualization.CreateOrUpdateStopLineVisualization();
            UpdateCurrentStepCompletion();
        }

        /// <summary>The lower molar points carried over to the upper jaw along the occlusal axis (where the axis meets it).</summary>
        private void AutoDetectMolarPointsOnUpperJaw()
        {
            if (m_Data == null || UpperJaw == null || AxisOcclusal.isNaN_Or_Infinity)
                return;
            // A missing lower molar point leaves the matching upper point null, which clears any
            // earlier value.
            m_Data.MolarPointUpperLeft = ProjectOnUpperJaw(m_Data.MolarPointLowerLeft);
            m_Data.MolarPointUpperRight = ProjectOnUpperJaw(m_Data.MolarPointLowerRight);
            m_Visualization.CreateOrUpdateMolarPointsVisualization(true);
            UpdateCurrentStepCompletion();
        }

        private Vec3? ProjectOnUpperJaw(Vec3? point)
        {
            if (point == null)
                return null;
            // The ray goes along the occlusal axis first and along the opposite direction only
            // when that finds nothing. No hit in either direction gives null.
            var hit = UpperJaw.findRayIntersection(new Ray(point.Value, AxisOcclusal), 0, double.MaxValue)
                ?? UpperJaw.findRayIntersection(new Ray(point.Value, -AxisOcclusal), 0, double.MaxValue);
            return hit?.LocationGlobal;
        }

        private void buttonAutoDetectFinalSetupLines_Click(object sender, RoutedEventArgs e)
        {
            if (m_processor == null || m_Data == null)
                return;
            AutoDetectFinalSetupLinesAndCommonCorrectionAreas();
            UpdateCurrentStepCompletion();
        }

        #endregion

        #region Accept and reject

        public override async Task<bool> AcceptAsync()
        {
            if (m_processor == null || m_Data == null)
                return false;
            // Both tool windows are closed before storing, so the data holds what they applied.
            ManuallyCloseOpeningBiteWindow(true, true);
            ManuallyCloseDefineOcclusalPlaneTool(true, true);
            return await SetDataAndClose(ToothPartForStorage);
        }

        /// <summary>
        /// Finishes the processor's action, puts left and right in order and writes every landmark into the mesh
        /// metadata of the storage part (as RestoreFromMeshMetaData reads it), with the analysis type.
        /// </summary>
        private async Task<bool> SetDataAndClose(ToothPart toothPart)
        {
            // FinalizeAction and the left/right order run even when there is no storage part. The
            // result is then false and IsSuccess stays false.
            m_processor.FinalizeAction();
            CheckIfLeftRightMarkingsNeedToBeSwapped();
            if (toothPart == null)
                return false;

            m_Data.StoreToMeshMetaData(toothPart);
            // The slider's value is stored, not m_Data.NoseWidth.
            toothPart.SetMeshData_Double("ModelAnalysis.NoseWidth", noseWidth.Value);
            // With no articulator chosen, any value stored earlier stays.
            if (SelectedArticulatorFolderName != null)
                toothPart.SetMeshData_String("ModelAnalysis.SelectedArticulator", SelectedArticulatorFolderName);
            // Stored as an int, so reordering the enum's members changes what stored analyses
            // mean.
            toothPart.SetMeshData_Int("ModelAnalysis.Mode", (int)Mode);

            IsSuccess = true;
            RestoreDefaultRenderEffects();
            if (Config.ApplicationSettings.AutoSaveSceneOnImportantSteps && IsInsideWizard)
            {
                await AutoSaveSceneToProjectDirForProcessorAsync(true, true, null);
            }
            return true;
        }

        public override bool Reject()
        {
            ManuallyCloseOpeningBiteWindow(false, true);
            ManuallyCloseDefineOcclusalPlaneTool(false, true);
            RestoreDefaultRenderEffects();
            return base.Reject();
        }

        private bool IsSuccess { get; set; }

        protected override void Dispose(bool disposing)
        {
            // On the finalizer path only the base cleanup runs.
            if (!disposing)
            {
                base.Dispose(disposing);
                return;
            }
            var scene = GetScene();
            if (scene != null)
            {
                scene.OnMouseDownObject -= OnMouseDownObjectEvent;
                scene.OnMouseMoveOverObject -= OnMouseMoveOverObject;
                scene.MouseUp -= OnMouseUp;
                scene.MouseDown -= OnMouseDown;
                scene.MouseLeave -= OnMouseLeave;
                scene.MouseMove -= OnMouseMove;
            }
            m_OcclusalPlane_Window?.Dispose();
            m_OcclusalPlane_Window = null;
            m_OpeningBite_Window?.Dispose();
            m_OpeningBite_Window = null;
            m_BiteOpeningControl?.Dispose();
            m_BiteOpeningControl = null;
            m_RapheMedianRotationSphere?.Dispose();
            m_PapillaIncisivaMarkerSphere?.Dispose();
            m_PapillaIncisivaCenterLine.ForEach(o => o.Dispose());
            m_PapillaIncisivaLabialSurfaceDistanceArrow?.Dispose();
            m_PapillaIncisivaLabialSurfaceDistanceText?.Dispose();
            m_TuberculumAlveolareMandibulae_InnermostPoint_Left?.Dispose();
            m_TuberculumAlveolareMandibulae_InnermostPoint_Right?.Dispose();
            m_Visualization?.Dispose();
            m_Visualization = null;
            m_Data?.Dispose();
            m_Data = null;
            // Restored after data and visualization are disposed, and only for objects present at
            // preparation.
            if (m_Visibilities != null)
            {
                foreach (var v in m_Visibilities)
                    v.Key.Visible = v.Value;
                m_Visibilities = null;
            }
            RestoreVisibilityFlags();
            base.Dispose(disposing);
        }

        #endregion
    }
}
