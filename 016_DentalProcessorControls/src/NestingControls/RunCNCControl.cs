/*
 * Hosts the WPF panel that loads a material block file, shows its properties, machine and
 * reconstructions, and prepares the tool path run for it. TryChangeFileName is the central entry
 * point. It tears down the previous block and event hookups, loads the new block either from disk
 * or from a supplied nesting, and fills the labels and thumbnail. It then builds the
 * reconstruction selector, chooses a machine and fills the strategies. It can also click OK by
 * itself when an auto-run request is pending. The constructor resets the control through
 * TryChangeFileName with nulls. A collapse of the control disposes it.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalNesting;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace DentalProcessorControls.NestingControls
{
    public partial class RunCNCControl : UserControl, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Search after existing reco files of *filename*.
        /// Create a preview image of the blank.
        /// </summary>
        public bool TryChangeFileName(string fname, string fnameBeforeStampOut, MaterialBlockLibraryEntry meIfPossible, Nesting NestingOfBlockIfExists)
        {
            // Only this flag decides whether a pending auto-run may fire at the end; the method
            // itself returns true on every path that reaches the end.
            bool result = false;
            // Set once the block's own write-time machine has been applied to the selector, and
            // handed to UpdateMachines later.
            bool machineFromManuallySelectedMachineName = false;
            try
            {
                TryChangeFileNameIsRunning = true;
                // Records when the latest load attempt started, whether or not it succeeds.
                DateTimeOfTryChangeFileName = System.DateTime.Now;
                // An empty name changes no state and reports true when no file is loaded either.
                // With a file loaded, an empty name resets the control.
                if (string.IsNullOrEmpty(fname) && string.IsNullOrEmpty(FileName))
                {
                    return true;
                }
                // Same path and same last write time as the loaded file means nothing changed; the
                // early return also skips the machine and strategy refresh done after the finally
                // block.
                if (FileName != null && FileName != "" && File.Exists(FileName) && fname == FileName && DateTimeOfCurrentFile.Equals(File.GetLastWriteTime(FileName)))
                {
                    // file name not changed
                    return true;
                }

                if (IsRunning)
                {
                    // can't change the filename while the process is running!
                    return false;
                }

                // Cleared so that the check after loading can tell whether this call set up the
                // machine properties.
                initializedMachineProperties = false;
                // When the control loaded the block itself it owns the block and its metadata and
                // disposes them. When they came from a nesting they belong to that nesting, so
                // only the references are dropped.
                if (this.NestingOfBlockIfExists == null)
                {
                    if (MaterialBlockMetaData != null)
                    {
                        MaterialBlockMetaData.Dispose();
                        MaterialBlockMetaData = null;
                    }

                    if (MaterialBlock != null)
                    {
                        MaterialBlock.Dispose();
                        MaterialBlock = null;
                    }
                }
                else
                {
                    this.NestingOfBlockIfExists = null;
                    MaterialBlockMetaData = null;
                    MaterialBlock = null;
                }

                if (NestingOfBlockIfExists != null)
                {
                    // A supplied nesting is only used if its block points at the same path as
                    // fname; otherwise the block is loaded from disk instead.
                    if (NestingOfBlockIfExists.MaterialBlock == null || Nesting.ArePathsEqual(NestingOfBlockIfExists.MaterialBlock.FileName, fname) == false)
                    {
                        NestingOfBlockIfExists = null;

                        // This throw sits outside the inner catch, so it reaches the caller after
                        // the finally block has cleared the running flag.
                        if (Viewer.CustomerID == 0)
                        {
                            throw new Exception("NestingOfBlockIfExists invalid"); // this is due to a refactoring bug
                        }
                    }
                }

                // Stores the parameter, now possibly nulled, so the preview and construction
                // lookup below use the validated nesting.
                this.NestingOfBlockIfExists = NestingOfBlockIfExists;

                // disconnect from events
                RunCNCProcess.OnCAMStarted -= RunCNCProcess_OnCAMStarted;
                RunCNCProcess.OnCAMFinished -= RunCNCProcess_OnCAMFinished;

                // Hidden until a ".nested.png" file next to the block file is found.
                this.buttonShowNestingPreview.Visibility = Visibility.Collapsed;

                // initialize
                _RunCNCProcess = null;
                // The backing fields are written directly here, so their property setters are not
                // run while the state is half rebuilt.
                _MaterialBlockLibraryEntry = meIfPossible;
                _FileName = fname;
                _FileNameBeforeStampOut = fnameBeforeStampOut;
                this.cncSourceImage.Source = null;

                if (CompactMode == false)
                {
                    this.boxMaterialBlockProperties.Visibility = Visibility.Hidden;
                }
                this.boxRecoSelector.Visibility = Visibility.Collapsed;
                // Unhooked before ItemsSource and SelectedItem change, so filling the combo box
                // does not run the selection handler early; it is hooked again once the list is
                // complete.
                this.cbRecoSelector.SelectionChanged -= cbRecoSelector_SelectionChanged;
                this.cbRecoSelector.ItemsSource = null;
                RunCNCConstructions = null;
                ClearImageMarkers();

                // MinValue marks "no file loaded", so the unchanged check at the top cannot match
                // until a load succeeds.
                DateTimeOfCurrentFile = DateTime.MinValue;

                // The three cases are no name, a name whose file does not exist, and an existing
                // file; only the last loads anything, and the first two just set the source label.
                if (_FileName == null || _FileName == "")
                {
                    this.labelSourceFile.Text = ConfigBase.Translation["Nesting.RunCNCControlNoFileSelected"];
                }
                else if (File.Exists(fname) == false)
                {
                    this.labelSourceFile.Text = ConfigBase.Translation["Nesting.RunCNCControlMissingFile"] + " : " + fname;
                }
                else
                {
                    try
                    {
                        doNotifyProperties = true;
                        // Taken before loading so the unchanged check compares against the state
                        // of the file as it was opened.
                        DateTimeOfCurrentFile = File.GetLastWriteTime(FileName);
                        MaterialBlock mb = null;
                        if (NestingOfBlockIfExists == null)
                        {
                            // Loads the block metadata into the scene of the shared temporary
                            // nesting; a null result is turned into an exception so the catch
                            // below resets the control.
                            MaterialBlockMetaData = GreenBody.LoadFromFile(MaterialBlockLibraryEntry.tempNesting.Scene, fname, false, true);
                            if (MaterialBlockMetaData == null)
                            {
                                throw new System.IO.FileLoadException(fname);
                            }
                            mb = new MaterialBlock(MaterialBlockLibraryEntry.tempNesting, MaterialBlockMetaData, false, false, true);
                            MaterialBlock = mb;
                        }
                        else
                        {
                            // With a nesting, the block object itself also serves as the metadata.
                            mb = MaterialBlock = NestingOfBlockIfExists.MaterialBlock;
                            MaterialBlockMetaData = MaterialBlock;
                        }

                        // The nesting preview button depends only on this sidecar image; the
                        // preview window additionally needs a nesting.
                        if (System.IO.File.Exists(_FileName + ".nested.png"))
                        {
                            this.buttonShowNestingPreview.Visibility = Visibility.Visible;
                        }

                        // fill import overview
                        if (CompactMode == false)
                        {
                            // Kept hidden while the labels are filled, and made visible again
                            // further down only after everything succeeded.
                            this.boxMaterialBlockProperties.Visibility = Visibility.Hidden;
                        }
                        this.labelBlockDiameter.Text = Math.Round(mb.Diameter, 2).ToString();
                        this.labelBlockHeight.Text = Math.Round(mb.Height, 2).ToString();
                        this.labelBlockMaterialColor.Text = mb.MaterialColor;
                        this.labelBlockMaterialBlockID.Text = mb.MaterialBlockID;
                        // The ID label is shown only when the ID is non-empty and does not start
                        // with "prototype" in any letter case; "Prototype-7" is hidden, "B12" is
                        // shown.
                        this.labelBlockMaterialBlockID.Visibility = mb.MaterialBlockID != null && mb.MaterialBlockID != "" && mb.MaterialBlockID.ToLowerInvariant().StartsWith("prototype") == false ? Visibility.Visible : Visibility.Collapsed;
                        this.headerlabelBlockMaterialBlockID.Visibility = labelBlockMaterialBlockID.Visibility;
                        this.labelBlockMaterialDescriptor.Text = mb.MaterialDescriptor;
                        // Fallback for a blank descriptor: "???" first, then the block file name
                        // without its extension, so "blockA.dat" shows "blockA".
                        if (mb.MaterialDescriptor == null || mb.MaterialDescriptor.Trim() == "")
                        {
                            this.labelBlockMaterialDescriptor.Text = "???";
                            if (mb.FileName != null && mb.FileName != "")
                            {
                                try
                                {
                                    labelBlockMaterialDescriptor.Text = System.IO.Path.GetFileNameWithoutExtension(mb.FileName);
                                }
                                catch (Exception)
                                { }
                            }
                        }
                        // The machine recorded when the block was written is preselected. The
                        // setting decides whether the list offers compatible machines or only that
                        // one.
                        if (mb.MachineDescriptorOnWrite != null)
                        {
                            cncMachineSelector.SelectedMachine = mb.MachineDescriptorOnWrite;
                            if (ApplicationSettings.NestingRunCNCControlAllowChangeMachine)
                            {
                                cncMachineSelector.MachineDescriptorsDisplayOnlyCompatibleTo = mb.MachineDescriptorOnWrite;
                            }
                            else
                            {
                                cncMachineSelector.MachineDescriptorsDisplayOnlyThis = mb.MachineDescriptorOnWrite;
                            }
                            machineFromManuallySelectedMachineName = true;

                            // If the machine's properties cannot be shown, the selection is undone
                            // and the flag cleared, so machine choice falls back to
                            // UpdateMachines.
                            if (ShowMachinePropertiesFromMachineDescriptor() == false)
                            {
                                // machine might be disabled...
                                cncMachineSelector.SelectedMachine = null;
                                machineFromManuallySelectedMachineName = false;
                            }
                        }
                        // A named material descriptor with a known machine but no resolvable
                        // descriptor instance is treated as a configuration error: the user is
                        // told, and the throw is caught below, which resets the control and
                        // returns false.
                        if (string.IsNullOrWhiteSpace(mb.MaterialDescriptor) == false && mb.MachineDescriptorOnWrite != null && mb.MaterialDescriptorInstance == null)
                        {
                            SolverenMessageBox.Show(ConfigBase.Translation["Nesting.MaterialDescriptorInstanceNotAvailableWarning"], ConfigBase.Translation["Nesting.ErrorMachineDescriptorProblem"], MessageBoxButton.OK, MessageBoxImage.Error);
                            throw new DentalNesting.DentalNestingConfigurationException("ErrorMachineDescriptorProblemMaterialDescriptorInstanceNotAvailableWarning");
                        }
                        this.header_labelBlockDiameter.Visibility = ApplicationSettings.NestingShowBlockDiameters == true ? Visibility.Visible : Visibility.Collapsed;
                        this.labelBlockDiameter.Visibility = ApplicationSettings.NestingShowBlockDiameters == true ? Visibility.Visible : Visibility.Collapsed;

                        this.labelBlockMaterialLotNr.Text = mb.MaterialBlockLotNr;
                        this.labelBlockMaterialLotNr.Visibility = mb.MaterialBlockLotNr != null && mb.MaterialBlockLotNr != "" ? Visibility.Visible : Visibility.Collapsed;
                        this.header_labelBlockMaterialLotNr.Visibility = labelBlockMaterialLotNr.Visibility;

                        var cftd = mb.MaterialDescriptorInstance;

                        string materialBlockSlotID = mb.MaterialBlockSlotID;
                        // Looks the slot up in the descriptor instance, if there is one, so a
                        // matching slot shows its translated long name instead of the raw slot ID.
                        MaterialBlockSlot slot = cftd?.GetSlotByName(materialBlockSlotID);
                        if (slot != null)
                        {
                            materialBlockSlotID = slot.DisplayIDLongTranslation;
                        }
                        this.labelBlockMaterialBlockSlotID.Text = materialBlockSlotID;
                        this.labelBlockMaterialBlockSlotID.Visibility = string.IsNullOrEmpty(materialBlockSlotID) == false ? Visibility.Visible : Visibility.Collapsed;
                        this.header_labelBlockMaterialBlockSlotID.Visibility = labelBlockMaterialBlockSlotID.Visibility;

                        if (cftd != null && string.IsNullOrEmpty(cftd.HolderConfigurationName) == false)
                        {
                            // Null means automatic: with a machine display name on write, the
                            // holder is shown only if the recreated descriptor instance offers
                            // more than one holder configuration, e.g. two holders means it is
                            // shown.
                            bool? pff = ApplicationSettings.NestingRunCNCControlShowHolder;
                            if (pff == null && mb.MachineLongDescriptorNameOnWrite != null) // only if using a machine display name
                            {
                                // auto
                                var mdi = Nesting.MaterialBlockTypeProvider.CreateMaterialDescriptorInstance(mb.MachineDescriptorOnWrite, cftd.MaterialDescriptor, null, false, true, true);
                                if (mdi != null && mdi.OtherPossibleHolderConfigurations != null && mdi.OtherPossibleHolderConfigurations.Count > 1)
                                {
                                    pff = true;
                                }
                            }
                            if (pff == true)
                            {
                                this.labelBlockMaterialBlockSlotHolder.Visibility = Visibility.Visible;
                                this.labelBlockMaterialBlockSlotHolder.Text = cftd.HolderConfigurationNameForDisplay;
                            }
                        }
                        else
                        {
                            this.labelBlockMaterialBlockSlotHolder.Visibility = Visibility.Collapsed;
                        }
                        this.header_labelBlockMaterialBlockSlotHolder.Visibility = labelBlockMaterialBlockSlotHolder.Visibility;

                        // scaling: all provider except the system defined dw blcoks have scaling
                        if (cftd == null || cftd.HasScaleFactor == true)
                        {
                            this.header_labelBlockScaleDisplayType.Text = Nesting.TranslateScaleFactorForDisplay(mb.ScaleFactorDisplayType);
                            this.labelBlockScaleDisplayType.Text = Nesting.ConvertScaleFactorForDisplayString(mb);
                            this.labelBlockScaleDisplayType.ToolTip = NestingHelper.GenerateScalingInfoToolTip(mb);
                            this.labelBlockScaleDisplayType.Visibility = Nesting.HideScaleFactors ? Visibility.Collapsed : Visibility.Visible;
                        }
                        else
                        {
                            this.labelBlockScaleDisplayType.Visibility = Visibility.Collapsed;
                        }
                        this.header_labelBlockScaleDisplayType.Visibility = labelBlockScaleDisplayType.Visibility;

                        if (CompactMode == false)
                        {
                            // ClearValue drops the local Hidden value so visibility reverts to
                            // whatever the XAML style or binding gives, rather than forcing
                            // Visible.
                            this.boxMaterialBlockProperties.ClearValue(UIElement.VisibilityProperty);
                        }

                        this.labelBlockLabelSN.Text = mb.MaterialBlockLabelSN;

                        // Reconstructions come from the nesting when one is attached, otherwise
                        // they are looked up from the file path.
                        List<RunCNCConstruction> r = null;
                        if (NestingOfBlockIfExists != null)
                        {
                            r = RunCNCSettings.GetRunCNCConstructions(NestingOfBlockIfExists);
                        }
                        else
                        {
                            r = RunCNCSettings.GetRunCNCConstructions(fname);
                        }
                        if (r != null && r.Count > 0)
                        {
                            // container for all computations in the list
                            RunCNCConstructionAll.Name = ConfigBase.Translation["All"];

                            if (r.Count > 1)
                            {
                                // With several reconstructions, each one is marked as ignored or
                                // not for calculation, based on CNC files already on disc for this
                                // block.
                                RunCNCConstruction.SetIgnoreDuringCalculationByCNCFilesFromDisc(r, this.FileName, MaterialBlock.MaterialBlockID, MaterialBlock.MaterialDescriptor, true, RunCNCProcess.MachineDescriptors);
                            }

                            // The copy is taken before "All" is inserted, so RunCNCConstructions
                            // holds only real entries. Three reconstructions give three entries
                            // here and four items in the combo box, with "All" selected.
                            RunCNCConstructions = new List<RunCNCConstruction>(r);
                            if (r.Count > 1)
                            {
                                // The "All" entry and its selector box appear only with more than
                                // one reconstruction; a single one is selected directly and the
                                // box stays collapsed.
                                r.Insert(0, RunCNCConstructionAll);
                                this.cbRecoSelector.ItemsSource = r;

                                this.cbRecoSelector.SelectedItem = RunCNCConstructionAll;
                                if (CompactMode == false)
                                {
                                    this.boxRecoSelector.Visibility = Visibility.Visible;
                                }
                            }
                            else
                            {
                                this.cbRecoSelector.ItemsSource = r;
                                this.cbRecoSelector.SelectedItem = r[0];
                            }

                            // Removing before adding keeps exactly one subscription, even if this
                            // path runs again.
                            this.cbRecoSelector.SelectionChanged -= cbRecoSelector_SelectionChanged;
                            this.cbRecoSelector.SelectionChanged += cbRecoSelector_SelectionChanged;

                            // HOW IT IS WORKING: this automatically sets the strategies in the stragetygrid

                            // use last computation as initializer strategy
                            UpdateCNCStrategyDescriptorAll(true);
                            // Forced after the strategies were set from the last computation, so
                            // parts without a valid strategy are switched off straight away.
                            DeactivatePartsThatDontHaveValidStrategy(force: true);

                            // Success means the block loaded and at least one reconstruction was
                            // found; a block without reconstructions still returns true, but it
                            // blocks the auto-run.
                            result = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        result = false;
                        DateTimeOfCurrentFile = DateTime.MinValue;
                        // Any load failure resets the control through the empty-name path and
                        // returns false, skipping the machine and strategy refresh below.
                        TryChangeFileName(null, null, null, null);
                        return false;
                    }

                    string visualFN = fname;
                    // The label shows the path relative to the material block library folder, and
                    // the tooltip keeps the full path.
                    ConfigBase.MakePathRelativeTo(ref visualFN, ApplicationSettings.MaterialBlockLibraryDir);
                    this.labelSourceFile.Text = visualFN;
                    this.labelSourceFile.ToolTip = fname;

                    try
                    {
                        var img = MaterialBlockLibraryEntry.CreateThumbnail(true, false, fname, true);
                        this.cncSourceImage.Source = MaterialBlockLibraryEntry.LoadThumbnail(img);
                        // Markers are only updated when the thumbnail loaded, because a thumbnail
                        // exception skips this call.
                        UpdateImageMarkers(true);
                    }
                    catch (Exception ex)
                    {
                        // ignore thumbnail load exception
                    }
                }
            }
            finally
            {
                // Runs on every exit, including the early returns and the reset call from the
                // catch block.
                TryChangeFileNameIsRunning = false;
            }

            // fill machine selection
            UpdateMachines(machineFromManuallySelectedMachineName);
            // If nothing has initialized the machine properties since they were cleared at the
            // start, they are set up from the current machine, and the selection is cleared if
            // that fails.
            if (initializedMachineProperties == false)
            {
                if (ShowMachinePropertiesFromMachineDescriptor() == false)
                {
                    if (cncMachineSelector != null)
                    {
                        cncMachineSelector.SelectedMachine = null;
                    }
                }
            }

            // fill strategies
            if (RunCNCConstructions != null && RunCNCConstructions.Count > 0)
            {
                // The selection handler is called directly with null arguments to fill the
                // strategies for the selected reconstruction.
                cbRecoSelector_SelectionChanged(null, null);
            }
            else
            {
                PopulateStrategies();
            }

            UpdateButtons();
            NotifyPropertyChanged(null);

            // The auto-run request is nullable and one-shot: it is cleared here so later file
            // changes do not run again. OK is clicked only when idle, enabled and not already
            // finished.
            if (TryAutoRunToolPathCalculationIfPossible == true && result == true)
            {
                if ( ApplicationSettings.NestingAllowImportOfExternalPlacementBlankCreationAutoAcceptAutoRunToolPathRunCNCCompactMode)
                {
                    SetCompactMode();
                }
                TryAutoRunToolPathCalculationIfPossible = null;

                if (IsRunning == false && this.buttonOk.IsEnabled == true && FinishedSucessfully == false)
                {
                    if (IsHiddenNestingGUIMode == false)
                    {
                        // In visible mode the click is queued at Input priority so it runs after
                        // the current update has been processed; in hidden mode it runs at once.
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new ThreadStart(() =>
                            {
                                buttonOk_Click(null, null);
                            }));
                    }
                    else
                    {
                        buttonOk_Click(null, null);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Shared pseudo-entry placed first in the reconstruction combo box when several exist; its
        /// name is retranslated on every load.
        /// </summary>
        public RunCNCConstruction RunCNCConstructionAll = new RunCNCConstruction();

        /// <summary>
        /// Maps each reconstruction to the marker drawn for it over the block thumbnail.
        /// </summary>
        public Dictionary<RunCNCConstruction, RunCNCConstructionMarker> _image_markers = new Dictionary<RunCNCConstruction, RunCNCConstructionMarker>();

        private void buttonShowNestingPreview_Click(object sender, RoutedEventArgs e)
        {
            showNestingPreviewAdditionalInfos();
        }

        public bool showNestingPreviewAdditionalInfos()
        {
            // Uses the window that contains this control as the owner.
            return showNestingPreviewAdditionalInfos(Window.GetWindow(this), FileName);
        }

        /// <summary>
        /// Falls back to the main window. It needs both the ".nested.png" sidecar and an attached
        /// nesting, and returns true only when a new preview window was opened.
        /// </summary>
        private bool showNestingPreviewAdditionalInfos(Window parentWindow, string _FileName)
        {
            if (parentWindow == null)
            {
                parentWindow = Application.Current.MainWindow;
            }
            Window owner = parentWindow;
            if (_FileName == null)
            {
                return false;
            }

            if (System.IO.File.Exists(_FileName + ".nested.png") && NestingOfBlockIfExists != null)
            {
                if (owner == null)
                {
                    return false;
                }

                using (new HourGlassHolder())
                {
                    string constTitle = ConfigBase.Translation["NestingQueueEntryViewInfoTitle"];
                    // An open preview window with the same title is reused: activating it returns
                    // false. If activation throws, that window is closed and the search goes on,
                    // so a new one can be opened.
                    foreach (Window window in owner.OwnedWindows)
                    {
                        if (window.Title == constTitle)
                        {
                            try
                            {
                                window.Activate();
                                return false;
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    window.Close();
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }

                    var control = new NestingPreviewViewer(NestingOfBlockIfExists);
                    DentalHelperLib.DentalToolWindow dw = new DentalHelperLib.DentalToolWindow(parentWindow, null, control, constTitle, null, true);
                    dw.SizeToContent = SizeToContent.WidthAndHeight;
                    dw.ShowInTaskbar = false;
                    WindowContent.SetCanWindowContentScroll(dw, true);
                    ControlService.SetUpdateBindableScreenSize(dw, true);
                    Binding binding = new Binding();
                    binding.Path = new PropertyPath(ControlService.ScreenHeightDpiScaledProperty);
                    binding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
                    binding.Converter = new AdditionConverter();
                    // Converter parameter worked out from the system metrics: with a primary
                    // height of 1080, a full primary height of 1040 and a caption of 23,
                    // 1080−1040−23−20 = −3, which is negated to 3.
                    binding.ConverterParameter = ((System.Windows.SystemParameters.PrimaryScreenHeight - System.Windows.SystemParameters.FullPrimaryScreenHeight - System.Windows.SystemParameters.WindowCaptionHeight - 20) * -1);
                    dw.SetBinding(FrameworkElement.MaxHeightProperty, binding);
                    dw.Show();
                }

                return true;
            }

            return false;
        }

        private CNCMachineSelector _cncMachineSelector = new CNCMachineSelector();
        /// <summary>
        /// The setter raises PropertyChanged, so bindings follow a replaced selector.
        /// </summary>
        public CNCMachineSelector cncMachineSelector
        {
            get
            {
                return this._cncMachineSelector;
            }

            set
            {
                this._cncMachineSelector = value;
                NotifyPropertyChanged();
            }
        }

        private bool IsHiddenNestingGUIMode
        {
            get { return _IsHiddenNestingGUIMode; }
        }

        /// <summary>
        /// The default constructor builds the visible, non-hidden variant.
        /// </summary>
        public RunCNCControl() : this(false)
        { }

        /// <summary>
        /// The selector event is hooked before InitializeComponent, but the selector can only be
        /// placed in cncSelectorContainer after InitializeComponent has created that container.
        /// </summary>
        public RunCNCControl(bool IsHiddenNestingGUIMode)
        {
            this._IsHiddenNestingGUIMode = IsHiddenNestingGUIMode;
            CurrentStrategyCollection = new ObservableCollection<CNCStrategyDescriptor>();
            cncMachineSelector.OnCNCMachineSelectorApplyMachine += OnCNCMachineSelectorMachineChanged;
            InitializeComponent();
            this.cncSelectorContainer.Content = cncMachineSelector;

            if (ApplicationSettings.NestingShowCNCButtonsHiddenInGUI || ApplicationSettings.NestingShowCNCButtonsHiddenInGUIEverywhere)
            {
                this.buttonShowCNC.Visibility = Visibility.Collapsed;
                // Removing the button takes it out of the grid layout entirely; its index is kept
                // in buttonShowCNCRemovalId.
                if (this.gridRunButtons.Children.Contains(buttonShowCNC))
                {
                    buttonShowCNCRemovalId = this.gridRunButtons.Children.IndexOf(this.buttonShowCNC);
                    this.gridRunButtons.Children.Remove(this.buttonShowCNC);
                }
            }

            // Remembered strategy parameters come from the user settings file; if the file does
            // not exist yet, a default one is written first.
            if (ApplicationSettings.NestingRememberSaveStrategyParameters)
            {
                if (!System.IO.File.Exists(NestingUserSettings.StorageFullFileName))
                {
                    _NestingUserSettings = new NestingUserSettings();

                    // create empty default file
                    _NestingUserSettings.SerializeToXml();
                }
                else
                {
                    _NestingUserSettings = NestingUserSettings.DeserializeFromXml();
                }
            }
            // The control is its own binding source.
            this.DataContext = this; // data binding
            VisualTreeConfigurator.Walk(this);

            // Turned off before the initial reset, which puts the control into its no-file state;
            // a successful file load switches it back on.
            doNotifyProperties = false;
            this.checkBoxCalculateSimulationfFile.IsChecked = false;

            TryChangeFileName(null, null, null, null);
            UpdateButtons();

            if (ApplicationSettings.NestingRunCNCCompactMode)
            {
                SetCompactMode();
            }
        }

        /// <summary>
        /// Does nothing until the XAML elements exist. Compact mode hides the property box,
        /// rotation image, source label and reconstruction selector, and shows a one-line machine
        /// and file header.
        /// </summary>
        public void SetCompactMode()
        {
            if (boxMaterialBlockProperties != null)
            {
                _CompactMode = true;
                this.boxMaterialBlockProperties.Visibility = Visibility.Collapsed;
                this.canvasImageWithoutMachineRotation.Visibility = Visibility.Collapsed;
                this.labelSourceFile.Visibility = Visibility.Collapsed;

                if (ApplicationSettings.NestingRunCNCCompactModeShowTools == false)
                {
                    this.boxTools.Visibility = Visibility.Collapsed;
                }
                this.boxRecoSelector.Visibility = Visibility.Collapsed;
                sourceFileHeader.Visibility = Visibility.Collapsed;
                if (CurrentMachine != null)
                {
                    // The header needs a current machine; without one it stays collapsed until
                    // UpdateMachineDependendDisplay fills it.
                    sourceFileHeader.Text = ConfigBase.Translation.StringFormat("Nesting.RunCNCCompactHeader", new object[2] { CurrentMachine.MachineNameForDisplay, _FileName });
                    sourceFileHeader.Visibility = Visibility.Visible;
                }

                if (ApplicationSettings.NestingRunCNCCompactModeShowStrategySelector == false)
                {
                    comboboxStrategySelectorDisplayWhenOnlyOneExists.Visibility = Visibility.Collapsed;
                    comboboxStrategySelector.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Only SetCompactMode sets this, and no member here sets it back to false.
        /// </summary>
        public bool CompactMode
        {
            get
            {
                return _CompactMode;
            }
        }

        /// <summary>
        /// Null while no block is loaded.
        /// </summary>
        public String MaterialDescriptor
        {
            get
            {
                if (MaterialBlock != null)
                {
                    return MaterialBlock.MaterialDescriptor;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Null while no block is loaded.
        /// </summary>
        public String MaterialBlockSlotID
        {
            get
            {
                if (MaterialBlock != null)
                {
                    return MaterialBlock.MaterialBlockSlotID;
                }
                else
                {
                    return null;
                }
            }
        }

        private CNCStrategyDescriptor CNCStrategyDescriptorAll = new CNCStrategyDescriptor();

        /// <summary>
        /// Last write time of the loaded file, or MinValue when none is loaded; the unchanged-file
        /// check in TryChangeFileName depends on it.
        /// </summary>
        private DateTime DateTimeOfCurrentFile = DateTime.MinValue;
        private DateTime DateTimeOfTryChangeFileName = DateTime.MinValue;

        /// <summary>
        /// Refreshes the simulation, multipart and advanced panels for the current machine. With no
        /// machine, the advanced panel is hidden and the compact header is cleared.
        /// </summary>
        private void UpdateMachineDependendDisplay()
        {
            cbWaterCoolingUpdateStatusDependingOnStrategy(false);

            // simulation
            if (CurrentMachine != null)
            {
                this.sliderCalculationSimulationFilePrecision.IsEnabled = false;

                if (SimulationFileCalculationPossible == false)
                {
                    this.panelSimulationFile.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.panelSimulationFile.Visibility = Visibility.Visible;
                    if (CurrentMachine.NestingInteropInterface != null)
                    {
                        var precs = CurrentMachine.NestingInteropInterface.SimulationFileGeneratorPrecisions;
                        // With zero or one precision the slider is hidden. With three precisions
                        // it spans 0..2 and starts at the index of the machine's current
                        // precision, and it is visible only while the simulation file box is
                        // checked.
                        if (precs == null || precs.Count <= 1)
                        {
                            this.sliderCalculationSimulationFilePrecision.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            this.sliderCalculationSimulationFilePrecision.Visibility = checkBoxCalculateSimulationfFile.IsChecked.GetValueOrDefault(false) ? Visibility.Visible : Visibility.Collapsed;
                            sliderCalculationSimulationFilePrecision.ConfigureSlider(0, precs.Count - 1, precs.IndexOf(CurrentMachine.NestingInteropInterface.SimulationFileGeneratorPrecision), false);
                            this.sliderCalculationSimulationFilePrecision.IsEnabled = true;
                        }
                    }
                }

                // MultiPart
                if (CurrentMachine != null && CurrentMachine.NestingInteropInterface != null && CurrentMachine.NestingInteropInterface.GetType().Name.Contains("Interop3"))
                {
                    if (ApplicationSettings.NestingInterop3SupportMultiPartConfigurablePerStrategy && CurrentMachine.ToolPathCalculationWithMultipleStrategiesPossible && ApplicationSettings.NestingInterop3SupportMultiPart)
                    {
                        this.cbNestingUseMultiPart.Visibility = Visibility.Visible;
                        // Setting IsChecked here raises the CheckedChanged handler, which writes
                        // the same default back.
                        this.cbNestingUseMultiPart.IsChecked = ApplicationSettings.NestingInterop3SupportMultiPartPerStrategyDefault;
                    }
                    else
                    {
                        this.cbNestingUseMultiPart.Visibility = Visibility.Collapsed;
                    }
                }
                else if (ApplicationSettings.NestingInterop2SupportMultiPartConfigurablePerStrategy && CurrentMachine.ToolPathCalculationWithMultipleStrategiesPossible && ApplicationSettings.NestingInterop2SupportMultiPart)
                {
                    this.cbNestingUseMultiPart.Visibility = Visibility.Visible;
                    this.cbNestingUseMultiPart.IsChecked = ApplicationSettings.NestingInterop2SupportMultiPartPerStrategyDefault;
                }
                else
                {
                    this.cbNestingUseMultiPart.Visibility = Visibility.Collapsed;
                }

                // The advanced panel is shown only if at least one of its two parts is visible.
                if (this.panelSimulationFile.Visibility == Visibility.Visible || this.cbNestingUseMultiPart.Visibility == Visibility.Visible)
                {
                    this.panelAdvanced.Visibility = Visibility.Visible;
                }
                else
                {
                    this.panelAdvanced.Visibility = Visibility.Collapsed;
                }

                if (CompactMode)
                {
                    sourceFileHeader.Text = ConfigBase.Translation.StringFormat("Nesting.RunCNCCompactHeader", new object[2] { CurrentMachine.MachineNameForDisplay, _FileName });
                    sourceFileHeader.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (this.panelAdvanced != null)
                {
                    this.panelAdvanced.Visibility = Visibility.Collapsed;
                }

                if (CompactMode)
                {
                    sourceFileHeader.Text = null;
                    sourceFileHeader.Visibility = Visibility.Collapsed;
                }
            }
        }

        ///////////////////////////////////////////////////////////////////
        // events
        private void cbNestingUseMultiPart_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Ignores events while the checkbox is not yet assigned during XAML loading, hidden,
            // or indeterminate.
            if (cbNestingUseMultiPart == null || this.cbNestingUseMultiPart.Visibility != Visibility.Visible || this.cbNestingUseMultiPart.IsChecked == null)
            {
                return;
            }
            // Both interface defaults get the user's choice, so it carries over whichever interop
            // version the next machine uses.
            ApplicationSettings.NestingInterop2SupportMultiPartPerStrategyDefault = this.cbNestingUseMultiPart.IsChecked.Value;
            ApplicationSettings.NestingInterop3SupportMultiPartPerStrategyDefault = this.cbNestingUseMultiPart.IsChecked.Value;
        }

        private void RunCNCControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Checks the Visibility property rather than IsVisible, so only an explicit
                // collapse disposes the control; any exception from Dispose is swallowed.
                if (Visibility == Visibility.Collapsed)
                {
                    Dispose();
                }
            }
            catch (Exception)
            {
                // fail save
            }
        }

        void PopulateStrategies()
        {
            // Before the combo box exists there is nothing to fill, so the call is a no-op.
            if (this.comboboxStrategySelector == null)
            {
                return;
            }

            // Refills the strategies while keeping the current selection.
            PopulateStrategies(CurrentStrategySelection);
        }
    }
}
