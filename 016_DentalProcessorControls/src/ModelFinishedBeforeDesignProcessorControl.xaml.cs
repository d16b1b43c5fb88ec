/*
 * Shows the closing step of model creation, where the user picks what happens next (exit, expert
 * mode or designing restorations) and whether the scene is saved. PrepareControlAction chooses a
 * default NextStep from application settings and the jaw's parts, sets the save-scene checkbox,
 * refreshes the info text and then prepares the processor. Setting NextStep raises change
 * notification and rewrites the info text. AcceptAsync first saves the scene when the checkbox is
 * shown and ticked, stops if that save is not allowed to continue, and then sets the host flags
 * that match the chosen step.
 */
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DentalGUIHelper;
using welnodor.Loggers;
using welnodor.Maintenance;

namespace DentalProcessorControls
{
    public partial class ModelFinishedBeforeDesignProcessorControl : IProcessorControl, INextStepOption
    {
        private NextStepOption _nextStep;
                private ModelFinishedBeforeDesignProcessor m_processor;

        private DentalToolWindow listenerWindow;
        public NextStepOption NextStep
        {
            get { return _nextStep; }
            set
            {
                // The equality guard means that assigning the current value neither notifies nor
                // refreshes the text, which is why PrepareControlAction calls UpdateInfoText
                // explicitly.
                if (_nextStep != value)
                {
                    _nextStep = value;
                    RaisePropertyChanged(nameof(NextStep));
                    UpdateInfoText();
                }
            }
        }

