/*
 * Offers a choice of what follows the ortho archiver step and applies it on Accept. NextStep
 * raises a property change and refreshes the info text whenever its value actually changes. The
 * constructor binds the control to itself and selects Operator. For Operator, Accept closes the
 * software after this processor, suppresses the save-scene prompt and returns true without calling
 * base.Accept. For Expert, it aborts the wizard, shows a help notification and then returns the
 * result of base.Accept.
 */
using DentalConfig;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls.Ortho
{
    /// <summary>
    /// Interaction logic for OrthoArchiverSelectNextStepProcessorControl.xaml
    /// </summary>
    public partial class OrthoArchiverSelectNextStepProcessorControl : IProcessorControl, INextStepOption
    {
        private NextStepOption _nextStep;

        public NextStepOption NextStep
        {
            get
            {
                return _nextStep;
            }
            set
            {
                // Assigning the current value does nothing: no notification and no text update.
                if(this._nextStep != value)
                {
                    this._nextStep = value;
                    this.RaisePropertyChanged(nameof(NextStep));
                    UpdateInfoText();
                }
            }
        }

        OrthoArchiverSelectNextStepProcessor _processor;
        public override IProcessor Processor
        {
            get
            {
                return _processor;
            }
            set
            {
                _processor = (OrthoArchiverSelectNextStepProcessor)value;
            }
        }

        public OrthoArchiverSelectNextStepProcessorControl()
        {
            InitializeComponent();
            this.DataContext = this;
            this.NextStep = NextStepOption.Operator;
        }

        public void UpdateInfoText()
        {
            switch (NextStep)
            {
                case NextStepOption.Operator:
                    {
                        // The translation key includes "Archiver" only in study model mode.
                        txtInfo.Text = ConfigBase.Translation[$"DentalProcessors.Ortho{(ApplicationSettings.StudyModelMode ? "Archiver":"")}SelectNextStepProcessor.DoneNextStepInfo"];
                        break;
                    }
                case NextStepOption.Expert:
                    {
                        txtInfo.Text = ConfigBase.Translation[$"DentalProcessors.OrthoArchiverSelectNextStepProcessor.ExpertNextStepInfo"];
                        break;
                    }
                default:
                    {
                        // Any other option clears the info text.
                        txtInfo.Text = "";
                        break;
                    }
            }
        }

        public override void ReattachExistingProcessor(IProcessor processor)
        {
            // The processor is assigned and prepared before the base reattach runs.
            this.Processor = processor;
            PrepareControlAction();
            base.ReattachExistingProcessor(processor);
        }

        public override void PrepareControlAction()
        {
            base.PrepareControlAction();
        }

        public override bool Accept()
        {
            switch (NextStep)
            {
                case NextStepOption.Operator:
                    this.CloseSoftwareAfterThisProcessor = true;

                    //prevent save scene prompt
                    if (GetJaw() != null)
                        GetJaw().NeedSaveScene = false;
                    this.DisableSaveScenePrompt = true;

                    return true;
                case NextStepOption.Expert:

                    // For Expert, the default accept or reject action on close is turned off and
                    // the wizard is aborted after this processor.
                    DefautAcceptOrRejectActionOnClose = false;

                    AbortWizardAfterThisProcessor = true;
                    var win = System.Windows.Application.Current.MainWindow as DentalCADWindow;
                    if (win != null)
                    {
                        win.ShowExpertModeHelpNotification();
                    }
                    break;
            }

            // Only options other than Operator reach this point, and they take base.Accept's
            // result.
            if (base.Accept())
            {
                return true;
            }

            return false;
        }

        public override bool Reject()
        {
            return base.Reject();
        }
    }
}
