/*
 * Presents a wizard's final step, where the user chooses Goal or ExpertMode as what happens next.
 * Setting NextStep raises a change notification and refreshes the info text. The constructor makes
 * the control its own data context and selects Goal. On Accept, Goal marks the software to close,
 * suppresses the save-scene prompt and returns true without calling the base Accept. ExpertMode
 * sets abort flags, shows help and then defers to the base Accept.
 */
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls.Ortho
{
    /// <summary>
    /// Interaction logic for OrthoArchiverSelectNextStepProcessorControl.xaml
    /// </summary>
    public partial class OrthoArchiverSelectNextStepProcessorControl : IProcessorControl, INextStepOption
    {
        #region ControlProperty

        private NextStepOption _nextStep;
        public NextStepOption NextStep
        {
            get
            {
                return _nextStep;
            }
            set
            {
                // Assigning the current value again neither raises the notification nor refreshes
                // the text.
                if (_nextStep != value)
                {
                    _nextStep = value;
                    RaisePropertyChanged("NextStep");
                    UpdateInfoText();
                }
            }
        }

        public override string Title
        {
            get
            {
                return ConfigBase.Translation["finished"];
            }
        }

        public override IProcessor Processor
        {
            get { return _processor; }
            set { _processor = (OrthoArchiverSelectNextStepProcessor)value; }
        }

        private DentalProcessors.OrthoArchiverSelectNextStepProcessor _processor;
        #endregion

        #region Constructor
        public OrthoArchiverSelectNextStepProcessorControl()
            : base()
        {

            InitializeComponent();

            this.DataContext = this;
            NextStep = NextStepOption.Goal; //default should be goal
        }
        #endregion

        public void UpdateInfoText()
        {
            switch (NextStep)
            {
                case NextStepOption.Goal:
                    // The translation key depends on StudyModelMode. With it set the key contains
                    // OrthoArchiverSelectNextStepProcessor; otherwise the inserted text is empty
                    // and the key contains OrthoSelectNextStepProcessor.
                    txtInfo.Text = ConfigBase.Translation[string.Format("DentalProcessors.Ortho{0}SelectNextStepProcessor.DoneNextStepInfo",
                        DentalData.Config.ApplicationSettings.StudyModelMode ? "Archiver" : "")];
                    break;

                case NextStepOption.ExpertMode:
                    txtInfo.Text = ConfigBase.Translation["DentalProcessors.OrthoArchiverSelectNextStepProcessor.ExpertNextStepInfo"];
                    break;

                default:
                    // Any other option clears the info text.
                    txtInfo.Text = "";
                    break;
            }
        }

        #region Control actions
        public override void ReattachExistingProcessor(IProcessor processor)
        {
            // The Processor setter casts, so a processor of another type throws
            // InvalidCastException.
            Processor = processor;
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
                // Goal returns here, before the base Accept is called.
                case NextStepOption.Goal: //done
                    CloseSoftwareAfterThisProcessor = true;
                    if (GetJaw() != null) GetJaw().NeedSaveScene = false;
                    DisableSaveScenePrompt = true;
                    return true;

                case NextStepOption.ExpertMode: //expert user
                    // ExpertMode only sets flags and shows help, then continues to the base Accept
                    // like any other option.
                    DefautAcceptOrRejectActionOnClose = false;
                    AbortWizardAfterThisProcessor = true;
                    DentalGUIHelper.SolverenNotification.Show("ExpertModeHelp", "ExpertMode");
                    break;
            }

            if(base.Accept())
            {

                return true;
            }

            return false;
        }

        public override bool Reject()
        {
            return base.Reject();
        }
        #endregion
    }
}
