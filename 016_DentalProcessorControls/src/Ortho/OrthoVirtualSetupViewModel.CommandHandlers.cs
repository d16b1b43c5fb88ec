using DentalBaseDotNet;
using DentalConfig.Extensions;
using DentalData;
using DentalHelperLib;
using DentalHelperLib.Ortho;
using DentalProcessors;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace DentalProcessorControls.Ortho
{
    internal partial class OrthoVirtualSetupViewModel : ProcessorViewModelBase<OrthoVirtualSetupProcessor>
    {
        private bool CanWriteJsonPathExports(object a)
        {
            // Enabled only when a jaw exists and it carries a non-empty patient id for the ortho
            // backend.
            var jaw = GetJaw();
            if (jaw == null) return false;
            return jaw.PatientIdForSolverenOrthoBackend.IsNotNullNorEmpty();
        }
        private Task addImportPlanFileFromJsonFileOrProjectDirectoryAuto(object a)
        {
            return QueryToothAlignmentFromFile();
        }

        /// <summary>
        /// Creates a file selection dialog using the specified filter string and outputs the selected file path
        /// if a file is chosen.
        /// </summary>
        /// <param name="filterString">The filter string that defines file types available for selection in the dialog.</param>
        /// <param name="filePicked">When the method returns, contains the path of the file selected by the user, or null if no file was selected.</param>
        /// <param name="projectDirectory">The initial directory for file selection; if empty, the last used directory is restored.</param>
        /// <returns>true if the user selects a file; otherwise, false.</returns>
        private static bool OpenFilePickerDialog(string filterString, out string filePicked, string projectDirectory)
        {
            // Create the file dialog
            System.Windows.Forms.OpenFileDialog openFileDialog;
            // A project directory sets the starting folder. Otherwise RestoreDirectory puts back
            // the process's current directory after the dialog closes.
            if (!string.IsNullOrEmpty(projectDirectory))
            {
                openFileDialog = new System.Windows.Forms.OpenFileDialog()
                {
                    CheckFileExists = true,
                    InitialDirectory = projectDirectory,
                    Filter = filterString
                };
            }
            else
            {
                openFileDialog = new System.Windows.Forms.OpenFileDialog()
                {
                    CheckFileExists = true,
                    RestoreDirectory = true,
                    Filter = filterString
                };
            }

            // The using block disposes the dialog on both the cancel and the success return.
            using (System.Windows.Forms.OpenFileDialog dlg = openFileDialog)
            {
                // When there is no application or main window, owner is null and the dialog opens
                // without an owner.
                var owner = Application.Current?.MainWindow as System.Windows.Forms.IWin32Window;
                if (dlg.ShowDialog(owner) != System.Windows.Forms.DialogResult.OK)
                {
                    // An out parameter must be assigned on every path, so a cancel yields null
                    // alongside false.
                    filePicked = null;
                    return false;
                }

                filePicked = dlg.FileName;
                return true;
            }
        }

        private bool CanComputeVirtualToothSetupInputToothCandidatesCommand(Tooth t)
        {
            // A tooth qualifies only if a reduced restorative target part can be resolved for the
            // part the processor would modify.
            if (DataManager.GetOrthoReducedToothTargetRestorativePart(t, m_processor.GetPartToModify(t), null) != null)
                return true;
            else
                return false;
        }
        private bool CanRegisterUnknownSetupsToViewerObjectCommand(ViewerObject x)
        {
            // Only tooth parts already in the processor's modify list can be registered.
            return x != null && x is ToothPart && m_processor.GetAllPartsToModify(false).Contains(x);
        }

        private void addOrthoSetupResetToInitialPositionCommand(object a)
        {
            OrthoSetupResetToInitialPosition();
        }

        private void addDeleteLastStepCommand(object a)
        {
            RemoveStep();
        }
        private async Task addConvertToRestorationCommandAsync(object a)
        {
            await ConvertToRestoration();
        }
        private async Task addRegisterOrthoPlanToPreparationToothModelCommandAsync(object a)
        {
            await RegisterOrthoPlanToMesh();
        }

        private Task addCopyPatientIdToClipboardCommandAsync(object a)
        {
            return CopyPatientIdToClipboard();
        }

        private bool CanWriteJsonPathExports2(object x)
        {
            // Same availability rule as CanWriteJsonPathExports.
            var jaw = GetJaw();
            if (jaw == null) return false;
            return jaw.PatientIdForSolverenOrthoBackend.IsNotNullNorEmpty();
        }
        private async Task addAddStep_Async(object a)
        {
            // False marks a regular step. The initial-setup command passes true.
            await AddStepFromFiposGenerator(false);
        }

        private async Task addAddStepInitialSetup_Async(object a)
        {
            await AddStepFromFiposGenerator(true);
        }

        private async Task addSubmitRestorativesCommandAsync(object a)
        {
            await SubmitRestoratives(false);

        }
    }
}
