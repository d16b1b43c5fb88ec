/*
 * Builds the nesting user control and its host-window plumbing. The main constructor first wires
 * runtime-only parts (CNC machine selector, Loaded handler, stabilizer editor factory), then loads
 * the markup, attaches the 3D viewer host, hooks a scroll-bar watcher, and applies application
 * settings to show or hide buttons and panels, ending with a window-title refresh. Window
 * properties resolve lazily: an explicitly set window wins, otherwise the window WPF finds for the
 * control. Static helpers prepare nesting startup and turn files into material blanks, guarded by
 * the library directory and nesting-queue checks and optionally creating prototypes first.
 */
using DentalBaseDotNet;
using DentalBaseDotNet.CE_Messages;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalNesting;
using DentalGUIHelper;
using DentalProcessors;
using DentalToothSelectionControl;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WPFToothSelectionControl;
using D = DentalData.Config;
using WeakReferenceT = DentalBaseDotNet.WeakReferenceT<DentalNesting.MaterialBlock>;
using System.Windows.Media.Media3D;
using GalaSoft.MvvmLight.Messaging;
using ToothData;
using DentalData;

namespace DentalProcessorControls.NestingControls
{
    # region Main NestingGUI
    public partial class NestingGUI : UserControl, IDisposable, INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Typed through the WeakReferenceT alias in the usings, which binds it to MaterialBlock.
        /// </summary>
        WeakReferenceT m_LastSavedMaterialBlock;

        /// <summary>
        /// Container for the window in which this UserControl is embedded. This is set either by the ContainerWindow property or by passing parameters in the constructor. It is used to update the window title with the MaterialBlock of the current Nesting
        /// </summary>
        Window _containerWindow;

        /// <summary>
        /// Created in the constructor after InitializeComponent; it becomes openGLView's
        /// DataContext and supplies its SceneContainer as that view's content.
        /// </summary>
        ViewerHost viewerHost;

        bool _isMaterialLibraryLoading;
        bool _isLoadedDesignsExpanded;
        bool _isMaterialBlockSelected;
        bool _isMaterialLibraryVisible;
        bool _isNestingQueueVisible;

        /// <summary>
        /// Only created outside design mode, so in the designer it stays null; its apply event is
        /// routed to cncSelector_OnApplyMachine and the instance is placed into
        /// cncSelectorContainer.
        /// </summary>
        public CNCMachineSelector cncMachineSelector;

        /// <summary>
        /// Stored from the constructor argument even in design mode; null when the caller passes
        /// none, which the parameterless constructor always does.
        /// </summary>
        DentalData.Scene _useThisExternalScene;

        /// <summary>
        /// Set once from the constructor parameter and exposed read-only through
        /// IsHiddenNestingGUIMode.
        /// </summary>
        bool _IsHiddenNestingGUIMode;

        object _toolbarContent;

        bool nestingChanged;

        public bool _NestingGUIClosedRecieved;

        public bool IgnoreInvokeDoStartup;

        bool didStartupTasks;

        bool _DidStartupTasksAfterEverythingIsLoadedAndDone;

        int _OnRevertHistoryBlockLoading;

        bool _RefreshEntriesInCurrentNestingFromNestinQueueIgnoreIsEnqueued;

        List<Reconstruction> _RefreshEntriesInCurrentNestingDontDiscardThese;

        int AutoShowBlockLibraryPending;

        int AutoShowNestingQueuePending;

        List<Type> toolWindows = new List<Type>();

        /// <summary>
        /// Defaults to true and is overwritten by the constructor argument only outside design
        /// mode.
        /// </summary>
        bool _ContainerWindowIsSpeciallyForNesting = true;

        /// <summary>
        /// Seeded from the same setting that the constructor later assigns through the
        /// VisualizeUndercutsByAngles property, so both paths start from one value.
        /// </summary>
        bool _VisualizeUndercutsByAngles = D.ApplicationSettings.NestingShowVisualizeUndercutsByAngles;

        /// <summary>
        /// Public and starts at 1 rather than 0.
        /// </summary>
        public int _RefreshEntriesInCurrentNestingFromNestinQueueIgnore = 1;

