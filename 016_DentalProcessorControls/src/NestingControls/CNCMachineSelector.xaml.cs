namespace DentalProcessorControls.NestingControls
{
    using DentalNesting;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Lets the user pick the milling machine; a picked machine is applied after the
    /// OnCNCMachineSelectorApplyMachine handlers, which may cancel it.
    /// </summary>
    public partial class CNCMachineSelector : UserControl, INotifyPropertyChanged
    {
        public event OnCNCMachineSelectorApplyMachineEventHandler OnCNCMachineSelectorApplyMachine;

        public event PropertyChangedEventHandler PropertyChanged;

        private MachineDescriptor _selectedMachine;
        private MachineDescriptor _machineDescriptorsDisplayOnlyThis;
        private MachineDescriptor _machineDescriptorsDisplayOnlyCompatibleTo;
        private bool _showApplyButton = true;
        private bool _updatingComboBox;

        public CNCMachineSelector()
        {
            InitializeComponent();
            UpdateMachineDescriptorsForDisplay();
        }

        /// <summary>
        /// The machines offered: those with tool path calculation possible and unlocked,
        /// or only MachineDescriptorsDisplayOnlyThis when that is set.
        /// </summary>
        public List<MachineDescriptor> MachineDescriptorsForDisplay { get; private set; }

        public MachineDescriptor MachineDescriptorsDisplayOnlyThis
        {
            get { return _machineDescriptorsDisplayOnlyThis; }
            set
            {
                _machineDescriptorsDisplayOnlyThis = value;
                UpdateMachineDescriptorsForDisplay();
            }
        }

        /// <summary>
        /// When set, only the machines compatible to this one are offered.
        /// </summary>
        public MachineDescriptor MachineDescriptorsDisplayOnlyCompatibleTo
        {
            get { return _machineDescriptorsDisplayOnlyCompatibleTo; }
            set
            {
                _machineDescriptorsDisplayOnlyCompatibleTo = value;
                UpdateMachineDescriptorsForDisplay();
            }
        }

        public bool ShowApplyButton
        {
            get { return _showApplyButton; }
            set
            {
                _showApplyButton = value;
                buttonApply.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Setting it applies the machine (with events); a handler may cancel it.
        /// </summary>
        public MachineDescriptor SelectedMachine
        {
            get { return _selectedMachine; }
            set { ApplyMachine(value); }
        }

        private void ApplyMachine(MachineDescriptor desc)
        {
            if (desc != _selectedMachine)
            {
                bool cancel = false;
                OnCNCMachineSelectorApplyMachine?.Invoke(this, desc, ref cancel);
                if (!cancel)
                {
                    _selectedMachine = desc;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedMachine)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsConfigureToolsButtonEnabled)));
                }
            }
            ShowSelectedMachine();
        }

        private void UpdateMachineDescriptorsForDisplay()
        {
            MachineDescriptorsForDisplay = _machineDescriptorsDisplayOnlyThis != null
                ? new List<MachineDescriptor> { _machineDescriptorsDisplayOnlyThis }
                : RunCNCProcess.MachineDescriptorsWithToolPathCalculationPossibleAndUnlocked.Where(m => _machineDescriptorsDisplayOnlyCompatibleTo == null || m.IsCompatibleTo(_machineDescriptorsDisplayOnlyCompatibleTo)).ToList();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MachineDescriptorsForDisplay)));
            _updatingComboBox = true;
            comboBoxMachines.ItemsSource = MachineDescriptorsForDisplay;
            _updatingComboBox = false;
            ShowSelectedMachine();
        }

        private void ShowSelectedMachine()
        {
            _updatingComboBox = true;
            comboBoxMachines.SelectedItem = _selectedMachine;
            _updatingComboBox = false;
        }

        private void comboBoxMachines_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Without an apply button a picked machine is applied at once.
            if (!_updatingComboBox && !_showApplyButton)
                ApplyMachine(comboBoxMachines.SelectedItem as MachineDescriptor);
        }

        /// <summary>
        /// The machine tools can be configured once a machine is picked.
        /// </summary>
        public bool IsConfigureToolsButtonEnabled => _selectedMachine != null;

        public bool ShowConfigureToolsButton { get; set; } = true;

        // The machine tool configuration dialog is the host's and in no file.
        public void buttonConfigureMachineTools_Click(object sender, RoutedEventArgs e)
        {
        }

        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            ApplyMachine(comboBoxMachines.SelectedItem as MachineDescriptor);
        }
    }
}
