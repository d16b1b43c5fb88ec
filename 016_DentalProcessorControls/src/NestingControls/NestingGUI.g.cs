using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using settings = DentalData.Config.ApplicationSettings;

namespace DentalProcessorControls.NestingControls
{
    public partial class NestingGUI :
    System.Windows.Controls.UserControl,
    System.IDisposable,
    System.ComponentModel.INotifyPropertyChanged,
    System.Windows.Markup.IComponentConnector
    {
        public NestingGUI()
            : this((System.Windows.Window)null, true, null, DentalProcessorControls.NestingControls.NestingGUIHiddenMode.Default)
        {

        }

        DentalBaseDotNet.WeakReferenceT<DentalNesting.MaterialBlock>? m_LastSavedMaterialBlock;

        public void UpdateMainWindowTitle()
        {
            System.Windows.Window cw = ContainerWindow as DentalCADWindow;
            if (cw != null)
            {
                string strEnd = "";
                if ((this.m_Nesting != null) && (this.m_Nesting.MaterialBlock != null))
                    strEnd += this.m_Nesting.MaterialBlock.MaterialBlockID;
                ((DentalCADWindow)cw).UpdateWindowTitle(NestingProcessorControl is null ? (bool?)false : null, strEnd);
            }
        }

        /// <summary>
        /// Window the NestingGUI is displayed in.
        /// </summary>
        public System.Windows.Window ContainerWindow
        {
            get
            {
                if (_containerWindow != null)
                    return _containerWindow;
                else
                    return System.Windows.Window.GetWindow(this);
            }
            set
            {
                _containerWindow = value;
            }
        }

        public System.Windows.Window ContainerWindowAsOwnerForDentalToolWindowDisplay
        {
            get
            {
                if (_ContainerWindowAsOwnerForDentalToolWindowDisplay != null)
                    return _ContainerWindowAsOwnerForDentalToolWindowDisplay;
                return ContainerWindow;
            }
            set
            {
                _ContainerWindowAsOwnerForDentalToolWindowDisplay = value;
            }
        }

        System.Windows.Window _containerWindow;
        System.Windows.Window _ContainerWindowAsOwnerForDentalToolWindowDisplay;
        List<Type> toolWindows = new List<Type>();

        DentalData.ViewerHost? viewerHost;

        bool _isMaterialLibraryLoading;

        bool _isLoadedDesignsExpanded;

        bool _isMaterialBlockSelected;

        public bool _NestingGUIClosedRecieved;

        bool _isMaterialLibraryVisible;

        bool _isNestingQueueVisible;

        CNCMachineSelector _cncMachineSelector;

        DentalData.Scene? _useThisExternalScene;

        public CNCMachineSelector cncMachineSelector
        {
            get { return _cncMachineSelector; }
            set
            {
                _cncMachineSelector = value;
                RaisePropertyChanged("cncMachineSelector");
            }
        }

        public bool IsHiddenNestingGUIMode
        {
            get
            {
                return (NestingGUIHiddenMode == DentalProcessorControls.NestingControls.NestingGUIHiddenMode.IsHiddenNestingGUIMode || NestingGUIHiddenMode == DentalProcessorControls.NestingControls.NestingGUIHiddenMode.IsHiddenNestingGUIModeForINCADNesting);
            }
        }
        public NestingGUIHiddenMode NestingGUIHiddenMode => _NestingGUIHiddenMode;

        NestingGUIHiddenMode _NestingGUIHiddenMode;

        bool _ContainerWindowIsSpeciallyForNesting = true;

        bool _VisualizeUndercutsByAngles = DentalData.Config.ApplicationSettings.NestingShowVisualizeUndercutsByAngles;

        public bool IsStandAloneNestingMode = DentalData.Config.ApplicationSettings.ForceNesting;

        public NestingGUI(System.Windows.Window containerWindow, bool containerWindowIsSpeciallyForNesting, DentalData.Scene? useThisExternalScene = null, NestingGUIHiddenMode nestingGUIMode = DentalProcessorControls.NestingControls.NestingGUIHiddenMode.Default)
        {
            _NestingGUIHiddenMode = nestingGUIMode;
            _useThisExternalScene = useThisExternalScene;
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                _containerWindow = containerWindow;
                _ContainerWindowIsSpeciallyForNesting = containerWindowIsSpeciallyForNesting;
                cncMachineSelector = new CNCMachineSelector();
                cncMachineSelector.ShowApplyButton = false;
                cncMachineSelector.OnCNCMachineSelectorApplyMachine += new OnCNCMachineSelectorApplyMachineEventHandler(this.cncSelector_OnApplyMachine);
                this.Loaded += this.NestingGUI_Loaded;

                DentalNesting.IStabilizerEditInterface.IStabilizerEditInterfaceCreator = DentalNestingProcessors.StabilizerEditInterface.Create;
            }

            InitializeComponent();

            viewerHost = new DentalData.ViewerHost(DentalData.Config.ApplicationSettings.UseD3DInteropForMainViewer);
            openGLView.DataContext = viewerHost;
            openGLView.Content = viewerHost.SceneContainer;

            panelMultiLayer.Visibility = System.Windows.Visibility.Collapsed;
            this.DataContext = this;
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                return;
            if (DentalData.Config.ApplicationSettings.NestingHideImportButton)
                buttonImportConstruction.Visibility = System.Windows.Visibility.Collapsed;

            checkBoxFilterByCurrentMachine.IsChecked = DentalData.Config.ApplicationSettings.NestingFilterMaterialBlocksByMachine;
            checkBoxKeep4AxisFixed.IsChecked = DentalData.Config.ApplicationSettings.NestingLimit4AxisManualRotationsByDefault;
            clearNestingButton.IsEnabled = false;

            cncSelectorContainer.Content = cncMachineSelector;
            if (cncMachineSelector != null)
                cncSelectorContainer.Visibility = System.Windows.Visibility.Visible;

            if (DentalData.Config.ApplicationSettings.NestingShowDefaultViews)
            {
                panelDefaultView.Visibility = System.Windows.Visibility.Collapsed;
                viewButtonGrid.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                panelDefaultView.Visibility = System.Windows.Visibility.Visible;
                viewButtonGrid.Visibility = System.Windows.Visibility.Collapsed;
            }

            bool b;

            b = DentalData.Config.ApplicationSettings.NestingShowSaveButtonAsCAM;
            if (DentalData.Config.ApplicationSettings.NestingShowCloseButton || !containerWindowIsSpeciallyForNesting && !DentalData.Config.ApplicationSettings.ForceNesting)
                closeNestingButton.Visibility = System.Windows.Visibility.Visible;
            VisualizeUndercutsByAngles = DentalData.Config.ApplicationSettings.NestingShowVisualizeUndercutsByAngles;
            boxEstimateMillingAngles.Visibility = DentalData.Config.ApplicationSettings.NestingShowVisualizeUndercuts ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            expReconstructionView.Visibility = DentalData.Config.ApplicationSettings.NestingShowLoadedDesigns ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            machineExpanderToggle.IsChecked = DentalData.Config.ApplicationSettings.NestingMachineCardExpandedOnStartup.HasValue ? DentalData.Config.ApplicationSettings.NestingMachineCardExpandedOnStartup : DentalData.Config.ApplicationSettings.NestingCardsExpandedOnStartup; ;

            Binding binding = new Binding("IsActive")
            {
                Source = ContainerWindow,
                Mode = BindingMode.OneWay
            };
            AngleColorPopup.SetBinding(Popup.IsOpenProperty, binding);

            if (!DentalData.Config.ApplicationSettings.ShowHelpButtonInNestingWindow || ActionButtonCustomerHelpURL == null)
            {
                actionButtonCustomerHelp.Visibility = Visibility.Collapsed;
            }
            else
            {
                actionButtonCustomerHelp.Visibility = Visibility.Visible;
            }

            if (this.cncMachineSelector != null && this.toolsButton != null)
            {
                Binding toolsButtonBinding = new Binding(nameof(cncMachineSelector.IsConfigureToolsButtonEnabled))
                {
                    Source = this.cncMachineSelector
                };
                this.toolsButton.SetBinding(UIElement.IsEnabledProperty, (BindingBase)toolsButtonBinding);

                Binding toolsButtonVisibilityBinding = new Binding(nameof(cncMachineSelector.ShowConfigureToolsButton))
                {
                    Source = this.cncMachineSelector,
                    Converter = new System.Windows.Controls.BooleanToVisibilityConverter()
                };
                this.toolsButton.SetBinding(UIElement.VisibilityProperty, (BindingBase)toolsButtonVisibilityBinding);
                toolsButton.Click -= this.cncMachineSelector.buttonConfigureMachineTools_Click;
                toolsButton.Click += this.cncMachineSelector.buttonConfigureMachineTools_Click;
            }

            NestingProcessorControl = null;
            UpdateMainWindowTitle();
        }
        public String ActionButtonCustomerHelpURL
        {
            get
            {
                if (!string.IsNullOrEmpty(DentalData.Config.ApplicationSettings.ShowHelpButtonInNestingWindowURL))
                    return DentalData.Config.ApplicationSettings.ShowHelpButtonInNestingWindowURL;

                string url = "";
                if (DentalConfig.ConfigBase.Translation.TryTranslate("Nesting.CustomerHelpButton.URL", ref url))
                    return url;

                return null;
            }
        }