        bool _UpdateSupportDisconnectParametersOnlyFromGuiToNestingIfRequiredAutomatically = true;

        /// <summary>
        /// Keyed by viewer object, one bool per object; starts empty.
        /// </summary>
        Dictionary<ViewerObject, bool> _FreeformingAllowedBackup = new Dictionary<ViewerObject, bool>();

        /// <summary>
        /// Public and initialized from the ForceNesting setting, which the constructor also reads
        /// when deciding whether to show the close button.
        /// </summary>
        public bool IsStandAloneNestingMode = D.ApplicationSettings.ForceNesting;

        /// <summary>
        /// Three states: null means no value has been stored yet, distinct from an explicit false.
        /// </summary>
        bool? _mc_InitExternalImportedPlacementIfPossible_NestingMaterialBlockCreatorAcceptEventUseNowInNesting = null;

        #endregion


        #region Constructors

        /// <summary>
        /// Equivalent to the main constructor with no container window, the container treated as
        /// dedicated to nesting, no external scene and the visible mode.
        /// </summary>
        public NestingGUI()
            : this(null, true, null, false)
        {
        }

        /// <summary>
        /// Order matters: runtime wiring happens before InitializeComponent, named markup elements
        /// are touched only after it, and design mode bails out before any settings are read.
        /// </summary>
        public NestingGUI(Window containerWindow, bool containerWindowIsSpeciallyForNesting, DentalData.Scene useThisExternalScene = null, bool IsHiddenNestingGUIMode = false)
        {
            _IsHiddenNestingGUIMode = IsHiddenNestingGUIMode;
            _useThisExternalScene = useThisExternalScene;

            // In the designer the window, selector, Loaded handler and stabilizer factory are all
            // skipped.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                _containerWindow = containerWindow;
                _ContainerWindowIsSpeciallyForNesting = containerWindowIsSpeciallyForNesting;

                cncMachineSelector = new CNCMachineSelector();
                // The selector's own apply button is hidden; its apply event is still subscribed
                // below.
                cncMachineSelector.ShowApplyButton = false;
                cncMachineSelector.OnCNCMachineSelectorApplyMachine += cncSelector_OnApplyMachine;

                this.Loaded += NestingGUI_Loaded;

                // Assigned through the interface type name, so this factory is process-wide and
                // affects every user of that interface, not only this control.
                IStabilizerEditInterface.IStabilizerEditInterfaceCreator = DentalNestingProcessors.StabilizerEditInterface.Create;
            }

            // Must run before openGLView, imageScrollViewer, panelMultiLayer or any other named
            // element below is used, otherwise those fields are still null.
            InitializeComponent();

            // The cast exposes UseD3DInteropForMainViewer, which decides how the viewer host
            // renders.
            viewerHost = new ViewerHost(((ApplicationSettingsProviderBase)D.ApplicationSettings).UseD3DInteropForMainViewer);
            openGLView.DataContext = viewerHost;
            openGLView.Content = viewerHost.SceneContainer;

            panelMultiLayer.Visibility = Visibility.Collapsed;

            this.DataContext = this;

