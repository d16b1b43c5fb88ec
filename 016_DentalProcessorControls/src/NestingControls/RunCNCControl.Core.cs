/*
 * Drives the CNC run for one loaded material blank: each reconstruction in RunCNCConstructions
 * carries its own CAM strategy, and a shared "All" descriptor shows the strategy they have in
 * common. Picking a machine triggers a deferred refresh of the strategies. Choices in the strategy
 * selector are copied onto the selected reconstructions, and OK hands the file to production
 * through InvokeProduction. The CAM start and finish events then set IsRunning and
 * FinishedSucessfully, and UpdateButtons turns those flags plus the machine and strategy state
 * into the enabled state of OK and Show CNC. Dispose detaches the event handlers and drops the
 * blank objects.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalNesting;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// The members of RunCNCControl that its other rests use and no file declares.
    /// </summary>
    public partial class RunCNCControl : UserControl, IDisposable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the CNC file of the loaded blank is (re)built or deleted.
        /// </summary>
        public event RunCNCControlChangedCNCFileEventHandler OnChangedCNCFile;

        /// <summary>
        /// Hands a finished CNC file over to production.
        /// </summary>
        public RunCNCControlInvokeProductionDelegate InvokeProduction;

        private bool _IsHiddenNestingGUIMode;
        private bool _CompactMode;
        private bool doNotifyProperties;
        private bool initializedMachineProperties;
        private bool cancelAndCloseRunningFromOutside;
        private bool _ClosingTriggeredByThisTool;
        private bool cbFilterStrategyMaterialsClicked;
        private int buttonShowCNCRemovalId = -1;
        private bool TryChangeFileNameIsRunning;
        private string _FileName;
        private string _FileNameBeforeStampOut;
        private MaterialBlockLibraryEntry _MaterialBlockLibraryEntry;
        private NestingUserSettings _NestingUserSettings;
        private RunCNCProcess _RunCNCProcess;
        private CNCStrategyDescriptor CNCStrategyDescriptorNone = new CNCStrategyDescriptor();

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the null-conditional call does nothing; CallerMemberName fills
            // in the calling member's name when no name is passed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string FileName
        {
            get { return _FileName; }
        }

        public string FileNameBeforeStampOut
        {
            get { return _FileNameBeforeStampOut; }
        }

        public MaterialBlockLibraryEntry MaterialBlockLibraryEntry
        {
            get { return _MaterialBlockLibraryEntry; }
        }

        /// <summary>
        /// These three have private setters and are set to null again in Dispose, so after Dispose
        /// any reader gets null.
        /// </summary>
        public ViewerObject MaterialBlockMetaData { get; private set; }

        public MaterialBlock MaterialBlock { get; private set; }

        public Nesting NestingOfBlockIfExists { get; private set; }

        public MaterialBlockTypeDescriptor MaterialBlockTypeDescriptor
        {
            // Null when no blank is loaded, which FindPossibleStrategies then receives as its
            // material argument.
            get { return MaterialBlock?.MaterialDescriptorInstance; }
        }

        public List<RunCNCConstruction> RunCNCConstructions { get; private set; }

        public ObservableCollection<CNCStrategyDescriptor> CurrentStrategyCollection { get; private set; }

        /// <summary>
        /// The machine picked in the selector.
        /// </summary>
        public MachineDescriptor CurrentMachine
        {
            // Null both when the selector does not exist yet and when it has no machine selected;
            // UpdateButtons and buttonOk_Click treat null as "not ready".
            get { return cncMachineSelector?.SelectedMachine; }
        }

        /// <summary>
        /// The strategy of the selected reconstruction, or the common one for "All".
        /// </summary>
        public CNCStrategyDescriptor CurrentStrategySelection
        {
            get
            {
                RunCNCConstruction rcc = RunCNCConstructionCurrentlySelected;
                // No selection and the "All" entry both fall back to the common descriptor, so the
                // getter never reads a strategy from RunCNCConstructionAll itself.
                if (rcc == null || rcc == RunCNCConstructionAll)
                {
                    return CNCStrategyDescriptorAll;
                }
                return rcc.CNCStrategyDescriptorCurrentlySelectedForCAM;
            }
        }

        public bool SimulationFileCalculationPossible
        {
            // True only if the machine, its interop interface and the precision list are all
            // non-null.
            get { return CurrentMachine?.NestingInteropInterface?.SimulationFileGeneratorPrecisions != null; }
        }

        /// <summary>
        /// Set by the caller before the file is loaded; TryChangeFileName runs the calculation once when it can.
        /// </summary>
        public bool? TryAutoRunToolPathCalculationIfPossible { get; set; }

        public bool RunCNCIsEmbeddedInMainWindow { get; set; }

        public bool IsRunning { get; private set; }

        public bool FinishedSucessfully { get; private set; }

        public Window Window
        {
            // GetWindow returns null when the control is not hosted in a window;
            // buttonCancel_Click relies on that to collapse the control instead.
            get { return Window.GetWindow(this); }
        }

        public void Dispose()
        {
            // Removing a handler that was never added changes nothing, so Dispose also works if OK
            // was never pressed.
            RunCNCProcess.OnCAMStarted -= RunCNCProcess_OnCAMStarted;
            RunCNCProcess.OnCAMFinished -= RunCNCProcess_OnCAMFinished;
            cncMachineSelector.OnCNCMachineSelectorApplyMachine -= OnCNCMachineSelectorMachineChanged;
            ClearImageMarkers();
            // When a nesting is present, the metadata and blank are not disposed here; only the
            // references are cleared below.
            if (NestingOfBlockIfExists == null)
            {
                MaterialBlockMetaData?.Dispose();
                MaterialBlock?.Dispose();
            }
            MaterialBlockMetaData = null;
            MaterialBlock = null;
            NestingOfBlockIfExists = null;
        }

        private void RunCNCProcess_OnCAMStarted(object sender, EventArgs e)
        {
            IsRunning = true;
            // Clearing success on start disables Show CNC until this run finishes.
            FinishedSucessfully = false;
            UpdateButtons();
        }

        private void RunCNCProcess_OnCAMFinished(object sender, EventArgs e)
        {
            IsRunning = false;
            FinishedSucessfully = true;
            // The true flag marks a built file; deleteCNC raises the same event with false.
            OnChangedCNCFile?.Invoke(this, FileName, true);
            UpdateButtons();
        }

        private void OnCNCMachineSelectorMachineChanged(CNCMachineSelector sender, MachineDescriptor desc, ref bool cancel)
        {
            // The machine cannot change while a calculation runs.
            if (IsRunning)
            {
                // Setting cancel through the ref parameter tells the selector to reject the
                // change, so the machine stays fixed during a run.
                cancel = true;
                return;
            }
            // The refresh is queued rather than run inline, so it reads CurrentMachine after this
            // handler has returned and the selector has finished applying the change.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowMachinePropertiesFromMachineDescriptor();
                UpdateMachineDependendDisplay();
                // Passing false keeps every existing strategy and fills in only the
                // reconstructions that have none.
                UpdateCNCStrategyDescriptorAll(false);
                PopulateStrategies();
                UpdateButtons();
            }));
        }

        /// <summary>
        /// Fills the machine dependent parts for the current machine; false when there is no machine.
        /// </summary>
        private bool ShowMachinePropertiesFromMachineDescriptor()
        {
            // Stores whether a machine exists, so callers can skip machine-dependent work when
            // this returns false.
            initializedMachineProperties = CurrentMachine != null;
            UpdateMachineDependendDisplay();
            return initializedMachineProperties;
        }

        private void cbWaterCoolingUpdateStatusDependingOnStrategy(bool notify)
        {
            // With notify false the method does nothing.
            if (notify)
            {
                NotifyPropertyChanged(nameof(CurrentStrategySelection));
            }
        }

        /// <summary>
        /// Sets each reconstruction without a strategy to the first possible one, and "All" to the strategy
        /// the reconstructions share.
        /// </summary>
        private void UpdateCNCStrategyDescriptorAll(bool initialize)
        {
            if (RunCNCConstructions == null)
            {
                return;
            }
            bool filterMaterials = cbFilterStrategyMaterials.IsChecked.GetValueOrDefault(false);
            foreach (RunCNCConstruction rcs in RunCNCConstructions)
            {
                // With initialize false only reconstructions without a strategy are looked at;
                // with true every reconstruction is checked again against the current machine and
                // material.
                if (rcs.CNCStrategyDescriptorCurrentlySelectedForCAM == null || initialize)
                {
                    List<CNCStrategyDescriptor> possible = RunCNCProcess.FindPossibleStrategies(CurrentMachine, MaterialBlockTypeDescriptor, filterMaterials, new List<RunCNCConstruction>() { rcs });
                    // A strategy is replaced only if at least one is possible and the current one
                    // is missing or its name is not in the list. With initialize true, a
                    // reconstruction on strategy "B" whose possible list is ["A","B"] keeps "B";
                    // if the list is ["A"], it gets a clone of "A". If the list is empty, the
                    // reconstruction stays without a strategy.
                    if (possible != null && possible.Count > 0 && (rcs.CNCStrategyDescriptorCurrentlySelectedForCAM == null || possible.FirstOrDefault(s => s.StrategyName == rcs.CNCStrategyDescriptorCurrentlySelectedForCAM.StrategyName) == null))
                    {
                        // The old parameter selections are handed to CloneStrategy, so settings
                        // can carry over to the new strategy.
                        rcs.CNCStrategyDescriptorCurrentlySelectedForCAM = possible[0].CloneStrategy(rcs.CNCStrategyDescriptorCurrentlySelectedForCAM?.StrategyParameterSelections, CurrentMachine, rcs.ProductionStrategyHint);
                    }
                }
            }
            // Distinct also counts null. Names ["A","A"] give "A"; ["A",null] or ["A","B"] give
            // null. An empty list gives a count of 0, so the [0] index on the next line is never
            // reached.
            var names = RunCNCConstructions.Select(r => r.CNCStrategyDescriptorCurrentlySelectedForCAM?.StrategyName).Distinct().ToList();
            CNCStrategyDescriptorAll.StrategyName = names.Count == 1 ? names[0] : null;
            // When all names agree, the first reconstruction's parameters stand for the whole
            // "All" entry.
            CNCStrategyDescriptorAll.StrategyParameterSelections = names.Count == 1 ? RunCNCConstructions[0].CNCStrategyDescriptorCurrentlySelectedForCAM?.StrategyParameterSelections : null;
            UpdateImageMarkers(false);
        }

        /// <summary>
        /// Excludes the reconstructions that have no strategy from the calculation.
        /// </summary>
        private void DeactivatePartsThatDontHaveValidStrategy(bool force)
        {
            if (RunCNCConstructions == null)
            {
                return;
            }
            foreach (RunCNCConstruction rcs in RunCNCConstructions)
            {
                // Only reconstructions without a strategy are changed; those that have one are
                // never re-enabled here.
                if (rcs.CNCStrategyDescriptorCurrentlySelectedForCAM == null && (force || rcs.IgnoreDuringCalculation == false))
                {
                    rcs.IgnoreDuringCalculation = true;
                }
            }
            UpdateImageMarkers(false);
        }

        private void PopulateStrategies(CNCStrategyDescriptor selection)
        {
            // The same collection instance is cleared and refilled rather than replaced, and it is
            // reassigned to the combobox below.
            CurrentStrategyCollection.Clear();
            List<CNCStrategyDescriptor> possible = RunCNCProcess.FindPossibleStrategies(CurrentMachine, MaterialBlockTypeDescriptor, cbFilterStrategyMaterials.IsChecked.GetValueOrDefault(false), RunCNCConstructionsCurrentlySelected);
            if (possible != null)
            {
                foreach (CNCStrategyDescriptor s in possible)
                {
                    CurrentStrategyCollection.Add(s);
                }
            }
            comboboxStrategySelector.ItemsSource = CurrentStrategyCollection;
            // Matching is by StrategyName because the list holds freshly found descriptors, not
            // the instance passed in; no match leaves the selector empty.
            comboboxStrategySelector.SelectedItem = selection == null ? null : CurrentStrategyCollection.FirstOrDefault(s => s.StrategyName == selection.StrategyName);
            UpdateStrategyParameterBox();
        }

        /// <summary>
        /// Gives the strategy shown in the selector to the selected reconstruction, or to all of them for "All".
        /// </summary>
        private void ApplyStrategyToRunCNCConstructionCurrentlySelected()
        {
            CNCStrategyDescriptor strategy = comboboxStrategySelector.SelectedItem as CNCStrategyDescriptor;
            if (strategy == null)
            {
                return;
            }
            // A null selection list makes this a no-op. A reconstruction already on the same
            // strategy name keeps its descriptor and parameters.
            foreach (RunCNCConstruction rcs in RunCNCConstructionsCurrentlySelected ?? new List<RunCNCConstruction>())
            {
                if (rcs.CNCStrategyDescriptorCurrentlySelectedForCAM == null || rcs.CNCStrategyDescriptorCurrentlySelectedForCAM.StrategyName != strategy.StrategyName)
                {
                    rcs.CNCStrategyDescriptorCurrentlySelectedForCAM = strategy.CloneStrategy(rcs.CNCStrategyDescriptorCurrentlySelectedForCAM?.StrategyParameterSelections, CurrentMachine, rcs.ProductionStrategyHint);
                }
            }
            UpdateImageMarkers(false);
        }

        private void cbRecoSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RunCNCConstruction rcc = RunCNCConstructionCurrentlySelected;
            // Null gives the checkbox its indeterminate state, which is shown for "All" or no
            // selection.
            cbRecoEnabled.IsChecked = rcc != null && rcc != RunCNCConstructionAll ? rcc.IgnoreDuringCalculation == false : null;
            cbRecoEnabled.IsEnabled = rcc != null && rcc != RunCNCConstructionAll;
            UpdateImageMarkers(false);
            PopulateStrategies();
            UpdateButtons();
        }

        /// <summary>
        /// OK runs the calculation when a blank with reconstructions and a machine are there.
        /// </summary>
        private void UpdateButtons()
        {
            if (buttonOk == null)
            {
                return;
            }
            // OK needs at least one reconstruction that is both included and has a strategy, a
            // machine, and no run or file change in progress.
            bool anyToCalculate = RunCNCConstructions != null && RunCNCConstructions.Any(r => r.IgnoreDuringCalculation == false && r.CNCStrategyDescriptorCurrentlySelectedForCAM != null);
            buttonOk.IsEnabled = IsRunning == false && TryChangeFileNameIsRunning == false && CurrentMachine != null && anyToCalculate;
            // Show CNC requires a finished run that is not currently running.
            buttonShowCNC.IsEnabled = IsRunning == false && FinishedSucessfully;
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            if (IsRunning || FileName == null || CurrentMachine == null)
            {
                return;
            }
            // The host's CAM process reports start and end; TryChangeFileName detaches these again.
            RunCNCProcess.OnCAMStarted -= RunCNCProcess_OnCAMStarted;
            // Removing before adding keeps exactly one subscription of each handler however often
            // OK is pressed, so one finish raises OnChangedCNCFile only once.
            RunCNCProcess.OnCAMFinished -= RunCNCProcess_OnCAMFinished;
            RunCNCProcess.OnCAMStarted += RunCNCProcess_OnCAMStarted;
            RunCNCProcess.OnCAMFinished += RunCNCProcess_OnCAMFinished;
            string cncFileNameInProductionQueue = null;
            string cncFileNameInProductionQueueCNCInfo = null;
            // Without a production delegate nothing is started, no CAM events follow and IsRunning
            // stays false.
            if (InvokeProduction != null)
            {
                // The blank's existing CNC path may be null when no file exists yet.
                InvokeProduction(this, FileName, MaterialBlock?.CNCFileNameIfExists, CurrentMachine, null, true, out cncFileNameInProductionQueue, out cncFileNameInProductionQueueCNCInfo);
            }
            UpdateButtons();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before Close, so it is already true while the window closes.
            _ClosingTriggeredByThisTool = true;
            Window w = Window;
            if (w != null)
            {
                w.Close();
            }
            else
            {
                // Without a host window the control only hides itself; it is not disposed here.
                Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Deletes the CNC file of the loaded blank.
        /// </summary>
        private void deleteCNC(bool askUser)
        {
            string cnc = MaterialBlock?.CNCFileNameIfExists;
            // A missing path or a file that is not on disk returns early without changing any
            // state or raising the event.
            if (string.IsNullOrEmpty(cnc) || File.Exists(cnc) == false)
            {
                return;
            }
            // The confirmation is shown only when askUser is true; any answer other than Yes
            // aborts.
            if (askUser && SolverenMessageBox.Show(ConfigBase.Translation["Nesting.RunCNCControlDeleteCNC"], "", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }
            // If File.Delete throws, the success flag and event below are skipped.
            File.Delete(cnc);
            // Clearing success disables Show CNC after UpdateButtons runs.
            FinishedSucessfully = false;
            OnChangedCNCFile?.Invoke(this, FileName, false);
            UpdateButtons();
        }
    }
}
