using System;
using System.Windows;
using System.Windows.Controls;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls.ImplantPlanning
{
    /// <summary>
    /// The manual alignment of the selected registration object (moved freely in the scene), with its undo
    /// and redo buttons.
    /// </summary>
    public partial class RegisterDicomProcessorBaseManualAlignmentControl : UserControl, IDisposable
    {
        public RegisterDicomProcessorBaseManualAlignmentControl()
        {
            InitializeComponent();
        }

        public IProcessorControl ProcessorControl { get; set; }

        private RegisterDicomProcessorBase Processor => ProcessorControl?.Processor as RegisterDicomProcessorBase;

        /// <summary>Asks whether the manual alignment may be rejected; true when the user agrees.</summary>
        public bool AskToRejectManualRegistration()
        {
            return SolverenMessageBox.Show(
                ConfigBase.Translation["RegisterDicomProcessorBaseManualAlignmentControl.RejectManualRegistration"],
                ConfigBase.Translation["RegisterDicomProcessorBaseManualAlignmentControl.RejectManualRegistration.Title"],
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Puts the selected registration object back where it stood before the manual alignment and drops
        /// its undo/redo history.
        /// </summary>
        public void UndoManualRegistrationOfSelectedRegistrationObject(Jaw jaw, Scene scene, DicomRegistrationInformation regInfo, DicomScan dicomObject)
        {
            if (Processor == null || jaw == null || scene == null || regInfo == null || Processor.SelectedRegistrationToothPart == null || dicomObject == null)
                return;

            UndoRedoControl.UndoRedoControlInformation?.RemovePart(Processor.SelectedRegistrationToothPart);
            Processor.SelectedRegistrationToothPart.MatrixToWorld = Processor.MatrixToWorldOfSelectedRegistrationObjectBeforeManualAlignment;
            Processor.IsRegistrationInfluencedManuallySinceProcessorStart = false;
            UndoRedoControl.EnableOrDisableButtonsDependingOnAvailableBackups();
        }

        public void Dispose()
        {
            UndoRedoControl.Dispose();
        }
    }
}