        private void actionButtonCustomerHelp_Click(object sender, RoutedEventArgs e)
        {
            DentalGUIHelper.OnlineHelpButton.OpenHelpForURLTranslation(ActionButtonCustomerHelpURL);
            this.actionButtonCustomerHelp.IsChecked = false;
        }



        bool nestingChanged;

        NestingMaterialBlockLibraryView? _NestingMaterialBlockLibraryView;

        public static bool PrepareStartup(System.Windows.Threading.Dispatcher dispatcher)
        {
            try
            {
                using (var w = new DentalBaseDotNet.HourGlassHolder())
                {
                    DentalNesting.RunCNCProcess.Dispatcher = dispatcher;
                    DentalNesting.Nesting.InitBlankLibraryAndMachineDescriptors();
                }

                return true;
            }
            catch (DentalNesting.DentalNestingConfigurationException)
            {
                return false;
            }
            catch (Exception e)
            {
                DentalConfig.ErrorReporting.HandleException(new Exception("NestingGUI.PrepareStartup crash", e), false);
                return false;
            }
        }

        static bool IsMaterialBlockLibraryDirUsable()
        {
            string dir = DentalData.Config.ApplicationSettings.MaterialBlockLibraryDir;
            return dir != null && dir.Trim() != "" && DentalProcessors.NestingQueueProcessor.UseNestingQueue();
        }