        public void UpdateInfoText()
        {
            // The checkbox is shown by default, and only the expert-mode branch hides it.
            cbSaveScene.Visibility = Visibility.Visible;
            switch (NextStep)
            {
                case NextStepOption.Exit:
                    txtInfo.Text = ConfigBase.Translation["DentalProcessors.ModelFinishedBeforeDesignProcessor.DoneNextStepInfo"];
                    break;
                case NextStepOption.ExpertMode:
                    txtInfo.Text = ConfigBase.Translation["DentalProcessors.ModelFinishedBeforeDesignProcessor.ExpertNextStepInfo"];
                    cbSaveScene.Visibility = Visibility.Collapsed;
                    break;
                case NextStepOption.DesignRestorations:
                    txtInfo.Text = ConfigBase.Translation["DentalProcessors.ModelFinishedBeforeDesignProcessor.DesignRestorationsNextStepInfo"];
                    break;
                default:
                    txtInfo.Text = "";
                    break;
            }
            // When the customer has turned off scene writing, the checkbox is forced unchecked and
            // disabled whatever the step is. Otherwise it is re-enabled, but its checked state is
            // left as it was.
            if (DentalBaseDotNet.Viewer.CustomerDisableOutputWritingScenes)
            {
                cbSaveScene.IsChecked = false;
                cbSaveScene.IsEnabled = false;
            }
            else
            {
                cbSaveScene.IsEnabled = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // A null processor marks the control as already disposed, so a second call returns
            // before base.Dispose.
            if (Processor == null)
                return;

            try
            {
                //nothing to dispose
            }
            finally
            {
                // Clearing the processor in finally makes the null check above act as the
                // dispose-once guard.
                Processor = null;
            }
            base.Dispose(disposing);
        }

        public ModelFinishedBeforeDesignProcessorControl()
        {
            InitializeComponent();
            DataContext = this;

            // Sets the starting step before any processor is attached; PrepareControlAction later
            // overrides it.
            NextStep = NextStepOption.Exit;
        }

        public override string Title
        {
            get
            {
                return ConfigBase.Translation["DentalProcessors.ModelFinishedBeforeDesignProcessor.Title"];
            }
        }

        public override IProcessor Processor
        {
            get
            {
                return m_processor;
            }

            set
            {
                m_processor = (ModelFinishedBeforeDesignProcessor)value;
            }
        }

        public override void ReattachExistingProcessor(IProcessor processor)
        {
            base.ReattachExistingProcessor(processor);
            // The setter casts again, so a processor of another type throws here even after the
            // base call has run.
            Processor = (ModelFinishedBeforeDesignProcessor)processor;
            PrepareControlAction();
        }

        public override void PrepareControlAction()
        {
            VisualTreeConfigurator.Walk(this);

            // Checks run in order and the first match wins. Example: with AutoRun off,
            // exit-by-default off, design-by-default on, and a jaw that holds two merged
            // non-abutment parts, the result is ExpertMode.
            if (Config.ApplicationSettings.AutoRun)
                NextStep = NextStepOption.DesignRestorations;
            else if (Config.ApplicationSettings.ModelCreatorModeFinishedExitByDefault)
                NextStep = NextStepOption.Exit;
            else if (!Config.ApplicationSettings.ModelCreatorModeFinishedDesignRestorationsByDefault)
            {
                //In this case, we want to start in Expert mode after this procedure
                NextStep = NextStepOption.ExpertMode;
            }
            else if (GetJaw().AllPartsOfTypes(ToothPartTypeCollection.MergedPartsExcludingAbutments).Count > 0)
            {
                //In this case we want to avoid a remodeling of abutments so we open the expert mode after this procedure
                NextStep = NextStepOption.ExpertMode;
            }
            else
            {
                //Open design process after this procedure
                NextStep = NextStepOption.DesignRestorations;
            }

            // Saving is ticked by default unless the customer flag forbids scene writing.
            cbSaveScene.IsChecked = true;
            if (DentalBaseDotNet.Viewer.CustomerDisableOutputWritingScenes)
            {
                cbSaveScene.IsChecked = false;
            }

            UpdateInfoText();

            // The processor is prepared last, after the step and checkbox state are settled.
            m_processor.PrepareAction();
        }

        public override async Task<bool> AcceptAsync()
        {
            var saveRes = await AutoSaveScene();
            // A null result means no save was attempted (checkbox hidden or unticked, or no CAD
            // window or jaw) and is treated as a success. Only an explicit false stops the accept.
            if (!(saveRes ?? true))
                return false;

            // A visible checkbox means the user has already decided about saving, so the later
            // save prompt is turned off.
            if (cbSaveScene.Visibility == Visibility.Visible)
                DisableSaveScenePrompt = true;

            switch (NextStep)
            {
                case NextStepOption.Exit:
                    CloseSoftwareAfterThisProcessor = true;
                    break;
                case NextStepOption.ExpertMode:
                    SolverenAppInfo.StatisticsLogUsage("ModelFinishedBeforeDesignProcessorControl.ModelOnly");
                    // Expert mode turns off the default accept or reject on close and aborts the
                    // wizard after this processor, then shows the expert-mode help notification.
                    DefautAcceptOrRejectActionOnClose = false;
                    AbortWizardAfterThisProcessor = true;
                    SolverenNotification.Show("ExpertModeHelp", "ExpertMode");
                    break;
                case NextStepOption.DesignRestorations:
                    SolverenAppInfo.StatisticsLogUsage("ModelFinishedBeforeDesignProcessorControl.All");
                    // Before the design step, the model-builder helper parts and result parts are
                    // hidden.
                    foreach (ToothPart part in GetJaw().AllPartsOfTypes(ToothPartTypeCollection.ModelBuilderHelperParts.Join(ToothPartTypeCollection.ModelBuilderResults)))
                    {
                        part.Visible = false;
                    }
                    break;
                default:
                    // Any unhandled step value refuses the accept.
                    return false;
            }


            return true;
        }

        public override bool DisableSaveScenePrompt
        {
            get
            {
                // The getter also reports true whenever a processor is set and the checkbox is
                // visible, so the protected setter only affects the base flag.
                if (base.DisableSaveScenePrompt)
                    return true;
                if (m_processor != null &&
                    cbSaveScene != null &&
                    cbSaveScene.Visibility == Visibility.Visible)
                    return true;
                return false;
            }

            protected set
            {
                base.DisableSaveScenePrompt = value;
            }
        }

        private async Task<bool?> AutoSaveScene()
        {
            // Returns null when no save is due, true when the save result allows continuing, and
            // false otherwise.
            if (cbSaveScene.Visibility == Visibility.Visible && cbSaveScene.IsChecked == true)
            {
                var cadWindow = DentalCADWindow as DentalCADWindow;
                if (cadWindow == null)
                    return null;

                var jaw = GetJaw();
                if (jaw == null)
                    return null;

                SaveSceneResult saveSceneResult;
                if (AvoidUsingAwait)
                {
                    //Here blocking methods are needed because of the different threads in masterplugin
                    //Workflow is: model (thread 1) = widget (thread 2) > xdi file (thread 1) > xdi_read file (thread 2) > blocking methods
                    var result = cadWindow.SaveSceneToProjectDir(false);
                    saveSceneResult = result.Key;
                }
                else
                {
                    var result = await cadWindow.SaveSceneToProjectDirAsync(false);
                    saveSceneResult = result.Key;
                }

                // Any result that allows continuing turns off the prompt and tells the processor
                // not to set the jaw's need-save flag after accept. Only an actual SavedScene also
                // clears jaw.NeedSaveScene.
                if (SaveSceneResultIsOkConverter.AllowContinue(saveSceneResult))
                {
                    if (saveSceneResult == SaveSceneResult.SavedScene)
                        jaw.NeedSaveScene = false;
                    DisableSaveScenePrompt = true;
                    if (m_processor != null)
                        m_processor.SetJawNeedSaveSceneFlagAfterAccept = false;

                    return true;
                }
                return false;
            }

            return null;
        }

        /// <summary>
        /// Undoes the processor's action without saving or disposing, unlike the accept path.
        /// </summary>
        public override bool Reject()
        {
            m_processor.UndoAction();
            return true;
        }
    }
}
