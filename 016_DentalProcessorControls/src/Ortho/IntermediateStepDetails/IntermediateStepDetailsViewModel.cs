/*
 * Shows the details of one intermediate step. LoadData passes the step's interdental distances to
 * the child distances view model and per-jaw displacement info to the placement report. It then
 * stores the step and raises notifications for the display properties, which all read the stored
 * step. The export command writes the step's constraints to a semicolon-separated CSV file chosen
 * in a save dialog. Failures are reported through a notification and a session event. Dispose
 * forwards to the distances view model.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DentalGUIHelper;
using DentalConfig;
using DentalServices;
using DentalConfig.Extensions;
using DentalConfig.Utility;
using DentalData;
using DentalProcessorControls.Ortho.Utils;
using DentalHelperLib.Ortho;

namespace DentalProcessorControls.Ortho.IntermediateStepDetails;

public class IntermediateStepDetailsViewModel : NotifyProperty, IDisposable {
    /// <summary>
    /// Read only during export, to get the project folder as the dialog's start folder.
    /// </summary>
    private readonly Func<IJaw> _getJaw;
    
    public ToothPlacementSetupReportViewModel ToothPlacementReport { get; } = new();

    /// <summary>
    /// Null until the first LoadData. The display properties below are written to tolerate that.
    /// </summary>
    private IntermediateStep? _currentlyLoadedStep;

    public IntermediateStepDetailsViewModel(Func<IJaw> getJaw) {
        _getJaw = getJaw;
        InterdentalDistancesViewModel = new InterdentalDistancesViewModel(getJaw);
    }

    public InterdentalDistancesViewModel InterdentalDistancesViewModel { get; }

    /// <summary>
    /// This is false when no step is loaded, when the time is null, or when the time equals
    /// DateTime.MinValue.
    /// </summary>
    public bool HasCreationTime => _currentlyLoadedStep?.CreationTime > DateTime.MinValue;

    /// <summary>
    /// The time is shown in local time using the current culture. With no step, a null argument is
    /// passed to the format.
    /// </summary>
    public string CreationTimeDisplayText => ConfigBase.Translation.StringFormat("Ortho.IntermediateStepDetails.CreationTime", [_currentlyLoadedStep?.CreationTime?.ToLocalTime().ToString(CultureInfo.CurrentCulture)]);


    /// <summary>
    /// True only when a step is loaded and its version string is not null or empty.
    /// </summary>
    public bool HasDaliVersion => _currentlyLoadedStep?.DaliVersion.IsNotNullNorEmpty() == true;

    public string DaliVersionDisplayText => ConfigBase.Translation.StringFormat("Ortho.IntermediateStepDetails.DaliVersion", [_currentlyLoadedStep?.DaliVersion]);

    public string MinStageCountDisplayText => ConfigBase.Translation.StringFormat("Ortho.IntermediateStepDetails.MinStageCount.DisplayText", [_currentlyLoadedStep?.MinStageCount]);

    /// <summary>
    /// The null-conditional count makes this false when there is no step or no constraint list.
    /// </summary>
    public bool HasConstraints => _currentlyLoadedStep?.Constraints?.Count > 0;


    public void LoadData(IntermediateStep intermediateStep) {
        InterdentalDistancesViewModel.LoadData(intermediateStep.InterdentalDistances);
        ToothPlacementReport.LoadData(
            Helper.CreateDisplacementInfo(intermediateStep, JawType.Upper),
            Helper.CreateDisplacementInfo(intermediateStep, JawType.Lower)
        );
        // The step is stored only after both children have loaded. The notifications come after
        // that, so bindings read the new step.
        _currentlyLoadedStep = intermediateStep;
        NotifyPropertyChanged(nameof(CreationTimeDisplayText));
        NotifyPropertyChanged(nameof(HasCreationTime));
        NotifyPropertyChanged(nameof(DaliVersionDisplayText));
        NotifyPropertyChanged(nameof(HasDaliVersion));
        NotifyPropertyChanged(nameof(MinStageCountDisplayText));
        NotifyPropertyChanged("HasMinStageCount");
        NotifyPropertyChanged(nameof(HasConstraints));
    }

    /// <summary>
    /// Each read of this property creates a new command instance.
    /// </summary>
    public RelayCommand ExportConstraintsCommand => new(
        _ => {
            ExportConstraints();
        });

    private void ExportConstraints() {
        // Without constraints, no dialog is shown and nothing is written.
        if (_currentlyLoadedStep?.Constraints == null || _currentlyLoadedStep.Constraints.Count == 0) {
            return;
        }

        string? initialDirectory = _getJaw()?.ProjectDir;
        // RestoreDirectory is requested only when no project folder is known.
        bool restoreDirectory = initialDirectory.IsNullOrEmpty();
        SaveFileDialog saveFileDialog = new() {
            AddExtension = true,
            Filter = "csv files (.csv)|*.csv",
            RestoreDirectory = restoreDirectory,
            InitialDirectory = initialDirectory,
            DefaultExt = "csv"
        };
        // A cancelled dialog ends the export without writing.
        if (!saveFileDialog.ShowDialog()) {
            return;
        }

        string selectedPath = saveFileDialog.FileName;

        // File.CreateText creates the file or overwrites an existing one. The using declaration
        // disposes the writer, which flushes it at the end of the block.
        try {
            using StreamWriter sw = File.CreateText(selectedPath);
            WriteConstraintsCsv(sw, _currentlyLoadedStep.Constraints);
        }
        catch (Exception e) {
            // Any exception from creating or writing the file lands here. The user sees the target
            // path, and the session event records the path, the exception type and the message.
            SolverenNotification.Show(
                ConfigBase.Translation.StringFormat(
                    "Ortho.Constraints.ExportFailedGeneric.NotificationText",
                    [selectedPath]),
                ConfigBase.Translation["Ortho.Constraints.ExportFailedGeneric.NotificationTitle"],
                System.Windows.MessageBoxImage.Error,
                true
            );

            ErrorReporting.AddSessionEvent("Ortho_IntermediateStepDetails_ExportConstraintsFailed" +
                                           $"(selectedPath={selectedPath}," +
                                           $"exceptionType={e.GetType()}," +
                                           $"exceptionMessage={e.Message})");
        }
    }

    /// <summary>
    /// Writes the constraints as the exported CSV text: a separator hint line, the header row and
    /// one row per constraint.
    /// </summary>
    internal static void WriteConstraintsCsv(TextWriter sw, IEnumerable<ConstraintInfo> constraints) {
        // Fix Excel not opening the csv
        sw.WriteLine("sep=;");

        // The header order must match the column order of each row below.
        List<string> headers = [
            ConfigBase.Translation["Ortho.Constraints.ConstraintId.TableHeader"],
            ConfigBase.Translation["Ortho.Constraints.ConstraintName.TableHeader"],
            ConfigBase.Translation["Ortho.Constraints.Value.TableHeader"],
            ConfigBase.Translation["Ortho.Constraints.MinBound.TableHeader"],
            ConfigBase.Translation["Ortho.Constraints.MaxBound.TableHeader"],
            ConfigBase.Translation["Ortho.Constraints.TeethFdi.TableHeader"]
        ];
        sw.WriteLine(string.Join(";", headers));
        foreach (ConstraintInfo constraintInfo in constraints) {
            // Numbers use the current culture, so a decimal separator may be a comma. Columns are
            // split by ";" and the teeth list by ",". For example, a row might read
            // 3;name;0,5;0;1;11,12.
            List<string> line = [
                constraintInfo.ConstraintId.ToString(CultureInfo.CurrentCulture),
                constraintInfo.ConstraintName,
                constraintInfo.Value.ToString(CultureInfo.CurrentCulture),
                constraintInfo.Bounds.Min.ToString(CultureInfo.CurrentCulture),
                constraintInfo.Bounds.Max.ToString(CultureInfo.CurrentCulture),
                string.Join(",", constraintInfo.TeethFdi.Select(tooth => tooth.ToString(CultureInfo.CurrentCulture))),
            ];
            sw.WriteLine(string.Join(";", line));
        }
    }

    /// <summary>
    /// Disposes the child distances view model, which in turn disposes its tooth chart control.
    /// </summary>
    public void Dispose() {
        InterdentalDistancesViewModel?.Dispose();
    }
}