        static void CreateMaterialBlockPrototypesIfRequired()
        {
            if (!settings.NestingMaterialBlockCreateBlankFromFileCreatePrototypesIfRequired || string.IsNullOrWhiteSpace(settings.MaterialBlockLibraryPrototypeDir))
                return;

            DentalBaseDotNet.AsyncOperationWatchDog watchDog = settings.NestingMaterialBlockCreateBlankFromFileAndExit ? new DentalBaseDotNet.AsyncOperationWatchDog() : null;
            DentalNesting.MaterialBlockLibrary.CreatePrototypes(settings.MaterialBlockLibraryPrototypeDir, false, watchDog, false);
        }

        public static bool? HandleNestingMaterialBlockCreateBlankFromFile(string fname, DentalNesting.MaterialBlockLibrary materialBlockLibraryIfExists, bool? autoDeleteFileOnSuccess, bool? autoDeleteFilesIfBlankAlreadyExists)
        {
            if (string.IsNullOrWhiteSpace(fname))
                return null;
            if (!IsMaterialBlockLibraryDirUsable())
                return false;

            CreateMaterialBlockPrototypesIfRequired();
            return DentalNesting.MaterialBlockLibrary.HandleNestingMaterialBlockCreateBlankFromFile(fname, materialBlockLibraryIfExists, autoDeleteFileOnSuccess, autoDeleteFilesIfBlankAlreadyExists);
        }

        public static List<string> HandleNestingMaterialBlockCreateBlankFromFilesInMaterialBlockLibraryDir()
        {
            if (!IsMaterialBlockLibraryDirUsable())
                return null;

            CreateMaterialBlockPrototypesIfRequired();
            using (var library = new DentalNesting.MaterialBlockLibrary(DentalData.Config.ApplicationSettings.MaterialBlockLibraryDir, false, false, (System.ComponentModel.RunWorkerCompletedEventHandler)null, false))
            {
                return library.HandleNestingMaterialBlockCreateBlankFromFilesInMaterialBlockLibraryDir();
            }
        }