            // Watches the computed vertical scroll-bar visibility of imageScrollViewer: when a
            // vertical bar appears the viewer goes fully transparent (opacity 0), otherwise it is
            // fully opaque (opacity 1).
            DependencyPropertyDescriptor scrollBarVisibilityDescriptor = DependencyPropertyDescriptor.FromProperty(ScrollViewer.ComputedVerticalScrollBarVisibilityProperty, typeof(ScrollViewer));
            EventHandler scrollBarVisibilityChanged = (s, e) =>
            {
                if (imageScrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                    imageScrollViewer.Opacity = 0;
                else
                    imageScrollViewer.Opacity = 1;
            };
            scrollBarVisibilityDescriptor.AddValueChanged(imageScrollViewer, scrollBarVisibilityChanged);
            // Remove-then-add keeps exactly one subscription: on the first Load the handler is
            // already attached from the line above, and after an Unloaded it has been removed, so
            // a reload restores it.
            this.Loaded += (s, e) =>
            {
                scrollBarVisibilityDescriptor.RemoveValueChanged(imageScrollViewer, scrollBarVisibilityChanged);
                scrollBarVisibilityDescriptor.AddValueChanged(imageScrollViewer, scrollBarVisibilityChanged);
            };
            // AddValueChanged keeps the handler referenced until it is removed, so detaching on
            // Unloaded stops that subscription from holding this control.
            this.Unloaded += (s, e) => scrollBarVisibilityDescriptor.RemoveValueChanged(imageScrollViewer, scrollBarVisibilityChanged);

            // Everything below depends on application settings and on objects only created at
            // runtime, so the designer stops here.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            if (D.ApplicationSettings.NestingHideImportButton)
                ((UIElement)buttonImportConstruction).Visibility = Visibility.Collapsed;

            // The 4-axis rotation checkbox starts from the configured default; the user can change
            // it afterwards.
            checkBoxKeep4AxisFixed.IsChecked = D.ApplicationSettings.NestingLimit4AxisManualRotationsByDefault;

            ((UIElement)clearNestingButton).IsEnabled = false;

            // The machine label tbMachineOn is shown whenever a selector exists.
            cncSelectorContainer.Content = cncMachineSelector;
            if (cncMachineSelector != null)
                tbMachineOn.Visibility = Visibility.Visible;

            // Exactly one of the two is visible: enabled default views show the button grid and
            // collapse the default-view panel; otherwise the reverse.
            if (D.ApplicationSettings.NestingShowDefaultViews)
            {
                panelDefaultView.Visibility = Visibility.Collapsed;
                viewButtonGrid.Visibility = Visibility.Visible;
            }
            else
            {
                panelDefaultView.Visibility = Visibility.Visible;
                viewButtonGrid.Visibility = Visibility.Collapsed;
            }

            // Shown if the setting asks for it, or when the host window is not dedicated to
            // nesting and nesting is not forced; e.g. embedded in a general window with
            // ForceNesting false, it appears even if NestingShowCloseButton is false. Otherwise it
            // keeps its markup visibility.
            if (D.ApplicationSettings.NestingShowCloseButton || (!containerWindowIsSpeciallyForNesting && !D.ApplicationSettings.ForceNesting))
                closeNestingButton.Visibility = Visibility.Visible;

            // Assigned through the property rather than the field, so whatever its setter does
            // also runs during construction.
            VisualizeUndercutsByAngles = D.ApplicationSettings.NestingShowVisualizeUndercutsByAngles;
            boxEstimateMillingAngles.Visibility = D.ApplicationSettings.NestingShowVisualizeUndercuts ? Visibility.Visible : Visibility.Collapsed;
            expReconstructionView.Visibility = D.ApplicationSettings.NestingShowLoadedDesigns ? Visibility.Visible : Visibility.Collapsed;

            // ActionButtonCustomerHelpURL is null only when neither the settings URL nor a
            // translation exists, so the button is hidden if the setting is off or no URL can be
            // found.
            if (!D.ApplicationSettings.ShowHelpButtonInNestingWindow || ActionButtonCustomerHelpURL == null)
                ((UIElement)actionButtonCustomerHelp).Visibility = Visibility.Collapsed;
            else
                ((UIElement)actionButtonCustomerHelp).Visibility = Visibility.Visible;

            // Cleared before the title refresh, so UpdateMainWindowTitle sees no processor control
            // and passes false for withoutNestingProcessor.
            this.NestingProcessorControl = null;
            UpdateMainWindowTitle();
        }
        #endregion


        #region Properties

        /// <summary>
        /// Compares only against Visible, so Hidden and Collapsed both count as not visible.
        /// </summary>
        public bool IsCloseNestingButtonVisible
        {
            get
            {
                return closeNestingButton.Visibility == Visibility.Visible;
            }
        }

        public bool IsHiddenNestingGUIMode
        {
            get
            {
                return _IsHiddenNestingGUIMode;
            }
        }

        #region Extra Window
        /// <summary>
        /// An explicitly set window wins; otherwise Window.GetWindow(this) is asked each time,
        /// which gives null while the control is not inside a window. Setting null reverts to that
        /// lookup.
        /// </summary>
        public Window ContainerWindow
        {
            get
            {
                if (_containerWindow != null)
                    return _containerWindow;
                else
                    return Window.GetWindow(this);
            }
            set
            {
                _containerWindow = value;
            }
        }


