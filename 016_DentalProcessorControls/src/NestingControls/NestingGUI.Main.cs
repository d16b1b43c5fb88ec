/*
 * Edits a nesting of reconstructions on a material blank: the fields name the controls of its
 * layout, and the handlers pass check box, slider, combo box and button changes into the
 * DentalNesting.Nesting held in m_Nesting. Initialize must run first, because it creates m_Nesting
 * on the external scene or on the viewer's scene, and until then the handlers skip their nesting
 * changes. After each change to the nesting, UpdateGUIFromNesting brings the buttons and panels
 * back in line with it. Writes go through WriteNesting, which refuses while a CNC control holds
 * the blank. The block library and the queue may load asynchronously, so a request to show them
 * during loading is kept in a pending flag and carried out once loading ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DentalGUIHelper;
using DentalNesting;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// The rest of NestingGUI that none of its files holds: the XAML-generated fields and InitializeComponent (its Connect
    /// is in NestingGUI.Connect.cs), and the members its other rests call.
    /// </summary>
    public partial class NestingGUI
    {
        /// <summary>
        /// Each field names an element of the layout that InitializeComponent loads with
        /// Application.LoadComponent; the fields are filled as the loaded elements are connected to
        /// this object, so they are null before InitializeComponent has run.
        /// </summary>
        internal System.Windows.Controls.Grid mainGrid;
        internal System.Windows.Controls.DockPanel navigationMenu;
        internal System.Windows.Controls.StackPanel loadSaveButtonContainer;
        internal DentalGUIHelper.ImageAndTextButton buttonSaveScene;
        internal System.Windows.Controls.StackPanel toolbarButtonContainer;
        /// <summary>
        /// Second toggle for the library view; IsMaterialLibraryVisible keeps it checked exactly
        /// when buttonMaterialLibrary is.
        /// </summary>
        internal DentalGUIHelper.ImageAndTextToggleButton buttonMaterialLibrary2;
        /// <summary>
        /// Second toggle for the queue view; IsNestingQueueVisible and UpdateEnabledButtonStatus
        /// keep its checked and enabled state equal to buttonShowNestingQueue.
        /// </summary>
        internal DentalGUIHelper.ImageAndTextToggleButton buttonShowNestingQueue2;
        internal DentalGUIHelper.ImageAndTextButton buttonImportConstruction;
        internal DentalGUIHelper.ImageAndTextButton clearNestingButton;
        internal DentalGUIHelper.ImageAndTextButton actionButtonTools;
        /// <summary>
        /// Its checked state reflects whether the nesting draws render effects;
        /// actionButtonSollaDor_Click holds them off with a lock object and
        /// actionButtonSollaDor_UpdateFromNesting sets the box from that lock and the user's last
        /// click.
        /// </summary>
        internal DentalGUIHelper.ImageAndTextToggleButton actionButtonSollaDor;
        internal DentalGUIHelper.ImageAndTextToggleButton actionButtonCustomerHelp;
        internal System.Windows.Controls.Grid viewButtonGrid;
        internal System.Windows.Controls.Primitives.UniformGrid gridDefaultView;
        internal System.Windows.Controls.Canvas viewNavigation;
        internal System.Windows.Controls.Grid ViewNavGrid;
        internal System.Windows.Controls.Image ViewNavBox;
        /// <summary>
        /// The direction buttons carry their view name in Tag, which OnButtonDefaultViewClick
        /// reads; defaultViewFull is recognised by reference instead.
        /// </summary>
        internal System.Windows.Controls.Button defaultViewLeftButton;
        internal System.Windows.Controls.Button defaultViewInButton;
        internal System.Windows.Controls.Button defaultViewDownButton;
        internal System.Windows.Controls.Button defaultViewUpButton;
        internal System.Windows.Controls.Button defaultViewOutButton;
        internal System.Windows.Controls.Button defaultViewRightButton;
        internal System.Windows.Controls.Button defaultViewFull;
        internal System.Windows.Controls.DockPanel panelLeftAndMiddle;
        internal System.Windows.Controls.Grid panelLeftSide;
        internal System.Windows.Controls.Grid buttonBackAtTop;
        internal System.Windows.Controls.Button closeNestingButton;
        /// <summary>
        /// Switches the compact layout through extremeCompactButton_CheckedChanged; Escape in
        /// UserControl_KeyUp also leaves it.
        /// </summary>
        internal System.Windows.Controls.Primitives.ToggleButton extremeCompactButton;
        internal System.Windows.Controls.Grid boxNestingControls;
        internal DentalGUIHelper.ImageAndTextButton saveNestingButton;
        internal MaterialDesignThemes.Wpf.Card machineCard;
        /// <summary>
        /// AutoShowMachineSelectorIfNecessary checks this toggle so the machine card opens while no
        /// machine is picked.
        /// </summary>
        internal System.Windows.Controls.Primitives.ToggleButton machineExpanderToggle;
        internal System.Windows.Controls.Button toolsButton;
        internal System.Windows.Controls.ContentControl cncSelectorContainer;
        internal System.Windows.Controls.CheckBox checkBoxShowMachineParts;
        internal System.Windows.Controls.CheckBox checkBoxShowColliders;
        internal System.Windows.Controls.CheckBox checkBoxShowCNCSimulation;
        /// <summary>
        /// Its state is also written to ApplicationSettings and copied into the library view when
        /// that view is first made.
        /// </summary>
        internal System.Windows.Controls.CheckBox checkBoxFilterByCurrentMachine;
        internal System.Windows.Controls.CheckBox checkBoxFilterByNestedInCurrentMachine;
        internal System.Windows.Controls.StackPanel blankInfoCard;
        internal System.Windows.Controls.StackPanel panelMaterial;
        internal System.Windows.Controls.Image imageMaterialBlock;
        /// <summary>
        /// Shown only while the nesting has a blank; UpdateGUIFromNesting collapses it otherwise.
        /// </summary>
        internal DentalProcessorControls.NestingControls.MaterialBlockControl materialBlockControl;
        internal System.Windows.Controls.Grid boxHolderConfigurations;
        /// <summary>
        /// Items are matched by their ToString text, both when UpdateSlotSelection picks one and
        /// when the selection is written to the blank's holder configuration name.
        /// </summary>
        internal System.Windows.Controls.ComboBox comboBoxHolderConfiguration;
        internal System.Windows.Controls.Image comboBoxHolderConfigurationImage;
        internal System.Windows.Controls.Grid boxHolderSlots;
        /// <summary>
        /// Items are matched by ToString text; the selected text becomes the blank's slot id.
        /// </summary>
        internal System.Windows.Controls.ComboBox comboBoxHolderSlots;
        internal System.Windows.Controls.Image boxHolderSlotImage;
        internal System.Windows.Controls.StackPanel panelHeightOfReconstructions;
        internal System.Windows.Controls.Label labelMaxReconstructionHeight;
        /// <summary>
        /// Enabled only while a nesting exists, see UpdateEnabledButtonStatus.
        /// </summary>
        internal System.Windows.Controls.GroupBox panelNestingActionsAndViewButton;
        internal System.Windows.Controls.ScrollViewer menuScrollViewer;
        internal System.Windows.Controls.Primitives.ToggleButton buttonShowNestingQueue;
        internal DentalGUIHelper.ExostyleProgressBar progressNestingQueue;
        internal System.Windows.Controls.Grid panelDefaultView;
        internal System.Windows.Controls.Image NestingDefaultViewGUI;
        /// <summary>
        /// The three mode radio buttons are read together by ModeRadioButton_Checked to decide the
        /// nesting's mode.
        /// </summary>
        internal System.Windows.Controls.RadioButton buttonArrangeObjects;
        internal System.Windows.Controls.Image ArrangeNestingObjects;
        internal System.Windows.Controls.RadioButton buttonSupportMode;
        internal System.Windows.Controls.Image ArrangeNestingSupports;
        internal System.Windows.Controls.RadioButton buttonDefineHolderClampOpenAreaDefinitionOnReconstructions;
        internal System.Windows.Controls.Image NestingDefineHolderClampOpenAreaDefinitionOnReconstructions;
        internal System.Windows.Controls.Primitives.ToggleButton buttonMaterialLibrary;
        internal System.Windows.Controls.StackPanel panelMachineAndPreformPlacement;
        internal System.Windows.Controls.StackPanel panelApplyPreformPlacements;
        /// <summary>
        /// The preform and premill buttons sit in panelApplyPreformPlacements, which is collapsed
        /// once a preform or premill placement is in use.
        /// </summary>
        internal System.Windows.Controls.Button createPreformBlankDentureNesting;
        internal System.Windows.Controls.Button createPremillAbutmentNesting;
        internal System.Windows.Controls.Button buttonApplyExternalNestingPlacement;
        /// <summary>
        /// Two independent switches act on this panel: IsEnabled goes off in preform mode, and
        /// Visibility follows the arrange mode.
        /// </summary>
        internal System.Windows.Controls.StackPanel panelArrangeOptions;
        internal System.Windows.Controls.CheckBox checkBoxRestrictToZ;
        internal System.Windows.Controls.CheckBox checkBoxShowAxes;
        internal System.Windows.Controls.Button buttonResetAxesGlobal;
        internal System.Windows.Controls.CheckBox checkBoxKeep4AxisFixed;
        /// <summary>
        /// Visible while the 4-axis movement is not kept fixed, as set by
        /// checkBoxKeep4AxisFixed_CheckedChanged.
        /// </summary>
        internal System.Windows.Controls.Image nesting4AxisRotationWarningIcon;
        internal System.Windows.Controls.Button buttonRotate4Axis;
        internal System.Windows.Controls.Button buttonMinimizeHeigh;
        internal System.Windows.Controls.StackPanel panelSupportOptions;
        /// <summary>
        /// The three support sliders each feed one NestingParam through SetNestingParameter, which
        /// rebuilds the supports.
        /// </summary>
        internal DentalGUIHelper.ValueSlider valueSliderSupportDiameter;
        internal DentalGUIHelper.ValueSlider valueSliderSupportDiameterToTopOrBottom;
        internal DentalGUIHelper.ValueSlider valueSliderSupportDiameterStabilizerToBlank;
        internal System.Windows.Controls.CheckBox cbDisconnectAfterMilling;
        internal System.Windows.Controls.CheckBox cbDisconnectAfterMillingOnReconstruction;
        /// <summary>
        /// Enabled only while cbDisconnectAfterMilling is checked.
        /// </summary>
        internal DentalGUIHelper.ValueSlider valueSliderDisconnectAfterMilling;
        internal System.Windows.Controls.StackPanel panelDefineHolderClampOpenAreaDefinitionOnReconstructions;
        internal System.Windows.Controls.StackPanel panelMultiLayer;
        internal DentalGUIHelper.ValueSlider sliderDiscreteLayersVisiblity;
        internal System.Windows.Controls.CheckBox productionBlankVisualizeOnConstruction;
        internal System.Windows.Controls.StackPanel boxEstimateMillingAngles;
        internal System.Windows.Controls.TextBlock visualizationExpanderHeader;
        /// <summary>
        /// The four items map onto two nesting flags, top and bottom; toggleUnderCuts_Changed
        /// derives both from the selection.
        /// </summary>
        internal System.Windows.Controls.ListBoxItem toggleUnderCutsNone;
        internal System.Windows.Controls.ListBoxItem toggleUnderCutsTop;
        internal System.Windows.Controls.ListBoxItem toggleUnderCutsBottom;
        internal System.Windows.Controls.ListBoxItem toggleUnderCutsBoth;
        /// <summary>
        /// Holds the RunCNCControl embedded by
        /// BeginInvokeAutoProceedToProductionAfterExistingPlacement; it is collapsed until that
        /// control is added.
        /// </summary>
        internal System.Windows.Controls.Grid panelRunCNCControlEmbeddedInNestingGUI;
        internal System.Windows.Controls.DockPanel nestingMainArea;
        /// <summary>
        /// Holds the library view while IsMaterialLibraryVisible is true and nothing otherwise.
        /// </summary>
        internal System.Windows.Controls.ContentControl expMaterialLibrary;
        /// <summary>
        /// Holds the queue view while it is shown; IsNestingQueueVisible empties it on hide.
        /// </summary>
        internal System.Windows.Controls.ContentControl nestingQueueContainer;
        internal System.Windows.Controls.Expander expReconstructionView;
        internal DentalProcessorControls.NestingControls.NestingReconstructionsView _NestingReconstructionsView;
        internal System.Windows.Controls.ContentControl openGLView;
        /// <summary>
        /// Opened by toggleUnderCuts_Changed when undercuts are shown by angle, and kept at the
        /// scene area's right edge by AngleColorGridRoot_SizeChanged.
        /// </summary>
        internal System.Windows.Controls.Primitives.Popup AngleColorPopup;
        internal System.Windows.Controls.Grid AngleColorPopupGrid;
        internal MaterialDesignThemes.Wpf.Card AngleColorGrid;
        internal System.Windows.Controls.Label AngleColorBarLabel;
        internal DentalHelperLib.FalseColorBar AngleColorBar;

        /// <summary>
        /// The nesting this screen edits; made by Initialize.
        /// </summary>
        public DentalNesting.Nesting Nesting => m_Nesting;

        /// <summary>
        /// The scene the nesting is shown in: the nesting's own, else the external scene given to the constructor.
        /// </summary>
        public DentalData.Scene Scene => m_Nesting?.Scene ?? _useThisExternalScene;

        /// <summary>
        /// Asked from the queue processor on every read, not cached here.
        /// </summary>
        public bool UseNestingQueue => DentalProcessors.NestingQueueProcessor.UseNestingQueue();

        /// <summary>
        /// A library folder that is null, empty or only whitespace means no block library is used.
        /// </summary>
        public bool UseBlockLibrary => !string.IsNullOrWhiteSpace(ApplicationSettings.MaterialBlockLibraryDir);

        /// <summary>
        /// Reads the button's current Visibility, so both Hidden and Collapsed give false.
        /// </summary>
        public bool IsCloseNestingButtonVisible => closeNestingButton.Visibility == Visibility.Visible;

        /// <summary>
        /// Set by InExtremeCompactModeEnable and cleared by InExtremeCompactModeDisable.
        /// </summary>
        public bool InExtremeCompactMode => _InExtremeCompactMode;

        /// <summary>
        /// A preform placement fixes where the parts sit, so they are not arranged by hand.
        /// </summary>
        public bool PreformMode_ArrangeDisabled => m_Nesting != null && m_Nesting.PreformPlacementUsed;

        /// <summary>
        /// Nothing would be lost on closing: no nesting, no data in it, or its state is written.
        /// </summary>
        public bool NestingWasWrittenOrEmpty => m_Nesting == null || !m_Nesting.HasData || m_Nesting.NestingWasWritten;

        /// <summary>
        /// Set to true by InitMaterialBlockLibrary before the library is made; a change
        /// notification is raised on every set, even when the value stays the same.
        /// </summary>
        public bool IsMaterialLibraryLoading
        {
            get { return _isMaterialLibraryLoading; }
            set
            {
                _isMaterialLibraryLoading = value;
                RaisePropertyChanged(nameof(IsMaterialLibraryLoading));
            }
        }

        /// <summary>
        /// Shows the material block library view beside the scene (made on first show) or takes it away.
        /// </summary>
        public bool IsMaterialLibraryVisible
        {
            get { return _isMaterialLibraryVisible; }
            set
            {
                // The view is made lazily, only on the first request to show it and only once a
                // library exists; after that the same view is reused on every later show, so its
                // four event handlers are attached once.
                if (value && _NestingMaterialBlockLibraryView == null && MaterialBlockLibrary != null)
                {
                    _NestingMaterialBlockLibraryView = new NestingMaterialBlockLibraryView(MaterialBlockLibrary);
                    _NestingMaterialBlockLibraryView.OnMarkAsCurrent += _NestingMaterialBlockLibraryView_OnMarkAsCurrent;
                    _NestingMaterialBlockLibraryView.OnDestroyButton += _NestingMaterialBlockLibraryView_OnDestroyButton;
                    _NestingMaterialBlockLibraryView.OnRevertHistory += _NestingMaterialBlockLibraryView_OnRevertHistory;
                    _NestingMaterialBlockLibraryView.NestingMaterialBlockLibraryViewOnLoadEvent += _NestingMaterialBlockLibraryView_NestingMaterialBlockLibraryViewOnLoadEvent;
                    _NestingMaterialBlockLibraryView.CurrentMachineDescriptor = cncMachineSelector?.SelectedMachine;
                    _NestingMaterialBlockLibraryView.FilterByMachine = checkBoxFilterByCurrentMachine.IsChecked == true;
                    _NestingMaterialBlockLibraryView.IgnoreVisualRefreshes = false;
                }
                // When no view could be made (no library yet), the property stays false and both
                // toggle buttons are unchecked again, so a click on either toggle springs back.
                _isMaterialLibraryVisible = value && _NestingMaterialBlockLibraryView != null;
                // Hiding removes the view from the container but keeps it in
                // _NestingMaterialBlockLibraryView, so its filter state survives until it is shown
                // again.
                expMaterialLibrary.Content = _isMaterialLibraryVisible ? _NestingMaterialBlockLibraryView : null;
                expMaterialLibrary.Visibility = _isMaterialLibraryVisible ? Visibility.Visible : Visibility.Collapsed;
                buttonMaterialLibrary.IsChecked = _isMaterialLibraryVisible;
                buttonMaterialLibrary2.IsChecked = _isMaterialLibraryVisible;
                RaisePropertyChanged(nameof(IsMaterialLibraryVisible));
            }
        }

        /// <summary>
        /// Shows the queue view (ShowNestingQueue puts it into its container) or takes it away.
        /// </summary>
        public bool IsNestingQueueVisible
        {
            get { return _isNestingQueueVisible; }
            set
            {
                // Hiding empties the container; showing does not fill it, and the stored project
                // filter is applied again so a view made after SetProjectFilter still gets it.
                _isNestingQueueVisible = value;
                if (!value)
                    nestingQueueContainer.Content = null;
                else if (_NestingQueueView != null)
                    _NestingQueueView.ProjectFilter = _projectFilter;
                nestingQueueContainer.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                // Both toggle buttons follow the value, whichever of them was clicked.
                buttonShowNestingQueue.IsChecked = value;
                buttonShowNestingQueue2.IsChecked = value;
                RaisePropertyChanged(nameof(IsNestingQueueVisible));
            }
        }

        /// <summary>
        /// The form of the constructor with the hidden mode as a flag (the processor control passes it so).
        /// </summary>
        public NestingGUI(System.Windows.Window containerWindow, bool containerWindowIsSpeciallyForNesting, DentalData.Scene? useThisExternalScene, bool isHiddenNestingGUIMode)
            : this(containerWindow, containerWindowIsSpeciallyForNesting, useThisExternalScene, isHiddenNestingGUIMode ? NestingGUIHiddenMode.IsHiddenNestingGUIMode : NestingGUIHiddenMode.Default)
        {
        }

        /// <summary>
        /// Makes the nesting in the given external scene or in the scene of this screen's viewer; false when the
        /// nesting start-up fails.
        /// </summary>
        public bool Initialize()
        {
            // A second call keeps the existing nesting and reports success without doing anything.
            if (m_Nesting != null)
                return true;
            // When start-up preparation fails, nothing is created and m_Nesting stays null, so a
            // later call tries again from the beginning.
            if (!PrepareStartup(Dispatcher))
                return false;
            // The external scene wins; the viewer's scene is used only when it is a
            // DentalData.Scene, since the as cast gives null for any other type.
            DentalData.Scene scene = _useThisExternalScene ?? viewerHost?.Scene as DentalData.Scene;
            if (scene == null)
                return false;
            // The nesting is bound to its scene at creation, so Scene from here on returns the
            // nesting's scene.
            m_Nesting = new DentalNesting.Nesting { Scene = scene };
            // The selector starts out showing the machine the new nesting uses.
            if (cncMachineSelector != null)
                cncMachineSelector.SelectedMachine = m_Nesting.CurrentMachineDescriptor;
            // The buttons and panels take the state of the fresh nesting before the caller sees
            // true.
            UpdateGUIFromNesting();
            return true;
        }

        /// <summary>
        /// The start-up tasks (library and queue, shown when the settings ask for them) run once, unless held back.
        /// </summary>
        public void InvokeDoStartupTasks()
        {
            // IgnoreInvokeDoStartup holds the tasks back without marking them done, so a call
            // after it is cleared still runs them; didStartupTasks makes them run once.
            if (IgnoreInvokeDoStartup || didStartupTasks)
                return;
            // The flag is set before the tasks run, so a call made while they run returns at once.
            didStartupTasks = true;
            AutoShowBlockLibraryAndNestingQueueIfRequired();
        }

        public void AutoShowBlockLibraryAndNestingQueueIfRequired()
        {
            // Each view is decided by its own setting; afterLoading false means a view whose
            // content is still loading is deferred, not shown empty.
            if (ApplicationSettings.NestingShowMaterialBlockLibraryOnStartup)
                AutoShowBlockLibrary(true, false);
            if (ApplicationSettings.NestingShowNestingQueueOnStartup)
                AutoShowNestingQueue(true, false);
        }

        /// <summary>
        /// A library that has not been created yet counts as still loading, so the request is kept
        /// until it exists.
        /// </summary>
        private void AutoShowBlockLibrary(bool show, bool afterLoading)
            => AutoShowOnceLoaded(show && UseBlockLibrary, afterLoading, () => MaterialBlockLibrary == null || MaterialBlockLibrary.IsLoadingAsync,
                ref AutoShowBlockLibraryPending, ShowMaterialBlockLibrary);

        /// <summary>
        /// As for the library: no queue yet counts as still loading.
        /// </summary>
        private void AutoShowNestingQueue(bool show, bool afterLoading)
            => AutoShowOnceLoaded(show && UseNestingQueue, afterLoading, () => NestingQueue == null || NestingQueue.IsLoadingAsync,
                ref AutoShowNestingQueuePending, ShowNestingQueue);

        /// <summary>
        /// Shows a view once its content has loaded: while it loads the request is kept (pending 1) and carried out when
        /// loading finishes (NestingGUI.ToolWindows.cs); a request not to show, or for a view not in use, clears it (-1).
        /// </summary>
        private static void AutoShowOnceLoaded(bool show, bool afterLoading, Func<bool> stillLoading, ref int pending, Action showView)
        {
            // Records an explicit "do not show" (pending -1), also when the view is not in use, so
            // a later load end shows nothing.
            if (!show)
            {
                pending = -1;
                return;
            }
            // With afterLoading set the caller is the load-finished path, so the loading check is
            // skipped. Example: at start-up the library still loads, so pending becomes 1 and
            // nothing shows; when loading ends a call with afterLoading true sets pending to 0 and
            // shows the view.
            if (!afterLoading && stillLoading())
            {
                pending = 1;
                return;
            }
            // Zero marks the request as handled before the view is shown.
            pending = 0;
            showView();
        }

        /// <summary>
        /// Goes through the property so the container is emptied and both toggle buttons are
        /// unchecked.
        /// </summary>
        public void HideNestingQueue()
        {
            IsNestingQueueVisible = false;
        }

        private void InitMaterialBlockLibrary()
        {
            // The flag is set before the library is made, so any later call returns at once, even
            // while the first load is still running.
            if (_InitMaterialBlockLibraryCalled || !UseBlockLibrary)
                return;
            _InitMaterialBlockLibraryCalled = true;
            IsMaterialLibraryLoading = true;
            // The completion callback is handed to the library constructor, and the library is
            // kept in the field before its entries are watched.
            _MaterialBlockLibrary = new DentalNesting.MaterialBlockLibrary(ApplicationSettings.MaterialBlockLibraryDir, true, false, MaterialBlockLibrary_RunWorkerCompleted, IsStandAloneNestingMode);
            // Entry changes are watched from the start, before a synchronous load can end below.
            _MaterialBlockLibrary.MaterialEntries.CollectionChanged += MaterialEntries_CollectionChanged;
            // When the library did not load asynchronously, the completion handler runs here
            // directly with no event arguments, so both ways of loading end on the same path.
            if (!_MaterialBlockLibrary.IsLoadingAsync)
                MaterialBlockLibrary_RunWorkerCompleted(_MaterialBlockLibrary, null);
        }

        /// <summary>
        /// Does nothing without a nesting.
        /// </summary>
        public void SetDefaultView()
        {
            m_Nesting?.SetDefaultView(true);
        }

        /// <summary>
        /// Loads the blank file into the nesting: a blank of the library goes the way the library loads it, any other
        /// file is set as the nesting's blank. False when the file is missing or the load was refused.
        /// </summary>
        public bool LoadMaterialBlock(string fileName)
        {
            // Without a nesting, with a blank name or with a file that does not exist, nothing is
            // loaded.
            if (m_Nesting == null || string.IsNullOrWhiteSpace(fileName) || !System.IO.File.Exists(fileName))
                return false;
            // Library entries are matched by full path; a file outside the library gives null
            // here.
            var mbe = MaterialBlockLibrary?.FindEntryByFullPath(fileName);
            if (mbe != null)
            {
                // A library blank takes the same path as the library view's load button, with the
                // currently selected machine; the handler can set cancel, which decides the
                // result.
                bool cancel = false;
                _NestingMaterialBlockLibraryView_NestingMaterialBlockLibraryViewOnLoadEvent(mbe, cncMachineSelector?.SelectedMachine, ref cancel);
                return !cancel;
            }
            // A file outside the library becomes the nesting's blank directly, and the GUI is
            // refreshed afterwards.
            m_Nesting.SetMaterialBlock(new MaterialBlock(m_Nesting, fileName, true, true, null), true, null);
            UpdateGUIFromNesting();
            return true;
        }

        /// <summary>
        /// The queue shows the entries of this project only (null: all).
        /// </summary>
        public void SetProjectFilter(string projectName)
        {
            // The filter is stored as well, so a queue view made later receives it when
            // IsNestingQueueVisible is set to true.
            _projectFilter = projectName;
            if (_NestingQueueView != null)
                _NestingQueueView.ProjectFilter = projectName;
        }

        /// <summary>
        /// Null means no project filter.
        /// </summary>
        private string _projectFilter;

        /// <summary>
        /// Sets the buttons, check boxes and sliders from the nesting's state.
        /// </summary>
        public void UpdateGUIFromNesting()
        {
            // Clearing is offered when there is a blank or at least one reconstruction; a nesting
            // with no blank and 0 reconstructions leaves the clear button disabled.
            bool hasNesting = m_Nesting != null;
            bool hasBlock = hasNesting && m_Nesting.MaterialBlock != null;
            clearNestingButton.IsEnabled = hasNesting && (hasBlock || m_Nesting.ReconstructionCount > 0);
            // Saving needs a blank, because WriteNesting writes to the blank's file.
            saveNestingButton.IsEnabled = hasBlock;
            if (hasNesting)
            {
                // The 4-axis check box shows the nesting's own limit.
                checkBoxKeep4AxisFixed.IsChecked = m_Nesting.Limit4AxisMachineMovement;
                // A nesting without a machine leaves the selector's current choice as it is.
                if (cncMachineSelector != null && m_Nesting.CurrentMachineDescriptor != null)
                    cncMachineSelector.SelectedMachine = m_Nesting.CurrentMachineDescriptor;
            }
            // The blank's control is shown only while a blank is loaded.
            materialBlockControl.Visibility = hasBlock ? Visibility.Visible : Visibility.Collapsed;
            // The premill abutment mode counts as preform mode here as well, so both lock the
            // arrange mode.
            UpdateGUIByPreformNestingMode(hasNesting && (m_Nesting.PreformPlacementUsed || m_Nesting.InPremillAbutmentMode));
            actionButtonSollaDor_UpdateFromNesting();
            UpdateEnabledButtonStatus();
            UpdateMainWindowTitle();
        }

        /// <summary>
        /// A preform or premill placement fixes the parts: the arrange mode and its options are not offered then.
        /// </summary>
        private void UpdateGUIByPreformNestingMode(bool preformMode)
        {
            // The last mode applied is stored in _LastUpdateGUIByPreformNestingMode.
            _LastUpdateGUIByPreformNestingMode = preformMode;
            buttonArrangeObjects.IsEnabled = !preformMode;
            panelArrangeOptions.IsEnabled = !preformMode;
            // Once a placement fixes the parts, the buttons that would create one are hidden.
            panelApplyPreformPlacements.Visibility = preformMode ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The nesting actions need a nesting; the queue buttons also need the queue in use.
        /// </summary>
        private void UpdateEnabledButtonStatus()
        {
            // The action panel is enabled exactly while a nesting exists.
            _isNestingActionsEnabled = m_Nesting != null;
            panelNestingActionsAndViewButton.IsEnabled = _isNestingActionsEnabled;
            // The queue buttons are enabled when the queue is in use and not loading; a queue not
            // yet created counts as not loading, so the buttons are enabled then.
            buttonShowNestingQueue.IsEnabled = UseNestingQueue && (_NestingQueue == null || !_NestingQueue.IsLoadingAsync);
            buttonShowNestingQueue2.IsEnabled = buttonShowNestingQueue.IsEnabled;
        }

        /// <summary>
        /// While no blank is loaded, the library shows the blanks of the material the loaded reconstructions ask for.
        /// </summary>
        private void UpdateMaterialTypeFilterByReconstructionIfNoBlockIsLoaded()
        {
            // Only while no blank is loaded does the reconstructions' material drive the library
            // filter; with a blank or without a view or nesting nothing changes.
            if (_NestingMaterialBlockLibraryView == null || m_Nesting == null || m_Nesting.MaterialBlock != null)
                return;
            // The first non-empty material type in the order of the reconstructions wins; for
            // types null, "" and "Zr" the filter becomes "Zr", and with none set it becomes null.
            _NestingMaterialBlockLibraryView.MaterialTypeFilter = m_Nesting.Reconstructions.Select(r => r.MaterialType).FirstOrDefault(t => !string.IsNullOrEmpty(t));
        }

        /// <summary>
        /// A blank may be written to only while no CNC control holds it.
        /// </summary>
        private bool CheckWriteNestingAllowed(bool showErrorMessage)
        {
            // No blank means nothing to write: false, without a message.
            if (m_Nesting == null || m_Nesting.MaterialBlock == null)
                return false;
            // The check that no CNC control holds the blank decides the rest, with or without a
            // message as asked.
            return CheckMaterialBlockChangeAllowed(showErrorMessage);
        }

        /// <summary>
        /// Writes the nesting to its blank's file; returns the file written, null when nothing was written.
        /// </summary>
        private string WriteNesting(bool askUser, bool showNotification)
        {
            // askUser doubles as the flag that shows an error message when writing is not allowed.
            if (!CheckWriteNestingAllowed(askUser))
                return null;
            string fileName = m_Nesting.MaterialBlock.FileName;
            // A blank without a file name cannot be written to.
            if (string.IsNullOrWhiteSpace(fileName))
                return null;
            // A failed write returns null before the saved state is recorded, so nestingChanged
            // stays set.
            if (!m_Nesting.Write(fileName))
                return null;
            // A weak reference records the last saved blank without keeping it alive.
            m_LastSavedMaterialBlock = new DentalBaseDotNet.WeakReferenceT<DentalNesting.MaterialBlock>(m_Nesting.MaterialBlock);
            // The change flag is cleared only after a successful write.
            nestingChanged = false;
            if (showNotification)
                SolverenNotification.Show("Nesting.Saved", "Nesting", MessageBoxImage.Asterisk, true);
            // The window title is refreshed so it reflects the saved state.
            UpdateMainWindowTitle();
            return fileName;
        }

        /// <summary>
        /// Saves the nesting (WriteNesting); with closing set the queue entries of its reconstructions are kept in
        /// step. False when it could not be written.
        /// </summary>
        public bool SaveNesting(bool askUser, bool showNotification, bool closing)
        {
            // Nothing more happens when the write did not take place.
            if (WriteNesting(askUser, showNotification) == null)
                return false;
            // The queue status is refreshed only on closing and only when a queue exists.
            if (closing && _NestingQueue != null)
                _NestingQueue.UpdateStatus();
            return true;
        }

        /// <summary>
        /// The queue entries of a blank's reconstructions: taken out of the queue (removeEntries) or only refreshed.
        /// Null when there is no queue.
        /// </summary>
        private bool? RemoveQueueEntries(MaterialBlockLibraryEntry e, bool askUser, bool removeEntries, List<DentalNesting.Reconstruction> onlyThese)
        {
            // Null means there was nothing to act on, which differs from false, meaning the user
            // refused.
            if (_NestingQueue == null || e == null)
                return null;
            // Entries match by blank id and, when onlyThese is given, by file name. Example:
            // onlyThese holds a.stl only, so a queue entry b.stl on the same blank stays.
            var entries = _NestingQueue.Entries.Where(q => q.MaterialBlockID == e.MaterialBlockID && (onlyThese == null || onlyThese.Any(r => r.FileName == q.FileName))).ToList();
            // No matching entry also gives null.
            if (entries.Count == 0)
                return null;
            if (removeEntries)
            {
                // Cancelling the question returns false and removes nothing.
                if (askUser && SolverenMessageBox.Show(ConfigBase.Translation["Nesting.RemoveQueueEntriesQuestion"], ConfigBase.Translation["Nesting"], MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                    return false;
                foreach (var entry in entries)
                    _NestingQueue.Remove(entry);
            }
            // The queue status is refreshed both after removal and when entries are only
            // refreshed.
            _NestingQueue.UpdateStatus();
            return true;
        }

        /// <summary>
        /// The CNC controls open in tool windows of this screen's window.
        /// </summary>
        private List<RunCNCControl> FindRunCNCControls()
        {
            // The control embedded in this screen comes first in the list.
            var res = new List<RunCNCControl>();
            if (_RunCNCControlEmbeddedInNestingGUI != null)
                res.Add(_RunCNCControlEmbeddedInNestingGUI);
            // Every window of the application is scanned for tool windows holding a CNC control;
            // the Contains check keeps the embedded control from appearing twice.
            foreach (Window w in Application.Current.Windows)
            {
                if (w is DentalToolWindow dtw && dtw.ControlContent is RunCNCControl r && !res.Contains(r))
                    res.Add(r);
            }
            return res;
        }

        /// <summary>
        /// The CNC control of the given blank (any when null); onlyVisible skips those of hidden windows, firstOnly
        /// stops at the first.
        /// </summary>
        private RunCNCControl FindRunCNCControl(DentalNesting.MaterialBlock materialBlock, bool onlyVisible, bool firstOnly)
        {
            // The blank is compared by reference, not by file, and the first control that passes
            // both checks is returned.
            foreach (var r in FindRunCNCControls())
            {
                if (materialBlock != null && !ReferenceEquals(r.MaterialBlock, materialBlock))
                    continue;
                // With onlyVisible, a control without a window is skipped as well as one whose
                // window is not visible.
                if (onlyVisible && (r.Window == null || r.Window.Visibility != Visibility.Visible))
                    continue;
                return r;
            }
            return null;
        }

        /// <summary>
        /// Running CNC calculations are stopped (after asking); false when the user keeps one running.
        /// </summary>
        private bool? TryCloseRunningCNCCalculations(bool askUser)
        {
            // Three outcomes: null when nothing runs, false when the user keeps the calculations,
            // true when their windows were closed.
            var running = FindRunCNCControls().Where(r => r.IsRunning).ToList();
            if (running.Count == 0)
                return null;
            // Cancelling the question closes nothing.
            if (askUser && SolverenMessageBox.Show(ConfigBase.Translation["Nesting.RunCNCControlClosingButCalculationStillRunning"], ConfigBase.Translation["Nesting"], MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return false;
            // Each running control's window is closed; a control without a window stays as it is.
            foreach (var r in running)
                r.Window?.Close();
            return true;
        }

        /// <summary>
        /// Takes the blank out of the nesting; the reconstructions stay (placed anew on the next blank).
        /// </summary>
        private void ClearNestingBlankOnlyButKeepReconstructions(bool askUser)
        {
            // Without a nesting or a blank there is nothing to remove.
            if (m_Nesting == null || m_Nesting.MaterialBlock == null)
                return;
            // A blank held by a CNC control stays in place.
            if (!CheckMaterialBlockChangeAllowed(askUser))
                return;
            // Only the blank goes; the reconstructions stay in the nesting.
            m_Nesting.RemoveMaterialBlock();
            UpdateGUIFromNesting();
        }

        /// <summary>
        /// After a placement taken over as it is, the nesting is saved and the CNC control is opened on its blank in
        /// this screen (the tool path calculated at once when runToolPath is set), once the GUI has settled.
        /// </summary>
        private void BeginInvokeAutoProceedToProductionAfterExistingPlacement(bool runToolPath)
        {
            // Queued at ApplicationIdle so it runs after pending layout and input; by then the
            // nesting may have changed, which is why the blank is checked again inside.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (m_Nesting == null || m_Nesting.MaterialBlock == null)
                    return;
                // Written without question or notification; when nothing was written, the CNC
                // control is not opened.
                string fileName = WriteNesting(false, false);
                if (fileName == null)
                    return;
                // The new control takes this screen's hidden mode.
                var cntrl = new RunCNCControl(IsHiddenNestingGUIMode)
                {
                    TryAutoRunToolPathCalculationIfPossible = runToolPath,
                    RunCNCIsEmbeddedInMainWindow = true
                };
                // When the control cannot take the written file, it is disposed and any earlier
                // embedded control stays in place.
                if (!cntrl.TryChangeFileName(fileName, fileName, MaterialBlockLibrary?.FindEntryByFullPath(fileName), m_Nesting))
                {
                    cntrl.Dispose();
                    return;
                }
                // The earlier embedded control is disposed only after the new one has taken the
                // file.
                _RunCNCControlEmbeddedInNestingGUI?.Dispose();
                _RunCNCControlEmbeddedInNestingGUI = cntrl;
                // The panel is emptied first, so it holds only the new control.
                panelRunCNCControlEmbeddedInNestingGUI.Children.Clear();
                panelRunCNCControlEmbeddedInNestingGUI.Children.Add(cntrl);
                panelRunCNCControlEmbeddedInNestingGUI.Visibility = Visibility.Visible;
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// The check boxes and the nesting are both set, so the reset holds whether or not the
        /// check box handlers run.
        /// </summary>
        private void resetAxisMovementRestrictionsToDefault()
        {
            checkBoxRestrictToZ.IsChecked = false;
            // The 4-axis limit returns to the application's default, not simply to false.
            checkBoxKeep4AxisFixed.IsChecked = ApplicationSettings.NestingLimit4AxisManualRotationsByDefault;
            if (m_Nesting != null)
            {
                m_Nesting.RestrictMovementToZ = false;
                m_Nesting.Limit4AxisMachineMovement = ApplicationSettings.NestingLimit4AxisManualRotationsByDefault;
            }
        }

        /// <summary>
        /// The blank made in the creator window is loaded into the nesting now (InitExternalImportedPlacementIfPossible
        /// reads whether it is).
        /// </summary>
        private void mc_InitExternalImportedPlacementIfPossible_NestingMaterialBlockCreatorAcceptEvent(NestingMaterialBlockCreator sender, MaterialBlockLibraryEntry createdEntry)
        {
            // A creator closed without a blank counts as cancelled.
            bool cancel = createdEntry == null;
            if (!cancel)
                _NestingMaterialBlockLibraryView_NestingMaterialBlockLibraryViewOnLoadEvent(createdEntry, sender.MachineDescriptor, ref cancel);
            // The flag is set only when loading went through and the nesting now has a blank.
            _mc_InitExternalImportedPlacementIfPossible_NestingMaterialBlockCreatorAcceptEventUseNowInNesting = !cancel && m_Nesting?.MaterialBlock != null;
        }

        /// <summary>
        /// The render effects button shows whether the nesting draws them; the user's last choice is kept.
        /// </summary>
        private void actionButtonSollaDor_UpdateFromNesting()
        {
            // The button is on only with a nesting, no lock holding the effects off, and the
            // user's last click on (or no click yet). Example: the user unchecked it before, so it
            // stays off even though the lock is gone.
            actionButtonSollaDor.IsChecked = m_Nesting != null && actionButtonSollaDorLockToKeepItOff == null && (_actionButtonSollaDor_OldStateFromUserClicks ?? true);
        }

        /// <summary>
        /// Picks the holder slot of an imported placement in the slot box (by slot id, then by holder name).
        /// </summary>
        private void UpdateSlotSelection(string slotIndex, string holderName, object unused)
        {
            // The flag blocks re-entry, and the two combo box handlers check it too, so selections
            // made here are not written back to the blank or marked as a change.
            if (_UpdateSlotSelectionRunning)
                return;
            _UpdateSlotSelectionRunning = true;
            try
            {
                // Items are compared by their text; the first match is selected and no match
                // leaves the current selection.
                foreach (var item in comboBoxHolderSlots.Items)
                {
                    if (item?.ToString() == slotIndex)
                    {
                        comboBoxHolderSlots.SelectedItem = item;
                        break;
                    }
                }
                foreach (var item in comboBoxHolderConfiguration.Items)
                {
                    if (item?.ToString() == holderName)
                    {
                        comboBoxHolderConfiguration.SelectedItem = item;
                        break;
                    }
                }
            }
            finally
            {
                // The flag is cleared even when a selection change throws, or the combo box
                // handlers would stay blocked.
                _UpdateSlotSelectionRunning = false;
            }
        }

        /// <summary>
        /// The product code editor's save: the code goes to the loaded blank.
        /// </summary>
        private OpResult UpdateMaterialBlockProductCode(DentalNesting.ProductCodeReaders.BlankInfo info)
        {
            // Without a blank or editor data, the error result names the missing product code.
            if (m_Nesting?.MaterialBlock == null || info == null)
                return OpResult.FromError("Nesting.ProductCodeRequiredButMissing");
            // The code goes to the blank and the nesting is marked as changed; nothing is written
            // to disk here.
            m_Nesting.MaterialBlock.MaterialBlockProductCode = info.ProductCode;
            nestingChanged = true;
            return OpResult.FromSuccess();
        }

        /// <summary>
        /// Opens the reconstruction's editor; during the data import wizard one editor after the other (modal). A
        /// reconstruction not yet in the nesting goes into it.
        /// </summary>
        private void ShowEditReconstructionControl(DentalNesting.Reconstruction reco, bool isAlreadyAdded, bool isDataImportWizard = false)
        {
            var control = new EditReconstructionControl(reco, ApplicationSettings.NestingAllowAutoDetectInCAM);
            // Each edit in the editor marks the nesting as changed and refreshes the GUI.
            control.OnEditReconstructionControlModifiedReconstructionEvent += (erc, rec) =>
            {
                nestingChanged = true;
                UpdateGUIFromNesting();
            };
            // Only one editor window per control type exists; an open one is activated and
            // returned.
            var window = CreateOrActivateToolWindow(control, "Nesting.EditReconstruction.Title");
            // ShowDialog blocks until the editor closes, so the wizard edits one reconstruction
            // after the other; Show returns at once.
            if (isDataImportWizard)
                window.ShowDialog();
            else
                window.Show();
            // The reconstruction is added after the window is shown (or closed, in the wizard) and
            // only when it has triangles.
            if (!isAlreadyAdded && m_Nesting != null && !reco.IsAddedToNesting && reco.TriangleCount > 0)
                m_Nesting.AddReconstruction(reco);
        }

        /// <summary>
        /// A tool window holding the control (one per control type: an open one is activated).
        /// </summary>
        private DentalToolWindow CreateOrActivateToolWindow(System.Windows.FrameworkElement control, string titleKey)
        {
            // The search is by the control's type among the windows of the container window.
            var dtw = (DentalToolWindow)DentalGUIHelper.UIHelper.FindWindowForControl(control.GetType(), ContainerWindow);
            if (dtw != null)
            {
                dtw.Activate();
                return dtw;
            }
            // A new window gets the translated title and the control's type name as its name.
            return new DentalToolWindow(ContainerWindowAsOwnerForDentalToolWindowDisplay, Scene, control, ConfigBase.Translation[titleKey], control.GetType().Name, true);
        }

        /// <summary>
        /// A reconstruction loaded again from the queue replaces its older copy in the nesting, at the older copy's
        /// place; true when it was replaced.
        /// </summary>
        private bool ReplaceExistingReconstructionBecauseItsOutdated(DentalNesting.Reconstruction existing, DentalNesting.Reconstruction loaded)
        {
            // Passing the same object twice, or a null, replaces nothing.
            if (m_Nesting == null || existing == null || loaded == null || ReferenceEquals(existing, loaded))
                return false;
            // The older copy must still be in the nesting to be replaced.
            if (!m_Nesting.Reconstructions.Contains(existing))
                return false;
            // The placement is copied before the older copy is removed, so the new copy sits where
            // the old one did.
            loaded.NestingMatrix = existing.NestingMatrix;
            m_Nesting.RemoveReconstruction(existing);
            // A reconstruction already in the nesting is not added twice.
            if (!loaded.IsAddedToNesting)
                m_Nesting.AddReconstruction(loaded);
            return true;
        }

        /// <summary>
        /// Loads nesting scene files (.dentalnesting/.dentalcad): their reconstructions go into the nesting or the
        /// queue as add_to_queue_only_or_nest_now_only says; returns the reconstructions loaded.
        /// </summary>
        private List<DentalNesting.Reconstruction> LoadNestingSceneFiles(List<string> fileNames, bool askUser, bool showErrors, bool? add_to_queue_only_or_nest_now_only, bool loadMaterialBlock, List<DentalNesting.NestingQueueEntry> out_LoadedQueueEntriesIfNotNull)
        {
            // The list is empty without a nesting or without file names.
            var res = new List<DentalNesting.Reconstruction>();
            if (m_Nesting == null || fileNames == null)
                return res;
            foreach (var fileName in fileNames)
            {
                try
                {
                    // A file that gives no reconstructions is skipped.
                    var recos = m_Nesting.LoadSceneFile(fileName, loadMaterialBlock);
                    if (recos == null)
                        continue;
                    foreach (var rec in recos)
                    {
                        // The tri-state: null puts each reconstruction into both the queue and the
                        // nesting, true into the queue only, false into the nesting only. The
                        // queue part is skipped without a queue.
                        if (add_to_queue_only_or_nest_now_only != false && _NestingQueue != null)
                        {
                            bool? restorePausedState = null;
                            // A null entry is not reported to the caller's list.
                            var entry = _NestingQueue.Enqueue(rec, null, null, null, null, ref restorePausedState, null);
                            if (entry != null)
                                out_LoadedQueueEntriesIfNotNull?.Add(entry);
                        }
                        // With queue only, the reconstruction stays out of the nesting.
                        if (add_to_queue_only_or_nest_now_only != true && !rec.IsAddedToNesting)
                            m_Nesting.AddReconstruction(rec);
                        // Each reconstruction of a file is returned, whichever way it went.
                        res.Add(rec);
                    }
                }
                catch (Exception ex)
                {
                    if (showErrors)
                        SolverenMessageBox.Show(ConfigBase.Translation["Nesting.ErrorLoadingFile"] + ":" + fileName + ". " + ex.Message);
                }
            }
            return res;
        }

        /// <summary>
        /// The part of the reconstructions that a preform denture blank can take (a denture one), null when none.
        /// </summary>
        private DentalNesting.Reconstruction FindPreformBlankDentureNestingPossiblePart(List<DentalNesting.Reconstruction> recs)
        {
            // With the setting off, nothing qualifies.
            if (!ApplicationSettings.NestingAllowPreformBlankDentureNesting || recs == null)
                return null;
            // The first reconstruction with triangles that is a denture part is taken; any further
            // ones are not looked at.
            return recs.FirstOrDefault(r => r.TriangleCount > 0 && r.IsPreformBlankDenturePart);
        }

        /// <summary>
        /// Places the denture part on a preform denture blank; false when none fits.
        /// </summary>
        private bool InitPreformBlankDenture(bool askUser, List<DentalNesting.Reconstruction> recs)
        {
            // No suitable part or no nesting means no preform placement.
            var part = FindPreformBlankDentureNestingPossiblePart(recs);
            if (part == null || m_Nesting == null)
                return false;
            // The nesting itself may refuse the placement or the user may decline it.
            if (!m_Nesting.InitPreformPlacement(part, askUser))
                return false;
            UpdateGUIFromNesting();
            return true;
        }

        /// <summary>
        /// Places the reconstructions (those of the nesting when none are given) on a preform denture blank; returns
        /// those placed, null when no preform placement is possible.
        /// </summary>
        public List<DentalNesting.Reconstruction> InitPreformPlacementIfPossible(bool askUser, List<DentalNesting.Reconstruction> recs = null)
        {
            // Without a list, a copy of the nesting's reconstructions is used.
            recs = recs ?? m_Nesting?.Reconstructions.ToList();
            // An empty list gives null as well.
            if (m_Nesting == null || recs == null || recs.Count == 0)
                return null;
            // On success the whole list is returned, though only its first denture part was
            // placed: for three reconstructions with one denture part, all three come back.
            return InitPreformBlankDenture(askUser, recs) ? recs : null;
        }

        /// <summary>
        /// The form on the nesting's own reconstructions: those with an imported placement are placed by it.
        /// </summary>
        public List<DentalNesting.Reconstruction> InitExternalImportedPlacementIfPossible(bool askUser, bool allowToPutRestInQueue)
        {
            // A copy of the nesting's reconstructions is passed, or null without a nesting.
            return InitExternalImportedPlacementIfPossible(askUser, m_Nesting?.Reconstructions.ToList(), allowToPutRestInQueue);
        }

        /// <summary>
        /// Puts the reconstructions into the queue (those not yet in it); with removeFromNesting they leave the
        /// nesting once queued.
        /// </summary>
        public void EnqueueToNestingQueueFromNesting(List<DentalNesting.Reconstruction> recs, bool removeFromNesting)
        {
            // The copy below lets the nesting's own list be passed while reconstructions leave it.
            if (NestingQueue == null || recs == null)
                return;
            foreach (var rec in recs.ToList())
            {
                // A reconstruction already in the queue is found by file name and not queued
                // again.
                var entry = _NestingQueue.FindEntry(rec.FileName);
                if (entry == null)
                {
                    bool? restorePausedState = null;
                    entry = _NestingQueue.Enqueue(rec, null, null, null, null, ref restorePausedState, null);
                }
                // A reconstruction leaves the nesting only when a queue entry exists for it.
                if (entry != null && removeFromNesting)
                    m_Nesting.RemoveReconstruction(rec);
            }
            UpdateGUIFromNesting();
        }

        /// <summary>
        /// Without a machine picked, the machine card opens so that the user picks one.
        /// </summary>
        private void AutoShowMachineSelectorIfNecessary()
        {
            // Nothing happens without a selector or when a machine is already picked.
            if (cncMachineSelector != null && cncMachineSelector.SelectedMachine == null)
                machineExpanderToggle.IsChecked = true;
        }

        /// <summary>
        /// Leaves the compact layout: the panels shown before come back.
        /// </summary>
        private void InExtremeCompactModeDisable(bool keepButtonState)
        {
            // Leaving the mode twice changes nothing.
            if (!_InExtremeCompactMode)
                return;
            _InExtremeCompactMode = false;
            panelLeftSide.Visibility = Visibility.Visible;
            // The navigation menu returns to the visibility stored on entering, or to Visible when
            // none was stored.
            navigationMenu.Visibility = _InExtremeCompactModetbMachineOnVisibilityBefore ?? Visibility.Visible;
            // The size limits are restored only when they were stored.
            if (_InExtremeCompactModeOldMaxWidth.HasValue)
                MaxWidth = _InExtremeCompactModeOldMaxWidth.Value;
            if (_InExtremeCompactModeOldMaxHeight.HasValue)
                MaxHeight = _InExtremeCompactModeOldMaxHeight.Value;
            // From the button's own handler the button already shows the state; from Escape it is
            // unchecked here, and a re-entry from its change handler finds the mode already off.
            if (!keepButtonState)
                extremeCompactButton.IsChecked = false;
        }

        private void InExtremeCompactModeEnable()
        {
            if (_InExtremeCompactMode)
                return;
            // The earlier visibility and size limits are stored before anything is collapsed, so
            // leaving can restore them.
            _InExtremeCompactMode = true;
            _InExtremeCompactModetbMachineOnVisibilityBefore = navigationMenu.Visibility;
            _InExtremeCompactModeOldMaxWidth = MaxWidth;
            _InExtremeCompactModeOldMaxHeight = MaxHeight;
            panelLeftSide.Visibility = Visibility.Collapsed;
            navigationMenu.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A window is reused while it is visible; otherwise a new one is made and stored through
        /// the ref parameter.
        /// </summary>
        private DentalToolWindow ShowToolWindow(ref DentalToolWindow window, System.Windows.FrameworkElement control, string titleKey)
        {
            if (window == null || !window.IsVisible)
                window = new DentalToolWindow(ContainerWindowAsOwnerForDentalToolWindowDisplay, Scene, control, ConfigBase.Translation[titleKey], titleKey, true);
            window.Show();
            window.Activate();
            return window;
        }

        private void ShowSpaceRuler()
        {
            if (Scene == null)
                return;
            // The ruler opens only when the main window is a DentalCADWindow; the window it
            // returns is stored.
            if (Application.Current.MainWindow is DentalCADWindow dw)
                m_SpaceRulerWindow = dw.OpenCloseSpaceRuler(Scene);
        }

        private void ShowDentalRenderEffectControl()
        {
            if (Scene == null)
                return;
            // The window is kept in a field, so a second call reuses it while it is visible.
            ShowToolWindow(ref m_RenderEffectControlWindow, new DentalRenderEffectControl(Scene), "DentalRenderEffectControl");
        }

        private void ShowSceneBackgroundControl()
        {
            if (Scene == null)
                return;
            // A local variable, so each call opens a new window.
            DentalToolWindow w = null;
            ShowToolWindow(ref w, new SceneBackgroundSettingsControl(Scene), "SceneBackgroundSettingsControl");
        }

        private void ShowViewClipPlaneSelector()
        {
            if (Scene == null)
                return;
            DentalToolWindow w = null;
            ShowToolWindow(ref w, new ViewClipPlaneSelector(Scene), "ViewRestrictions");
        }

        #region Queue view events

        /// <summary>
        /// Files dropped on the queue (or its buttons) go into the queue only.
        /// </summary>
        private void _NestingQueueView_NestingQueueDropEvent(object sender, DragEventArgs e)
        {
            // Drops without files do nothing and stay unhandled.
            var fnames = GetDroppedFileNames(e);
            if (fnames.Count == 0)
                return;
            importNestingFileNamesFromUserSelection(fnames, true, null, null, null);
            e.Handled = true;
        }

        private static List<string> GetDroppedFileNames(DragEventArgs e)
        {
            // An empty list, never null, when no files were dropped.
            if (e?.Data == null || !e.Data.GetDataPresent(DataFormats.FileDrop))
                return new List<string>();
            return ((string[])e.Data.GetData(DataFormats.FileDrop)).ToList();
        }

        /// <summary>
        /// The queue's load button nests the entries; its unload button takes them out of the nesting again.
        /// </summary>
        private void _NestingQueueView_OnLoadUnloadButton(List<DentalNesting.NestingQueueEntry> entries, bool load)
        {
            if (m_Nesting == null || entries == null)
                return;
            // A load or unload already under way makes a second one return at once.
            if (_DoNestingQueueView_OnLoadUnloadButtonGoingOnRightNow > 0)
                return;
            _DoNestingQueueView_OnLoadUnloadButtonGoingOnRightNow++;
            try
            {
                // Entries are matched to reconstructions by file name.
                var fnames = entries.Select(en => en.FileName).ToList();
                if (load)
                {
                    // Loading goes through the import with queueOnly false, so the files go into
                    // the nesting only.
                    importNestingFileNamesFromUserSelection(fnames, false, null, null, null);
                }
                else
                {
                    // A copy of the matches is taken before removal, since the nesting's list
                    // changes while removing.
                    foreach (var rec in m_Nesting.Reconstructions.Where(r => fnames.Contains(r.FileName)).ToList())
                        m_Nesting.RemoveReconstruction(rec);
                    UpdateGUIFromNesting();
                }
            }
            finally
            {
                _DoNestingQueueView_OnLoadUnloadButtonGoingOnRightNow--;
            }
        }

        /// <summary>
        /// The automatic queue mode loads the entries it picked as the load button does.
        /// </summary>
        private void _NestingQueueView_OnLoadByAutoNestingQueue(List<DentalNesting.NestingQueueEntry> entries)
        {
            _NestingQueueView_OnLoadUnloadButton(entries, true);
        }

        /// <summary>
        /// Shows the blank an entry is nested on: its file is loaded from the library.
        /// </summary>
        private void _NestingQueueView_OnShowNestingForNesting(DentalNesting.NestingQueueEntry entry)
        {
            if (entry == null || MaterialBlockLibrary == null)
                return;
            // The blank is found in the library by its id; an entry whose blank is not in the
            // library shows nothing.
            var mbe = MaterialBlockLibrary.MaterialEntries.FirstOrDefault(m => m.MaterialBlockID == entry.MaterialBlockID);
            if (mbe == null)
                return;
            bool cancel = false;
            // No machine is passed, and a cancel from the handler is ignored here.
            _NestingMaterialBlockLibraryView_NestingMaterialBlockLibraryViewOnLoadEvent(mbe, null, ref cancel);
        }

        /// <summary>
        /// The queue's production button: the blank the entry is nested on is shown with its CNC files.
        /// </summary>
        private void _NestingQueueView_OnProductionButton(DentalNesting.NestingQueueEntry entry)
        {
            if (entry == null || MaterialBlockLibrary == null)
                return;
            var mbe = MaterialBlockLibrary.MaterialEntries.FirstOrDefault(m => m.MaterialBlockID == entry.MaterialBlockID);
            // The blank's library file is opened as the CNC file.
            if (mbe != null)
                ShowCNCFile(mbe.FullPath, null);
        }

        /// <summary>
        /// The queue's import button opens the import as the import button of this screen does.
        /// </summary>
        private void _NestingQueueView_NestingQueueViewShowImportDialog(object sender, EventArgs e)
        {
            ImportFromFileDialog(true);
        }

        /// <summary>
        /// Asks for files and imports them (into the queue only when queueOnly is set).
        /// </summary>
        private void ImportFromFileDialog(bool? queueOnly)
        {
            // Several files can be chosen; a cancelled dialog imports nothing.
            var dlg = new Microsoft.Win32.OpenFileDialog { Multiselect = true };
            if (dlg.ShowDialog() != true)
                return;
            importNestingFileNamesFromUserSelection(dlg.FileNames.ToList(), queueOnly, null, null, null);
        }

        #endregion

        #region Layout handlers

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape leaves the compact layout and unchecks its button.
            if (e.Key == Key.Escape && _InExtremeCompactMode)
                InExtremeCompactModeDisable(false);
        }

        private void buttonSaveScene_Click(object sender, RoutedEventArgs e)
        {
            // A left click saves with a question on failure and with the notification.
            SaveNesting(true, true, false);
        }

        /// <summary>
        /// A right click saves without the notification.
        /// </summary>
        private void buttonSaveScene_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            SaveNesting(true, false, false);
        }

        private void buttonShowNestingQueue_Click(object sender, RoutedEventArgs e)
        {
            // The button toggles the queue view.
            if (IsNestingQueueVisible)
                HideNestingQueue();
            else
                ShowNestingQueue();
        }

        private void buttonImportConstruction_Click(object sender, RoutedEventArgs e)
        {
            // Null sends the files to both the queue and the nesting.
            ImportFromFileDialog(null);
        }

        private void buttonImportConstruction_Drop(object sender, DragEventArgs e)
        {
            var fnames = GetDroppedFileNames(e);
            if (fnames.Count == 0)
                return;
            // Dropped files go to both the queue and the nesting.
            importNestingFileNamesFromUserSelection(fnames, null, null, null, null);
            e.Handled = true;
        }

        /// <summary>
        /// The render effects of the nesting are held off while the button is off (the user's choice is kept).
        /// </summary>
        private void actionButtonSollaDor_Click(object sender, RoutedEventArgs e)
        {
            // The user's choice is stored first, so later GUI refreshes keep it.
            _actionButtonSollaDor_OldStateFromUserClicks = actionButtonSollaDor.IsChecked == true;
            if (actionButtonSollaDor.IsChecked == true)
            {
                // Disposing the lock lets the nesting draw its effects again.
                actionButtonSollaDorLockToKeepItOff?.Dispose();
                actionButtonSollaDorLockToKeepItOff = null;
            }
            else if (m_Nesting != null && actionButtonSollaDorLockToKeepItOff == null)
            {
                // Only one lock is made; a second unchecked click does not stack another.
                actionButtonSollaDorLockToKeepItOff = new DentalNesting.Nesting.DisableRenderEffectsHolder(m_Nesting);
            }
        }

        private void actionButtonSollaDor_RightClick(object sender, MouseButtonEventArgs e)
        {
            ShowDentalRenderEffectControl();
        }

        /// <summary>
        /// The view buttons (their Tag names the view) turn the scene to that view; the full view button shows all.
        /// </summary>
        private void OnButtonDefaultViewClick(object sender, RoutedEventArgs e)
        {
            if (Scene == null)
                return;
            // The full view button is recognised by reference and shows the default view.
            if (ReferenceEquals(sender, defaultViewFull))
            {
                SetDefaultView();
                return;
            }
            // Other buttons pass their Tag text as the view name; a button without a string Tag
            // does nothing.
            if ((sender as FrameworkElement)?.Tag is string view)
                m_Nesting?.SetStandardView(view);
        }

        private void buttonDefaultViewGUI_Click(object sender, RoutedEventArgs e)
        {
            SetDefaultView();
        }

        private void extremeCompactButton_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // The button's own state decides; leaving keeps the button as it is.
            if (extremeCompactButton.IsChecked == true)
                InExtremeCompactModeEnable();
            else
                InExtremeCompactModeDisable(true);
        }

        private void checkBoxShowParts_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (m_Nesting == null)
                return;
            // A change on either box writes both flags from the boxes.
            m_Nesting.ShowMachineParts = checkBoxShowMachineParts.IsChecked == true;
            m_Nesting.ShowColliders = checkBoxShowColliders.IsChecked == true;
        }

        private void checkBoxShowCNCSimulation_Checked(object sender, RoutedEventArgs e)
        {
            if (m_Nesting != null)
                m_Nesting.ShowCNCSimulation = true;
        }

        private void checkBoxShowCNCSimulation_Unchecked(object sender, RoutedEventArgs e)
        {
            if (m_Nesting != null)
                m_Nesting.ShowCNCSimulation = false;
        }

        private void checkBoxFilterByCurrentMachine_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // The filter choice is saved in the settings before the view is refreshed.
            ApplicationSettings.NestingFilterMaterialBlocksByMachine = checkBoxFilterByCurrentMachine.IsChecked == true;
            if (_NestingMaterialBlockLibraryView != null)
            {
                // The view gets the current machine before it filters, so the filter uses the
                // machine picked now.
                _NestingMaterialBlockLibraryView.CurrentMachineDescriptor = cncMachineSelector?.SelectedMachine;
                _NestingMaterialBlockLibraryView.FilterByMachine = checkBoxFilterByCurrentMachine.IsChecked == true;
                _NestingMaterialBlockLibraryView.RefreshFilter();
            }
        }

        private void checkBoxFilterByNestedInCurrentMachine_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (_NestingMaterialBlockLibraryView != null)
            {
                _NestingMaterialBlockLibraryView.CurrentMachineDescriptor = cncMachineSelector?.SelectedMachine;
                _NestingMaterialBlockLibraryView.FilterByNestedInCurrentMachine = checkBoxFilterByNestedInCurrentMachine.IsChecked == true;
                _NestingMaterialBlockLibraryView.RefreshFilter();
            }
        }

        private void comboBoxHolderConfiguration_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selections made by UpdateSlotSelection, or made without a blank, are not written
            // back.
            if (_UpdateSlotSelectionRunning || m_Nesting?.MaterialBlock == null)
                return;
            // The holder name is written only when the blank has a descriptor instance, but the
            // nesting is marked as changed either way.
            if (m_Nesting.MaterialBlock.MaterialDescriptorInstance != null)
                m_Nesting.MaterialBlock.MaterialDescriptorInstance.HolderConfigurationName = comboBoxHolderConfiguration.SelectedItem?.ToString();
            nestingChanged = true;
        }

        private void comboBoxHolderSlots_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_UpdateSlotSelectionRunning || m_Nesting?.MaterialBlock == null)
                return;
            // An empty selection writes null as the slot id.
            m_Nesting.MaterialBlock.MaterialBlockSlotID = comboBoxHolderSlots.SelectedItem?.ToString();
            nestingChanged = true;
        }

        /// <summary>
        /// A click on the height labels zooms to the highest reconstruction.
        /// </summary>
        private void LabelHeight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The tallest reconstruction is taken; among equal heights the first one in the
            // nesting wins.
            var highest = m_Nesting?.Reconstructions.OrderByDescending(r => r.Height).FirstOrDefault();
            if (highest != null)
                Scene?.ZoomToBox(highest.BoundingBox);
        }

        /// <summary>
        /// The mode buttons: arrange the parts, place supports or define the holder clamp areas.
        /// </summary>
        private void ModeRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (m_Nesting == null)
                return;
            // Support wins over the clamp area mode, and arrange is the fallback when neither is
            // checked.
            if (buttonSupportMode.IsChecked == true)
                m_Nesting.Mode = NestingMode.Support;
            else if (buttonDefineHolderClampOpenAreaDefinitionOnReconstructions.IsChecked == true)
                m_Nesting.Mode = NestingMode.DefineHolderClampOpenArea;
            else
                m_Nesting.Mode = NestingMode.Arrange;
            // Each options panel is shown only for its own mode.
            panelArrangeOptions.Visibility = m_Nesting.Mode == NestingMode.Arrange ? Visibility.Visible : Visibility.Collapsed;
            panelSupportOptions.Visibility = m_Nesting.Mode == NestingMode.Support ? Visibility.Visible : Visibility.Collapsed;
            panelDefineHolderClampOpenAreaDefinitionOnReconstructions.Visibility = m_Nesting.Mode == NestingMode.DefineHolderClampOpenArea ? Visibility.Visible : Visibility.Collapsed;
        }

        private void buttonArrangeObjects_Unchecked(object sender, RoutedEventArgs e)
        {
            panelArrangeOptions.Visibility = Visibility.Collapsed;
        }

        private void createPreformBlankDentureNesting_Click(object sender, RoutedEventArgs e)
        {
            if (m_Nesting == null)
                return;
            // The message shows when no denture part fits or the placement was refused.
            if (!InitPreformBlankDenture(true, m_Nesting.Reconstructions.ToList()))
                SolverenMessageBox.Show(ConfigBase.Translation["Nesting.PreformBlankDentureNestingNotPossible"]);
        }

        private void createPremillAbutmentNesting_Click(object sender, RoutedEventArgs e)
        {
            if (m_Nesting == null)
                return;
            // The premill mode is set on the nesting, and the refresh then locks the arrange mode.
            m_Nesting.InPremillAbutmentMode = true;
            UpdateGUIFromNesting();
        }

        private void buttonApplyExternalNestingPlacement_Click(object sender, RoutedEventArgs e)
        {
            if (m_Nesting == null)
                return;
            // Only reconstructions that carry an imported placement are passed on.
            InitExternalImportedPlacementIfPossible(true, m_Nesting.Reconstructions.Where(r => r.HasExternalNestingInformation).ToList(), true, null, true, true);
        }

        private void checkBoxRestrictToZChanged(object sender, RoutedEventArgs e)
        {
            if (m_Nesting != null)
                m_Nesting.RestrictMovementToZ = checkBoxRestrictToZ.IsChecked == true;
        }

        private void checkBoxShowAxesChanged(object sender, RoutedEventArgs e)
        {
            if (m_Nesting != null)
                m_Nesting.ShowAxes = checkBoxShowAxes.IsChecked == true;
        }

        private void buttonResetAxesGlobal_Click(object sender, RoutedEventArgs e)
        {
            m_Nesting?.ResetAxes();
        }

        private void checkBoxKeep4AxisFixed_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (m_Nesting != null)
                m_Nesting.Limit4AxisMachineMovement = checkBoxKeep4AxisFixed.IsChecked == true;
            // The warning icon follows the box even without a nesting.
            nesting4AxisRotationWarningIcon.Visibility = checkBoxKeep4AxisFixed.IsChecked == true ? Visibility.Collapsed : Visibility.Visible;
        }

        private void buttonRotate4Axis_Click(object sender, RoutedEventArgs e)
        {
            m_Nesting?.Rotate4Axis();
        }

        private void buttonMinimizeHeigh_Click(object sender, RoutedEventArgs e)
        {
            m_Nesting?.MinimizeHeight();
        }

        private void valueSliderSupportDiameter_changed(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            SetNestingParameter(NestingParam.SupportDiameter, e.NewValue);
        }

        private void valueSliderSupportDiameterFromTopOrBottom_changed(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            SetNestingParameter(NestingParam.SupportDiameterToTopOrBottom, e.NewValue);
        }

        private void valueSliderSupportDiameterStabilizerToBlank_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            SetNestingParameter(NestingParam.SupportDiameterStabilizerToBlank, e.NewValue);
        }

        /// <summary>
        /// A slider's value goes to the nesting parameter and the supports are updated (an empty value changes nothing).
        /// </summary>
        private void SetNestingParameter(NestingParam param, double? value)
        {
            // An empty slider value changes nothing.
            if (m_Nesting == null || !value.HasValue)
                return;
            m_Nesting.NestingParameters[param] = value.Value;
            // The supports are rebuilt after each parameter change.
            m_Nesting.UpdateSupports(true, false, false, null);
        }

        private void cbDisconnectAfterMilling_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (m_Nesting == null)
                return;
            // The check box maps to the two disconnect types: checked gives Disconnect, unchecked
            // NoDisconnect.
            m_Nesting.DisconnectAfterMillingType = cbDisconnectAfterMilling.IsChecked == true ? DisconnectAfterMillingType.Disconnect : DisconnectAfterMillingType.NoDisconnect;
            // The percentage slider is usable only while disconnecting is on.
            valueSliderDisconnectAfterMilling.IsEnabled = cbDisconnectAfterMilling.IsChecked == true;
        }

        private void cbDisconnectAfterMillingOnReconstruction_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (m_Nesting == null)
                return;
            m_Nesting.DisconnectAfterMillingOnReconstruction = cbDisconnectAfterMillingOnReconstruction.IsChecked == true;
        }

        private void valueSliderDisconnectAfterMilling_changed(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (m_Nesting == null || !e.NewValue.HasValue)
                return;
            m_Nesting.DisconnectAfterMillingPercentage = e.NewValue.Value;
        }

        private void sliderDiscreteLayersVisibility_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (m_Nesting == null || !e.NewValue.HasValue)
                return;
            // The cast truncates: a slider value of 2.7 shows 2 layers.
            m_Nesting.VisibleLayerCount = (int)e.NewValue.Value;
        }

        private void productionBlankVisualizeOnConstruction_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (m_Nesting != null)
                m_Nesting.VisualizeProductionBlankOnConstruction = productionBlankVisualizeOnConstruction.IsChecked == true;
        }

        /// <summary>
        /// The undercut list: none, from the top, from the bottom or both.
        /// </summary>
        private void toggleUnderCuts_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (m_Nesting == null)
                return;
            // Both flags come from the list: with both selected, top and bottom are on; with none
            // selected, both are off.
            m_Nesting.VisualizeUndercutsFromTop = toggleUnderCutsTop.IsSelected || toggleUnderCutsBoth.IsSelected;
            m_Nesting.VisualizeUndercutsFromBottom = toggleUnderCutsBottom.IsSelected || toggleUnderCutsBoth.IsSelected;
            // The colour bar shows only when undercuts are shown by angle and some undercut view
            // is selected.
            AngleColorPopup.IsOpen = VisualizeUndercutsByAngles && !toggleUnderCutsNone.IsSelected;
        }

        /// <summary>
        /// A right click on the angle colour bar switches the angle view off.
        /// </summary>
        private void AngleColorBar_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Selecting the none item is the same as picking it in the undercut list.
            toggleUnderCutsNone.IsSelected = true;
        }

        /// <summary>
        /// The angle colour popup keeps to the scene's corner when the scene area changes size.
        /// </summary>
        private void AngleColorGridRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The popup aligns with the right edge at the top: for a new width of 800 and a popup
            // grid 200 wide, the offset is 600.
            AngleColorPopup.HorizontalOffset = e.NewSize.Width - AngleColorPopupGrid.ActualWidth;
            AngleColorPopup.VerticalOffset = 0;
        }

        #endregion

        /// <summary>
        /// Set by the first InitializeComponent call so the layout is loaded only once.
        /// </summary>
        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Application.LoadComponent(this, new Uri("/DentalProcessorControls;component/src/nestingcontrols/nestinggui.xaml", UriKind.Relative));
        }
    }
}