        bool didStartupTasks = false;

        bool _DidStartupTasksAfterEverythingIsLoadedAndDone = false;

        int _OnRevertHistoryBlockLoading = 0;

        bool _RefreshEntriesInCurrentNestingFromNestinQueueIgnoreIsEnqueued = false;

        public int _RefreshEntriesInCurrentNestingFromNestinQueueIgnore = 1;

        List<DentalNesting.Reconstruction>? _RefreshEntriesInCurrentNestingDontDiscardThese;

        public bool IgnoreInvokeDoStartup = false;

        private bool _UpdateSupportDisconnectParametersOnlyFromGuiToNestingIfRequiredAutomatically = true;


        private object _toolbarContent;
        public object NavigationBarContent
        {
            get
            {
                if (mainGrid.Children.Contains(navigationMenu))
                {
                    mainGrid.Children.Remove(navigationMenu);
                    navigationMenu.DataContext = this;
                    DentalConfig.VisualTreeConfigurator.Walk(this.navigationMenu);
                }
                return navigationMenu;
            }
        }


        int AutoShowBlockLibraryPending;
        int AutoShowNestingQueuePending;

        bool _isNestingActionsEnabled;

        System.WeakReference? _NestingProcessorControlRef;

        [NonSerialized]
        DentalNesting.MaterialBlockTypeDescriptor? m_MaterialBlockTypeDescriptorLastUsed = null;

        DentalNesting.Nesting? m_Nesting;

        private DentalHelperLib.DentalToolWindow? m_SpaceRulerWindow;

        private DentalHelperLib.DentalToolWindow? m_RenderEffectControlWindow;

        private DentalHelperLib.ViewerObjectAndScenePropertiesBackup? _ViewerObjectAndScenePropertiesBackup = null;

        // RunCNC
        DentalNesting.MachineDescriptor? _LastWarningDoneMachineDescriptor;

        bool _UpdateSlotSelectionRunning = false;



        private RunCNCControl _RunCNCControlEmbeddedInNestingGUI = null;

        private System.Windows.Threading.DispatcherOperation? _UpdateCheckboxShowCNCSimulationUI_DispatcherOperation_ = null;

        private bool? _NestingRunCNCEmbeddedInNestingGUI = null;

        private bool _InExtremeCompactMode;

        Visibility? _InExtremeCompactModetbMachineOnVisibilityBefore;

        bool? _InExtremeCompactModeMachineSelectorTools = null;

        double? _InExtremeCompactModeOldMaxWidth = null;

        double? _InExtremeCompactModeOldMaxHeight = null;

        bool _isBackColorChanging = false;

        public NestingGUIClosedEvent? NestingGUIClosed;

        DentalNesting.MaterialBlockLibrary? _MaterialBlockLibrary;

        bool _InitMaterialBlockLibraryCalled;

        int _NestingMaterialBlockLibraryViewWindow_Closing_NeverAskLockCount;

        bool _NestingMaterialBlockLibraryView_NestingMaterialBlockLibraryViewOnLoadEventMachineChangedEventHappened;

        NestingQueueView? _NestingQueueView;

        DentalNesting.NestingQueue? _NestingQueue;

        bool _InitNestingQueueCalled;

        int _DoNestingQueueView_OnLoadUnloadButtonGoingOnRightNow;

        CNCViewControl? CNCViewControl;

        bool? _mc_InitExternalImportedPlacementIfPossible_NestingMaterialBlockCreatorAcceptEventUseNowInNesting;

        System.Windows.Threading.DispatcherTimer? _UpdateHeightTimer;

        private int _UpdateGUIFromNestingSoonPending = 0;

        private bool _LastUpdateGUIByPreformNestingMode = false;

        bool? _actionButtonSollaDor_OldStateFromUserClicks;

        DentalNesting.Nesting.DisableRenderEffectsHolder? actionButtonSollaDorLockToKeepItOff;
    }
}