        /// <summary>
        /// Optional override for the owner of tool windows; null means use ContainerWindow.
        /// </summary>
        Window _ContainerWindowAsOwnerForDentalToolWindowDisplay;
        /// <summary>
        /// Falls back in order: this override, then the explicit container window, then the window
        /// currently hosting the control.
        /// </summary>
        public Window ContainerWindowAsOwnerForDentalToolWindowDisplay
        {
            get
            {
                if (_ContainerWindowAsOwnerForDentalToolWindowDisplay != null)
                    return _ContainerWindowAsOwnerForDentalToolWindowDisplay;
                else
                    return ContainerWindow;
            }
            set
            {
                _ContainerWindowAsOwnerForDentalToolWindowDisplay = value;
            }
        }
        #endregion


        #region Navigation Bar

        /// <summary>
        /// Return the navigation menu for the Window level to process.
        /// </summary>
        public object NavigationBarContent
        {
            // The first read detaches navigationMenu from mainGrid so the caller can place it
            // elsewhere, since an element can have only one parent, then binds it to this control
            // and walks it with VisualTreeConfigurator. Later reads skip those steps because the
            // menu is no longer a child of mainGrid.
            get
            {
                if (mainGrid.Children.Contains(navigationMenu))
                {
                    mainGrid.Children.Remove(navigationMenu);
                    navigationMenu.DataContext = this;
                    DentalConfig.VisualTreeConfigurator.Walk(navigationMenu);
                }
                return navigationMenu;
            }
        }
        #endregion

        #region Customer Help
        /// <summary>
        /// The help URL from the settings, or else from the translation; null if neither is available.
        /// </summary>
        public string ActionButtonCustomerHelpURL
        {
            get
            {
                // A null or empty settings value falls through to the translation lookup.
                if (!string.IsNullOrEmpty(D.ApplicationSettings.ShowHelpButtonInNestingWindowURL))
                    return D.ApplicationSettings.ShowHelpButtonInNestingWindowURL;

                string translatedURL = "";
                if (DentalConfig.ConfigBase.Translation.TryTranslate("Nesting.CustomerHelpButton.URL", ref translatedURL))
                    return translatedURL;

                return null;
            }
        }

        /// <summary>
        /// Opens help for the resolved URL, then unchecks the toggle so the button does not stay
        /// pressed after the click.
        /// </summary>
        private void actionButtonCustomerHelp_Click(object sender, RoutedEventArgs e)
        {
            OnlineHelpButton.OpenHelpForURLTranslation(ActionButtonCustomerHelpURL);
            ((System.Windows.Controls.Primitives.ToggleButton)actionButtonCustomerHelp).IsChecked = false;
        }
        #endregion

        #endregion


        #region Window Title
        /// <summary>
        /// Only DentalCADWindow hosts get a title; any other host returns silently. The title is
        /// the current material block ID, or an empty string when there is no nesting or block;
        /// withoutNestingProcessor is false without a processor control and null otherwise.
        /// </summary>
        public void UpdateMainWindowTitle()
        {
            DentalCADWindow cadWindow = ContainerWindow as DentalCADWindow;
            if (cadWindow == null)
                return;

            string title = "";
            if (m_Nesting != null && m_Nesting.MaterialBlock != null)
                title += m_Nesting.MaterialBlock.MaterialBlockID;

            bool? withoutNestingProcessor = null;
            if (this.NestingProcessorControl == null)
                withoutNestingProcessor = false;

            cadWindow.UpdateWindowTitle(withoutNestingProcessor, title);
        }
        #endregion


        #region Startup
        /// <summary>
        /// Must be given the dispatcher RunCNCProcess will use before the blank library and machine
        /// descriptors are initialized. The hourglass is released by the using block even on throw;
        /// a configuration exception returns false quietly, while any other error is reported first
        /// and then also returns false.
        /// </summary>
        public static bool PrepareStartup(Dispatcher dispatcher)
        {
            try
            {
                using (new HourGlassHolder())
                {
                    RunCNCProcess.Dispatcher = dispatcher;
                    DentalNesting.Nesting.InitBlankLibraryAndMachineDescriptors();
                }
                return true;
            }
            catch (DentalNestingConfigurationException)
            {
                return false;
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(new Exception("NestingGUI.PrepareStartup crash", ex), false);
                return false;
            }
        }
        #endregion


