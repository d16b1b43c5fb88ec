/*
 * Builds a list of tooth-number instructions that either renumber teeth segmented in the
 * generator's last run or, when marked for deletion, remove them, and then sends the list to the
 * generator. Adding an entry enables the send button, and deleting the last entry disables it. The
 * add button is enabled only when the generator reports segmented teeth from a last run. Sending
 * first checks the renumbering entries for duplicate sources or destinations, zero numbers and
 * colliding results, then removes teeth and renumbers them in that order while the group box is
 * disabled. Each failed check shows an error notification and records a session event.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DentalConfig;
using DentalData;
using DentalData.Utils;
using DentalGUIHelper;
using DentalServices;
using DentalServices.Application;
using EnumerableExtensions;

namespace DentalProcessorControls.Ortho
{
    internal class SwitchToothNumbersViewModel : NotifyProperty
    {
        private bool _enableAddSwitchToothNumberInstructionButton;
        private bool _enableSendSwitchToothNumberInstructionButton;
        /// <summary>
        /// Supplies the last run's segmented tooth numbers and carries out removal and renumbering.
        /// </summary>
        private readonly OrthoFiposGenerator _generator;

        public SwitchToothNumbersViewModel(OrthoFiposGenerator generator)
        {
            _generator = generator;
        }

        public IReadOnlyList<int> AllToothNumbersFdi => Tooth.AllToothNumbers.ToList();

        /// <summary>
        /// Null when the generator has no last run; RefreshAddSwitchInstructionButton disables
        /// adding in that case.
        /// </summary>
        public IReadOnlyList<int>? MidasSegmentedToothNumbersFdi => _generator.GetSegmentedToothNumbersFromLastRunFdi();

        // Used in For-Each binding in UI
        public IReadOnlyDictionary<int, string> ToothNumbersForDisplayFdiNumberAsKey
            => CreateToothNumberDictionary(AllToothNumbersFdi);

        /// <summary>
        /// Built from the last run's segmented teeth, so it needs such a run to exist.
        /// </summary>
        public IReadOnlyDictionary<int, string> MidasToothNumbersForDisplayFdiNumberAsKey
            => CreateToothNumberDictionary(MidasSegmentedToothNumbersFdi!);

        private ObservableCollection<SwitchToothNumberInstruction> _toothNumberChangeInstructions = [];

        public ObservableCollection<SwitchToothNumberInstruction> ToothNumberChangeInstructions
        {
            get => _toothNumberChangeInstructions;
            set => SetProperty(ref _toothNumberChangeInstructions, value);
        }

        /// <summary>
        /// Starts true and is false only while a send is awaiting the generator.
        /// </summary>
        private bool _enableChangeToothNumberGroupBox = true;

        public bool EnableAddSwitchToothNumberInstructionButton
        {
            get => _enableAddSwitchToothNumberInstructionButton;
            set => SetProperty(ref _enableAddSwitchToothNumberInstructionButton, value);
        }

        public bool EnableSendSwitchToothNumberInstructionButton
        {
            get => _enableSendSwitchToothNumberInstructionButton;
            set => SetProperty(ref _enableSendSwitchToothNumberInstructionButton, value);
        }

        public bool EnableChangeToothNumberGroupBox
        {
            get => _enableChangeToothNumberGroupBox;
            set => SetProperty(ref _enableChangeToothNumberGroupBox, value);
        }

        /// <summary>
        /// Each read creates a new command that can always run.
        /// </summary>
        public RelayCommandAsync SendSwitchToothNumberInstructionCommand
        {
            get
            {
                return new RelayCommandAsync(_ => SendSwitchToothNumberInstructionAsync(), x => true);
            }
        }

        public RelayCommand DeleteSwitchToothNumberInstructionEntryCommand
        {
            get
            {
                return new RelayCommand(DeleteSwitchToothNumberInstructionEntry, x => true);
            }
        }

        public RelayCommand RefreshToothNumberSwitchButtonCommand
        {
            get
            {
                return new RelayCommand(e =>
                {
                    RefreshAddSwitchInstructionButton();
                }
                );
            }
        }

        public RelayCommand AddSwitchToothNumberInstructionCommand
        {
            get
            {
                return new RelayCommand(e =>
                {
                    AddSwitchToothNumberInstruction();
                }
                );
            }
        }

        /// <summary>
        /// Maps each FDI number to its display string. A number that appears twice in the input
        /// makes Dictionary.Add throw.
        /// </summary>
        private IReadOnlyDictionary<int, string> CreateToothNumberDictionary(IReadOnlyList<int> toothNumbersFdi)
        {
            var toothNumbers = new Dictionary<int, string>();
            foreach (var toothNumberFdi in toothNumbersFdi)
            {
                toothNumbers.Add(toothNumberFdi, I18nProvider.GetToothNumberForDisplay(toothNumberFdi));
            }

            return toothNumbers;
        }

        public void RefreshAddSwitchInstructionButton()
        {
            // Enabled exactly when the generator returns a non-null list from its last run.
            EnableAddSwitchToothNumberInstructionButton = (_generator.GetSegmentedToothNumbersFromLastRunFdi() != null);
        }

        /// <summary>
        /// Splits the entries by their deletion mark. For example, entries 11→21 and a marked 18
        /// give one renumbering and one removal.
        /// </summary>
        private async Task SendSwitchToothNumberInstructionAsync()
        {
            var changeInstructionsWithoutDeletionMark = ToothNumberChangeInstructions.Where(instruction => !instruction.IsMarkedForDeletion).ToList();
            var changeInstructionsWithDeletionMark = ToothNumberChangeInstructions.Where(instruction => instruction.IsMarkedForDeletion).ToList();

            // Renumbering checks run only when there is something to renumber, so a list made only
            // of deletions skips them.
            if (changeInstructionsWithoutDeletionMark.Count > 0)
            {
                if (!ValidateDuplicateAssignment(changeInstructionsWithoutDeletionMark)) return;
                if (!ChangeToothNumberInstructionValidation(changeInstructionsWithoutDeletionMark)) return;
            }

            // A deletion entry with source 0 stops the whole send before anything reaches the
            // generator.
            if (changeInstructionsWithDeletionMark.Any(instruction => instruction.SourceToothNumberFdi == 0))
            {
                SolverenNotification.Show(
                    ConfigBase.Translation["Ortho.ToothMismatch.Validation.DeleteTooth.ZeroToothNumber.Message"],
                    ConfigBase.Translation["Ortho.ToothMismatch.Validation.Error.Title"],
                    MessageBoxImage.Error,
                    true);
                ErrorReporting.AddSessionEvent("Delete Instruction contains zero");
                return;
            }

            // The group box stays disabled during both awaits, and the finally block enables it
            // again even if the generator throws.
            EnableChangeToothNumberGroupBox = false;
            try
            {
                // Removal runs before renumbering, and both calls are made even when their list is
                // empty.
                await _generator.RemoveTeeth(changeInstructionsWithDeletionMark.ToHashSet(), default, new ServiceRequestReason("Remove Teeth Request"));
                await _generator.ChangeToothNumbersAsync(changeInstructionsWithoutDeletionMark, default, new ServiceRequestReason("Tooth Number Change Request"));
                // The list is cleared only after both generator calls have completed.
                ToothNumberChangeInstructions.Clear();
            }
            finally
            {
                EnableChangeToothNumberGroupBox = true;
            }
            // Reached only when both calls succeed; an exception skips it and leaves the send
            // button as it was.
            EnableSendSwitchToothNumberInstructionButton = false;
        }

        /// <summary>
        /// Items that are not instructions are ignored. Removing the last entry disables sending.
        /// </summary>
        private void DeleteSwitchToothNumberInstructionEntry(object item)
        {
            if (item is SwitchToothNumberInstruction entry)
            {
                ToothNumberChangeInstructions.Remove(entry);
                if (EnableSendSwitchToothNumberInstructionButton && ToothNumberChangeInstructions.Count == 0)
                {
                    EnableSendSwitchToothNumberInstructionButton = false;
                }
            }
        }

        private void AddSwitchToothNumberInstruction()
        {
            ToothNumberChangeInstructions.Add(new SwitchToothNumberInstruction());
            if (!EnableSendSwitchToothNumberInstructionButton)
            {
                EnableSendSwitchToothNumberInstructionButton = true;
            }
        }

        /// <summary>
        /// Callers pass a non-empty list, and empty input counts as failure. Building the
        /// source-to-destination map depends on ValidateDuplicateAssignment running first, because
        /// ToDictionary throws on duplicate sources. The final numbering is then simulated from the
        /// last run's teeth. With segmented 11, 12 and 13, the entry 11→12 removes 11 and adds 12,
        /// giving 12, 13, 12, so 12 is reported. Swapping 11↔12 gives 13, 11, 12 and passes.
        /// </summary>
        private bool ChangeToothNumberInstructionValidation(IReadOnlyList<SwitchToothNumberInstruction> switchToothNumberInstructions)
        {
            if (switchToothNumberInstructions.IsNullOrEmpty()) return false;

            var toothNumberRemappingTable = switchToothNumberInstructions.ToDictionary(
                switchToothNumberInstruction => switchToothNumberInstruction.SourceToothNumberFdi, switchToothNumberInstruction => switchToothNumberInstruction.DestinationToothNumberFdi);
            if (toothNumberRemappingTable.Any(switchInstruction => switchInstruction.Key == 0 || switchInstruction.Value == 0))
            {
                SolverenNotification.Show(
                    ConfigBase.Translation["Ortho.ToothMismatch.Validation.ZeroToothNumber.Message"],
                    ConfigBase.Translation["Ortho.ToothMismatch.Validation.Error.Title"],
                    MessageBoxImage.Error,
                    true);
                ErrorReporting.AddSessionEvent("Switch Instruction contains zero");

                return false;
            }

            var finalToothMap = MidasSegmentedToothNumbersFdi!.ToList();
            finalToothMap.RemoveAll(toothNumber => toothNumberRemappingTable.Keys.Contains(toothNumber));
            finalToothMap.AddRange(toothNumberRemappingTable.Values);

            var duplicates = finalToothMap.GetDuplicates();
            if (duplicates.Count > 0)
            {
                // Each number is followed by ", ", and the trailing separator is trimmed before
                // formatting.
                string toothNumberCsv = string.Empty;
                duplicates.ForEach(toothNumber => toothNumberCsv += $"{I18nProvider.GetToothNumberForDisplay(toothNumber)}, ");

                var message = ConfigBase.Translation.StringFormat("Ortho.ToothMismatch.Validation.Error.Message", toothNumberCsv.TrimEnd(' ', ','));
                SolverenNotification.Show(
                    message,
                    ConfigBase.Translation["Ortho.ToothMismatch.Validation.Error.Title"],
                    MessageBoxImage.Error,
                    true);

                ErrorReporting.AddSessionEvent("Switch Instruction contains duplicates");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks sources first, then destinations, and shows a separate message for each. A
        /// failure stops the send before any other check.
        /// </summary>
        private bool ValidateDuplicateAssignment(IReadOnlyList<SwitchToothNumberInstruction> toothNumberInstructions)
        {
            var sources = toothNumberInstructions.Select(instruction => instruction.SourceToothNumberFdi).ToList();
            if (sources.GetDuplicates().Count > 0)
            {
                SolverenNotification.Show(
                    ConfigBase.Translation["Ortho.ToothMismatch.Validation.Remote.DuplicateAssignment.Message"],
                    ConfigBase.Translation["Ortho.ToothMismatch.Validation.DuplicateAssignment.Title"],
                    MessageBoxImage.Error,
                    true);
                ErrorReporting.AddSessionEvent("duplicates in source");

                return false;
            }

            var destinations = toothNumberInstructions.Select(instruction => instruction.DestinationToothNumberFdi).ToList();
            if (destinations.GetDuplicates().Count > 0)
            {
                SolverenNotification.Show(
                    ConfigBase.Translation["Ortho.ToothMismatch.Validation.NewToothNumber.DuplicateAssignment.Message"],
                    ConfigBase.Translation["Ortho.ToothMismatch.Validation.DuplicateAssignment.Title"],
                    MessageBoxImage.Error,
                    true);

                ErrorReporting.AddSessionEvent("duplicates in destination");
                return false;
            }

            return true;
        }
    }
}
