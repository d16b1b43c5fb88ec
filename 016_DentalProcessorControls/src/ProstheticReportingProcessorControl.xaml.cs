/*
 * The code-behind of a processor control that builds a report for the teeth of the current jaw.
 * PrepareControlAction adds production blank teeth to the processor, prepares it, saves visibility
 * and sets up an async helper, so the report button runs as a cancellable background operation.
 * Clicking the button gathers content images from the processor and passes them, with the jaw, to
 * a report helper. Accept finalizes the processor and restores visibility, while Reject only
 * restores visibility.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls
{
    public partial class ProstheticReportingProcessorControl : IProcessorControl
    {
        private ProstheticReportingProcessor m_processor;

        public override DentalHelperLib.IProcessor Processor
        {
            get
            {
                return m_processor;
            }
            set
            {
                m_processor = (ProstheticReportingProcessor)value;
            }
        }

        private bool CreateMultiplePageReport
        {
            get
            {
                // Both unchecked and indeterminate (null) mean a single-page report.
                return SaveWithImages.IsChecked.GetValueOrDefault(defaultValue: false);
            }
        }

        public ProstheticReportingProcessorControl()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                base.Dispose(disposing);
            }
            finally
            {
                // The processor is cleared in finally, so it is dropped even if the base dispose
                // throws. After that, Accept throws and Reject returns early.
                m_processor = null;
            }
        }

        public override void PrepareControlAction()
        {
            // This returns quietly when no processor is attached.
            if (m_processor == null)
                return;

            // An empty applicable-tooth set throws only when a debugger is attached; otherwise
            // preparation continues.
            if (m_processor.ApplicableTeeth.Count < 1 && System.Diagnostics.Debugger.IsAttached)
                throw new Exception("ImplantPlanningInfoGenerationProcessor.PrepareControlAction() called, but applicable teeth count < 1");

            var jaw = GetJaw();
            foreach (var tooth in jaw.Teeth)
            {
                // For example, a production blank tooth that is not yet applicable is offered to
                // the processor, while teeth with other reconstruction types are skipped.
                if (tooth.ReconstructionType == ReconstructionType.ProductionBlank && !m_processor.ApplicableTeeth.Contains(tooth))
                {
                    m_processor.AddPossiblyApplicableTooth(tooth);
                }
            }
            m_processor.PrepareAction();

            // Visibility is saved after the processor is prepared and before the base preparation
            // runs.
            SaveVisibilityFlags();

            base.PrepareControlAction();

            // The helper is bound to the jaw's dispatcher. While a report runs, the create button
            // is replaced by the helper control, cancelling goes through async/await and jaw
            // movement is blocked.
            AsyncAwaitHelper = new DentalHelperLib.AsyncAwaitHelper(jaw.Dispatcher);
            ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = createReportButton;
            ProcessorAsyncSettings.EnableCancel = true;
            ProcessorAsyncSettings.EnableJawMovement = false;
            ProcessorAsyncSettings.CancelButtonUsesAsyncAwait = true;

            InitializeAsyncHelper();
        }

        public override void ReattachExistingProcessor(IProcessor processor)
        {
            base.ReattachExistingProcessor(processor);

            PrepareControlAction();
        }

        public override bool Accept()
        {
            if (m_processor == null)
                throw new Exception("Tried to accept " + "ImplantPlanningInfoGenerationProcessor" + ", but processor was null.");

            // If the base declines, nothing is finalized, visibility is left as it is, and false
            // is returned.
            var ok = base.Accept();
            if (ok)
            {
                m_processor.FinalizeAction();

                RestoreVisibilityFlags();
                return true;
            }
            return false;
        }

        public override bool Reject()
        {
            if (m_processor == null)
                return true;

            // No UndoAction is called here; rejecting only restores the saved visibility.
            RestoreVisibilityFlags();
            return true;
        }

        private async Task CreateReport()
        {
            // A UserBreakException is swallowed without a message, while any other exception is
            // shown to the user.
            try
            {
                // Continuing on the captured context keeps the following steps on the UI thread.
                // The checkbox decides whether the processor prepares content for a multi-page
                // report.
                var images = await AsyncAwaitHelper.callFuncAsyncMultiple(m_processor.PrepareContentCalls(CreateMultiplePageReport)).ConfigureAwait(continueOnCapturedContext: true);

                var reportTask = DentalHelperLib.ProstheticReportingHelper.CreateReport(GetJaw(),
                                                                         images,
                                                                         CreateMultiplePageReport,
                                                                         AsyncAwaitHelper);

                await AsyncAwaitHelper.AddExternalTaskAndAwait(reportTask);
            }
            catch (UserBreakException)
            {
                // Ignore
            }
            catch (Exception ex)
            {
                // The message is the translated prefix, two spaces, then the exception text, and
                // the report is not retried.
                SolverenMessageBox.Show(ConfigBase.Translation["ProstheticReportingProcessor.ProstheticReportError"] + "  " + ex.Message, ConfigBase.Translation["ProstheticReportingProcessor.ProstheticReport"], MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void createReportButton_Click(object sender, RoutedEventArgs e)
        {
            // CreateReport catches every exception itself, so none escapes this async void
            // handler.
            await CreateReport().ConfigureAwait(continueOnCapturedContext: true);
        }
    }
}