        #region Create Blanks From Files
        /// <summary>
        /// Returns null for a null or whitespace file name, false when the library directory is
        /// unset or blank or the nesting queue is off, and otherwise the library's own result.
        /// Prototypes are created first only when that setting is on and a prototype directory is
        /// given.
        /// </summary>
        public static bool? HandleNestingMaterialBlockCreateBlankFromFile(string fname, DentalNesting.MaterialBlockLibrary materialBlockLibraryIfExists, bool? autoDeleteFileOnSuccess, bool? autoDeleteFilesIfBlankAlreadyExists)
        {
            if (string.IsNullOrWhiteSpace(fname))
                return null;

            // The null check runs before Trim, and a whitespace-only directory counts as missing.
            string libraryDir = D.ApplicationSettings.MaterialBlockLibraryDir;
            if (libraryDir == null || libraryDir.Trim() == "" || !NestingQueueProcessor.UseNestingQueue())
                return false;

            string prototypeDir = D.ApplicationSettings.MaterialBlockLibraryPrototypeDir;
            if (D.ApplicationSettings.NestingMaterialBlockCreateBlankFromFileCreatePrototypesIfRequired && !string.IsNullOrWhiteSpace(prototypeDir))
            {
                AsyncOperationWatchDog watchDog = null;
                // A watchdog is passed only in create-and-exit mode; otherwise prototype creation
                // receives null.
                if (D.ApplicationSettings.NestingMaterialBlockCreateBlankFromFileAndExit)
                    watchDog = new AsyncOperationWatchDog();
                DentalNesting.MaterialBlockLibrary.CreatePrototypes(prototypeDir, false, watchDog, false);
            }

            return DentalNesting.MaterialBlockLibrary.HandleNestingMaterialBlockCreateBlankFromFile(fname, materialBlockLibraryIfExists, autoDeleteFileOnSuccess, autoDeleteFilesIfBlankAlreadyExists);
        }

        /// <summary>
        /// Same guards as the single-file version, but a failed guard returns null. A temporary
        /// library is opened on the library directory, asked to process its files, and disposed as
        /// soon as the list is returned.
        /// </summary>
        public static List<string> HandleNestingMaterialBlockCreateBlankFromFilesInMaterialBlockLibraryDir()
        {
            string libraryDir = D.ApplicationSettings.MaterialBlockLibraryDir;
            if (libraryDir == null || libraryDir.Trim() == "" || !NestingQueueProcessor.UseNestingQueue())
                return null;

            string prototypeDir = D.ApplicationSettings.MaterialBlockLibraryPrototypeDir;
            if (D.ApplicationSettings.NestingMaterialBlockCreateBlankFromFileCreatePrototypesIfRequired && !string.IsNullOrWhiteSpace(prototypeDir))
            {
                AsyncOperationWatchDog watchDog = null;
                if (D.ApplicationSettings.NestingMaterialBlockCreateBlankFromFileAndExit)
                    watchDog = new AsyncOperationWatchDog();
                DentalNesting.MaterialBlockLibrary.CreatePrototypes(prototypeDir, false, watchDog, false);
            }

            using (DentalNesting.MaterialBlockLibrary library = new DentalNesting.MaterialBlockLibrary(libraryDir, false, false, (RunWorkerCompletedEventHandler)null, false))
            {
                return library.HandleNestingMaterialBlockCreateBlankFromFilesInMaterialBlockLibraryDir();
            }
        }
        #endregion

        #region MaterialBlockLibrary
        /// <summary>
        /// Tool windows for the space ruler and render-effect controls, kept as fields of this
        /// control.
        /// </summary>
        private DentalHelperLib.DentalToolWindow m_SpaceRulerWindow;
        private DentalHelperLib.DentalToolWindow m_RenderEffectControlWindow;
        #endregion
    }
    #endregion
}
