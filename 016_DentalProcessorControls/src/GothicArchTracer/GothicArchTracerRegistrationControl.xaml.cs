/*
 * Drives the registration step of a wizard for a GothicArchTracerRegistrationProcessor.
 * PrepareControlAction sets up undo/redo tracking, saves the scene's display flags, applies each
 * affected part's transformation to its mesh, marks the processor as registered when a part
 * already carries this processor and is registered, then builds the view model. Accept and Reject
 * both restore the saved flags. Before finalizing, Accept lets the user skip, mark the scans as
 * aligned, or cancel when no registration happened. The wizard's Next label reads as a skip key
 * whenever the manual registration expander is disabled.
 */
using DentalConfig;
using DentalConfig.Services.UI;
using DentalConfig.TypeExtensions;
using DentalData;
using DentalData.Config;
using DentalHelperLib;
using DentalProcessorControls.GothicArchTracer.ViewModels;
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls.GothicArchTracer
{
    /// <summary>
    /// Interaction logic for GothicArchTracerRegistrationControl.xaml
    /// </summary>
    public partial class GothicArchTracerRegistrationControl : IProcessorControl
    {
        #region Data

        /// <summary>
        /// Replaced on every PrepareControlAction and disposed in Dispose; its success event is
        /// relayed to the view model.
        /// </summary>
        UndoRedoControlInformation m_UndoRedoControlInformation;
        IProcessor m_processor;

        #endregion
        #region Setter

        /// <summary>
        /// Internal setters let code in the same assembly swap these defaults, the shared
        /// translation table and a Windows messaging service.
        /// </summary>
        internal ITranslationProvider TranslationProvider { get; set; } = ConfigBase.Translation;
        internal IUIMessagingService UIMessagingService { get; set; } = new UIWindowsMessagingService();

        #endregion
        #region Init and Dispose

        public GothicArchTracerRegistrationControl()
        {
            this.InitializeComponent();
            this.Loaded += GothicArchTracerRegistrationControl_Loaded;
        }

        /// <summary>
        /// The view model is unloaded before the undo/redo objects are disposed and before the base
        /// class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            //Unloads the ViewModel
            (this.DataContext as GothicArchTracerRegistrationViewModel)?.Unload();

            undoRedoControlFreeform?.Dispose();
            if (m_UndoRedoControlInformation != null)
            {
                m_UndoRedoControlInformation.Dispose();
                m_UndoRedoControlInformation = null;
            }

            base.Dispose(disposing);
        }

        #endregion
        #region IProcessorControl Implementation

        public override IProcessor Processor
        {
            get { return m_processor; }
            set { m_processor = value; }
        }
        public override string Title
        {
            get
            {
                // The special title is used only when this processor type is active, the jaw has
                // teeth, and the tracer ID found on those teeth equals the configured IV ID; every
                // other case falls back to the base title.
                if (m_processor is GothicArchTracerRegistrationProcessor)
                {
                     if (this.GetJaw()?.Teeth != null && ProstheticBiteTemplateChecks.GetGothicArchTracerID(GetJaw().Teeth).Equals(ApplicationSettings.GothicArchTracerIDIV))
                    {
                        return TranslationProvider["DentalProcessors.IVGothicArchTracerRegistrationProcessor.Title"];
                    }
                }
                return base.Title;
            }
        }

        public override void PrepareControlAction()
        {
            //init the undo redo model
            if (m_UndoRedoControlInformation != null) { m_UndoRedoControlInformation.Dispose(); }
            // The previous instance is disposed first, so a second preparation, for example
            // through ReattachExistingProcessor, does not keep the old model and its event
            // subscription.
            m_UndoRedoControlInformation = new UndoRedoControlInformation();
            m_UndoRedoControlInformation.OnUndoRedoActionSuccessEvent += GothicArchTracerRegistrationControl_UndoRedoActionSuccess;
            this.undoRedoControlFreeform.UndoRedoControlInformation = m_UndoRedoControlInformation;

            // The flags are saved before anything is changed, so Accept and Reject can restore the
            // scene's look.
            SaveTransparencyAndMouseColliderFlag();
            base.SaveVisibilityFlags();
            //Save the flags for visualisation for all possibly modified parts and its indirect modified ones
            //only for the non indirect modified parts, because the teeth are frozen
            m_processor.GetAllPartsToModify(false).ForEach(tp => SaveUseVertexColoringFlag(tp));
            // Each part's transformation is applied to its mesh before the part is handed to the
            // undo/redo model.
            foreach (ToothPart tp in m_processor.GetAllPartsToModifyIncludingGetModifiedPartsIndirectly())
            {
                tp.ApplyTransformationToMesh();
                this.m_UndoRedoControlInformation.AddPart(tp, false);

                //Here we flag the processor as registered if the part is already registered
                if (tp.GetProcessorsUsed(((GothicArchTracerRegistrationProcessor)m_processor).GetType()))
                {
                    if (tp.IsUnregistered == false)
                    {
                        ((GothicArchTracerRegistrationProcessor)m_processor).Registered = true;
                    }
                }
            }

            // Order matters: the processor is prepared first, the async helper must exist before
            // the view model, and the view model receives both the processor and that helper.
            Processor.PrepareAction();
            InitAsyncAwaitHelper();
            InitViewModel();
        }
        public override void ReattachExistingProcessor(IProcessor processor)
        {
            // Swaps in the given processor and runs the full preparation again, including a fresh
            // undo/redo model and view model.
            m_processor = processor;
            PrepareControlAction();
        }
        public override bool Accept()
        {
            //Ensures that the teeth are registered in the config if it was skipped
            GothicArchTracerRegistrationProcessor myProcessor = m_processor as GothicArchTracerRegistrationProcessor;
            // The dialog appears only for this processor type while it is unregistered; any other
            // processor goes straight to finalizing.
            if (myProcessor != null && myProcessor.Registered == false)
            {
                List<MultiMessageBoxItemData> options = new List<MultiMessageBoxItemData>()
                {
                    new MultiMessageBoxItemData(
                        TranslationProvider["GothicArchTracerAutoRegistrationControl.Skip.SkipAlignment.Title"],
                        TranslationProvider["GothicArchTracerAutoRegistrationControl.Skip.SkipAlignment.Description"],
                        ConfigBase.Icon["SkipIcon"]),
                    new MultiMessageBoxItemData(
                        TranslationProvider["GothicArchTracerAutoRegistrationControl.Skip.MarkScansAsAligned.Title"],
                        TranslationProvider["GothicArchTracerAutoRegistrationControl.Skip.MarkScansAsAligned.Description"],
                        ConfigBase.Icon["CheckRegistration"]),
                    new MultiMessageBoxItemData(
                        TranslationProvider["GothicArchTracerAutoRegistrationControl.Skip.Cancel.Title"],
                        TranslationProvider["GothicArchTracerAutoRegistrationControl.Skip.Cancel.Description"],
                        ConfigBase.Icon["Cancel.Icon"])
                };

                int result = UIMessagingService.MultiMessageBoxShow(
                    ConfigBase.Translation["GothicArchTracerAutoRegistrationControl.Skip.Title"],
                    ConfigBase.Translation["GothicArchTracerAutoRegistrationControl.Skip.Description"],
                    options);

                // The result index follows the order of the options list: 0 is skip, 1 is mark as
                // aligned, 2 is cancel. Any other value finalizes the step the same way as a skip.
                switch (result)
                {
                    //Skip alignment
                    case 0: break;

                    //Mark scans as registered
                    case 1:
                        myProcessor.Registered = true;
                        break;

                    //Cancel, abort Accept action
                    case 2:
                        // Returning false leaves the step open: the processor is not finalized and
                        // the saved flags stay unrestored.
                        return false;
                }
            }

            Processor.FinalizeAction();
            RestoreTransparencyAndMouseColliderFlag();
            base.RestoreVisibilityFlags();
            base.RestoreUseVertexColoringFlags();
            return true;
        }
        public override bool Reject()
        {
            // With no processor there is nothing to undo, so rejecting just reports success.
            if (m_processor == null) { return true; }
            // The processor's changes are undone before the saved display flags are put back.
            Processor.UndoAction();
            RestoreTransparencyAndMouseColliderFlag();
            base.RestoreVisibilityFlags();
            base.RestoreUseVertexColoringFlags();
            return true;
        }

        #endregion
        #region Init

        private void InitAsyncAwaitHelper()
        {
            // The helper is created once per control and reused on later preparations; only its
            // settings are refreshed.
            if (base.AsyncAwaitHelper == null)
            {
                base.AsyncAwaitHelper = new AsyncAwaitHelper(this.Dispatcher);
            }
            this.InitializeAsyncHelper();
            // The expander is handed to the helper's DisableTheseControlsWhileRunning list. Any
            // change to its IsEnabled reaches ManualRegistrationExpander_IsEnabledChanged, which
            // swaps the Next label.
            this.AsyncAwaitHelper.DisableTheseControlsWhileRunning = new List<FrameworkElement>()
            {
                this.ManualRegistrationExpander
            };
            ProcessorAsyncSettings.ShowBusyControlWhileRunning = false;
        }
        private void InitViewModel()
        {
            // A new view model replaces the DataContext on each preparation, bound to the current
            // processor and helper.
            GothicArchTracerRegistrationViewModel viewModel = new GothicArchTracerRegistrationViewModel(this.Processor, this.AsyncAwaitHelper);
            this.DataContext = viewModel;
        }

        #endregion

        /// <summary>
        /// The handler unsubscribes itself at the end, so the view model's Load runs only on the
        /// first load of this instance.
        /// </summary>
        private void GothicArchTracerRegistrationControl_Loaded(object sender, RoutedEventArgs e)
        {
            //Loads the ViewModel
            (this.DataContext as GothicArchTracerRegistrationViewModel)?.Load(null);

            // Check if manual registration is disabled and change wizard button text
            if (!ManualRegistrationExpander.IsEnabled)
            {
                // IsEnabledChanged reports only later changes, so an expander that is already
                // disabled when the control loads is handled here.
                ReplaceWizardNextLabel();
            }

            Loaded -= GothicArchTracerRegistrationControl_Loaded;
        }

        /// <summary>
        /// Forwards undo/redo results to the view model, along with whether the action was an undo
        /// or a redo.
        /// </summary>
        private void GothicArchTracerRegistrationControl_UndoRedoActionSuccess(UndoRedoControlInformation sender, bool undo_otherwise_redo)
        {
            (this.DataContext as GothicArchTracerRegistrationViewModel)?.UndoRedoActionSuccess(sender, undo_otherwise_redo);
        }

        /// <summary>
        /// Replaces the wizard Next button text with "Skip"
        /// </summary>
        private void ReplaceWizardNextLabel()
        {
            // Replace the custom text that the wizard shows at the "Next"-Button at all times for this page
            WizardNextLabelIsCustomizedWithKey = "GothicArchTracerAutoRegistrationControl.Skip";
        }

        /// <summary>
        /// Resets the wizard Next button text back to "Next"
        /// </summary>
        private void ChangedWizardButtonTextReset()
        {
            // Reset to standard "Next"
            WizardNextLabelIsCustomizedWithKey = null;
        }

        /// <summary>
        /// Keeps the Next label in line with the expander: the standard label while it is enabled,
        /// the skip key while it is disabled.
        /// </summary>
        private void ManualRegistrationExpander_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ManualRegistrationExpander.IsEnabled)
            {
                ChangedWizardButtonTextReset();
            }
            else
            {
                ReplaceWizardNextLabel();
            }
        }
    }
}
