/*
 * Hosts the evaluation step of a DICOM registration, where the user inspects an alignment and then
 * accepts it, discards it, refines it with a best-fit registration (BFR) or corrects it manually.
 * Every action resolves the current processor through ProcessorControl and returns early when it
 * or the registration info is missing. Manual alignment stores a baseline matrix when its section
 * expands, and that baseline is later used to work out and commit the manual change. Most actions
 * first call ProceedInCaseUserIgnoresCriticalAdditionalPartsToTransformOnDemand and stop if it
 * returns false. Accepting is done by finding the hosting wizard or dialog and raising a click on
 * its Next or OK button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Xml.Serialization;
using Microsoft.Win32;
using DentalData;
using DentalProcessors;
using DentalGUIHelper;
using System.Windows.Threading;
using DentalHelperLib;
using DentalConfig;
using DentalBaseDotNet;
using DentalConfigControl;

namespace DentalProcessorControls.ImplantPlanning
{
    public partial class RegisterDicomProcessorBaseEvaluationControl : UserControl, INotifyPropertyChanged, IHotkeyHandler, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Null both when no processor control is set and when its processor is not a
        /// RegisterDicomProcessorBase, so the guards in every handler also cover the wrong
        /// processor type.
        /// </summary>
        public DentalProcessors.RegisterDicomProcessorBase Processor
        {
            get
            {
                if (ProcessorControl == null || !(ProcessorControl.Processor is DentalProcessors.RegisterDicomProcessorBase))
                    return null;
                else
                    return ProcessorControl.Processor as DentalProcessors.RegisterDicomProcessorBase;
            }
        }

        private IProcessorControl _processorControl = null;
        public IProcessorControl ProcessorControl
        {
            get
            {
                return _processorControl;
            }
            set
            {
                _processorControl = value;
                // The false-color bar maximum and the manual alignment control are only updated
                // when the new control carries a register processor. With any other control the
                // manual alignment control keeps its previous ProcessorControl.
                if (Processor != null)
                {
                    falseColorBar.MaxValue = Processor.FalseColorMaxDistance;
                    manualAlignmentControl.ProcessorControl = value;
                }
            }
        }

        private DicomRegistrationInformation RegInfo
        {
            get
            {
                if (Processor == null) return null;
                return Processor.RegInfo;
            }
        }

        public Scene HelpingScene { get; set; } = null;
        public Scene ForceThisScene = null;

        private DicomScan DicomObject
        {
            get
            {
                return Processor?.DicomObject;
            }
        }

        RegisterDicomProcessorBaseBestFitAlignmentControl _bestFitAlignmentControl = null;
        public RegisterDicomProcessorBaseBestFitAlignmentControl BestFitAlignmentControl
        {
            get
            {
                return _bestFitAlignmentControl;
            }
            set
            {
                _bestFitAlignmentControl = value;
            }
        }

        public AsyncAwaitHelper MyAsyncAwaitHelper
        {
            get
            {
                return ProcessorControl?.AsyncAwaitHelper;
            }

        }

        /// <summary>
        /// True only for the CT-to-CT processor type. Other RegisterDicomProcessorBase subclasses
        /// report false.
        /// </summary>
        public bool IsCTtoCTAlignmentRunning
        {
            get
            {
                return (Processor is RegisterDicomToDicomProcessor);
            }
        }

        /// <summary>
        /// Read by UndoBFRButton_Click to pick which state a CT-to-mesh processor is restored to.
        /// </summary>
        public bool IsAutomaticCTtoMeshAlignmentActive = false;

        public RegisterDicomProcessorBaseEvaluationControl()
        {
            InitializeComponent();
            // Called after InitializeComponent so that the walk sees the elements created from
            // XAML.
            VisualTreeConfigurator.Walk(this);
            DataContext = this;
        }

        public void Dispose()
        {
            manualAlignmentControl?.Dispose();
        }

        private Scene GetScene()
        {
            return Processor?.GetScene();
        }
        private Jaw GetJaw()
        {
            return Processor?.GetJaw();
        }

        public void UpdateManualRegistrationMatrixAndResetSelectedRegistrationObject(Jaw jaw, Scene scene, DicomRegistrationInformation regInfo, DicomScan dicomObject)
        {
            // Does nothing unless the registration has been changed manually since the processor
            // started and every input is present, so calling it without manual changes is
            // harmless.
            if (jaw == null || scene == null || Processor == null || !Processor.IsRegistrationInfluencedManuallySinceProcessorStart ||
                Processor.SelectedRegistrationToothPart == null || regInfo == null || dicomObject == null)
                return;

            // Drops the selected part from the undo/redo information before its matrix is
            // committed or reset below.
            if (manualAlignmentControl.UndoRedoControl.UndoRedoControlInformation != null)
            {
                manualAlignmentControl.UndoRedoControl.UndoRedoControlInformation.RemovePart(Processor.SelectedRegistrationToothPart);
            }

            // The manual change is the baseline captured on expanding the manual section, inverted
            // and combined with the current matrix. If the part was not moved, both matrices are
            // equal and the result is the identity.
            Matrix4 currentManualRegistrationOfSelectedRegistrationObject = Processor.MatrixToWorldOfSelectedRegistrationObjectBeforeManualAlignment.Inverse()
                * Processor.SelectedRegistrationToothPart.MatrixToWorld;

            // In this mode the selected part goes back to its baseline, and the inverse of the
            // manual change is applied to the other parts and to every open implant planning view
            // instead. The relative alignment is kept while the selected part stays where it was.
            if (Processor.PatientDicomScanWillAlwaysBeAligned == true)
            {
                //hide the selected registration object so the high resolution surface is unloaded while the dicom is moved to reduce memory 
                Processor.SelectedRegistrationToothPart.Visible = false;
                scene.EnforceDrawNow(); //causes the hide callback to be called and the high resolution surface to be unloaded

                Processor.SelectedRegistrationToothPart.MatrixToWorld = Processor.MatrixToWorldOfSelectedRegistrationObjectBeforeManualAlignment; //reset manual registration
                Processor.ApplyDicomTransformationToOtherParts(currentManualRegistrationOfSelectedRegistrationObject.Inverse(), regInfo, jaw, scene);

                ImplantPlanningHelper.OpenedImplantPlanningViews.ForEach(ipv =>
                {
                    ipv.UpdateViewAfterPrimaryDicomObjectWasTransformed(currentManualRegistrationOfSelectedRegistrationObject.Inverse());
                });
            }

            // Runs in both modes, so the registration info always records the manual change as the
            // MANUALLY alignment.
            regInfo.UpdateAlignmentByType(DicomRegistrationInformation.AlignmentType.MANUALLY, currentManualRegistrationOfSelectedRegistrationObject);

        }

        private void InvokeAutoAcceptOnControl()
        {
            if (ProcessorControl == null)
				return;

			// Walks up the visual tree from the processor control, not from this control. The
			// first wizard or dialog host found gets its Next or OK click raised and the walk
			// stops. If neither host is found, nothing happens.
			DependencyObject parent = ProcessorControl;
			while ((parent = VisualTreeHelper.GetParent(parent)) != null)
			{
				var wizardHost = parent as ControlHostWizard;
				if (wizardHost != null)
				{
					wizardHost.NextButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, wizardHost.NextButton));
					break;
				}

				var dialogHost = parent as ControlHostDialog;
				if (dialogHost != null)
				{
					dialogHost.buttonOK.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, dialogHost.buttonOK));
					break;
				}
			}
        }

        public void DiscardRegistration()
        {
            if (Processor == null || discardRegistrationButton == null) return;
		
            try
            {
                // Raises the Click routed event so that the same handlers as a real user click
                // run. A UserBreakException thrown by those handlers ends the call silently.
                discardRegistrationButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, discardRegistrationButton));

            }
            catch (UserBreakException)
            {
                return;
            }
        }

        public void UndoBFR()
        {
            if (Processor == null || undoBFRButton == null) return;
            try
            {

                // Same pattern as DiscardRegistration: the handlers of the undo button run as if
                // it had been clicked.
                undoBFRButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, undoBFRButton));
            }
            catch (UserBreakException)
            {
                return;
            }

        }

        #region Control events
        private void ControlLoaded(object sender, RoutedEventArgs e)
        {
            if (Processor == null || GetScene() == null)
                return;

            // Focus goes to the scene only when this control is visible, so a hidden instance does
            // not steal keyboard focus.
            if (IsVisible)
                GetScene().Focus();
        }


        bool IHotkeyHandler.HandleHotkey(object sender, System.Windows.Input.Key key)
        {
            // A disabled control reports the hotkey as unhandled. Otherwise the key is passed on
            // to the processor control.
            if (!IsEnabled) return false;
            return ProcessorControl.HandleHotkey(sender, key);
        }

        private void ManualAlignment_ExpandedCollapsed(object sender, RoutedEventArgs e)
        {
            // Also skipped while the processor is rejecting or the main window is closing, so
            // expanding or collapsing during teardown does not switch freeforming.
            if (Processor == null || Processor.SelectedRegistrationToothPart == null || RegInfo == null || Processor.IsProcessorRejecting || ProcessorControl == null || ProcessorControl.IsMainWindowClosingGoingOn)
                return;

            if (manualAlignmentSection.IsExpanded)
            {
                // If the user refuses, the section is collapsed again and freeforming is not
                // turned on.
                if (ProceedInCaseUserIgnoresCriticalAdditionalPartsToTransformOnDemand() == false)
                {
                    manualAlignmentSection.IsExpanded = false;
                    return;
                }

                Processor.TurnOnFreeformingForSelectedRegistrationObject();
                // The baseline is taken when the section expands.
                // UpdateManualRegistrationMatrixAndResetSelectedRegistrationObject later measures
                // the manual change against it.
                Processor.MatrixToWorldOfSelectedRegistrationObjectBeforeManualAlignment = Processor.SelectedRegistrationToothPart.MatrixToWorld;
                GetScene().Focus();
            }
            else
            {
                Processor.TurnOffFreeformingForSelectedRegistrationObject();
            }

            // False color is always on for the CT-to-mesh processor. For CT-to-CT it is on only
            // once a best-fit registration exists.
            Processor.FalseColorModeEnabled = ((Processor is RegisterDicomProcessor) || (Processor is RegisterDicomToDicomProcessor && RegInfo.HasBestFitRegistration));
        }

        private void EvaluationContinueWithAcceptableResult_Click(object sender, RoutedEventArgs e)
        {
            if (Processor == null || ProcessorControl == null || RegInfo == null || RegInfo.SelectedRegistrationObject == null)
                return;

            // Freeforming is turned off before the manual matrix is committed. Accept is enabled
            // before the host's Next or OK click is raised, so the accept path sees it enabled.
            Processor.TurnOffFreeformingForSelectedRegistrationObject();
            UpdateManualRegistrationMatrixAndResetSelectedRegistrationObject(GetJaw(), GetScene(), RegInfo, DicomObject);
            manualAlignmentSection.IsExpanded = false;

            ProcessorControl.AcceptEnabled = true;
            InvokeAutoAcceptOnControl();
        }

        private async void ExtractDeviationScale_Click(object sender, RoutedEventArgs e)
        {
            // Extraction runs only while no registration mesh exists yet. A second click after a
            // successful extraction returns here.
            if (Processor == null || RegInfo == null || Processor.SelectedRegistrationToothPart == null || RegInfo.DicomRegistrationMesh != null || DicomObject == null || GetScene() == null)
                return;

            // Because of the using block, the holder is disposed when the block exits, including
            // through the returns in the catch clauses.
            using (new HourGlassHolder())
            {
                bool success = false;
                try
                {
                    success = await BestFitAlignmentControl.ExtractDicomRegistrationMesh(Processor.SelectedRegistrationToothPart, DicomObject, RegInfo);
                    if (success)
                    {
                        Processor.OnRegistrationStateChanged(Processor.CurrentProcessorState);
                        Processor.FalseColorModeEnabled = true;
                    }
                }
                catch (UserBreakException)
                {
                    success = false;
                    return;
                }
                catch (Exception)
                {
                    success = false;
                    return;
                }
                finally
                {
                    // The finally also runs after the returns in the catch clauses. Any exception
                    // or unsuccessful extraction therefore leaves no partial registration mesh
                    // behind.
                    if (!success)
                        Processor.ResetDicomRegistrationMesh();
                }
            }
        }

        private async void RefineCurrentAlignmentWithBFR_Click(object sender, RoutedEventArgs e)
        {
            if (Processor == null || manualAlignmentControl == null || Processor.SelectedRegistrationObject == null || ProcessorControl == null)
                return;

            try
            {
                if (ProceedInCaseUserIgnoresCriticalAdditionalPartsToTransformOnDemand() == false)
                    return;

                // Existing manual changes must be rejected before refining. If the user keeps
                // them, the whole refinement is cancelled and the section state is left as it was.
                if (Processor.IsRegistrationInfluencedManuallySinceProcessorStart)
                {
                    bool ans = manualAlignmentControl.AskToRejectManualRegistration();
                    if (ans == true)
                    {
                        manualAlignmentControl.UndoManualRegistrationOfSelectedRegistrationObject(GetJaw(), GetScene(), RegInfo, DicomObject);
                    }
                    else return;
                }

                manualAlignmentSection.IsExpanded = false;

                // The preparation result decides the next step. If it is false, the processor
                // state stays unchanged.
                if (await MyAsyncAwaitHelper.callFuncAsync<bool>(() => { return BestFitAlignmentControl.PrepareDicomRegistrationMeshForBFR().Result; }))
                {
                    if (RegInfo.HasBestFitRegistration)//basically the undo BFR
                    {
                        // Called with null arguments, so it still passes through that handler's
                        // own state guard and confirmation prompts.
                        UndoBFRButton_Click(null, null);
                    }
                    else
                    {
                        // Only sets the state. The BFR itself is started by the processor reacting
                        // to this state.
                        Processor.CurrentProcessorState = RegisterDicomProcessorState.AUTOMATIC_ALIGNMENT_WITH_BFR_READY_TO_START;
                    }
                }

            }
            catch (UserBreakException)
            {
                return;
            }

        }

        private void UndoBFRButton_Click(object sender, RoutedEventArgs e)
        {
            // Returns when there is no processor or manual alignment control, or when the state is
            // neither AUTOMATIC_ALIGNMENT_WITH_BFR_READY_TO_START nor
            // AUTOMATIC_ALIGNMENT_AFTER_BFR.
            if (Processor == null || ((Processor.CurrentProcessorState != RegisterDicomProcessorState.AUTOMATIC_ALIGNMENT_WITH_BFR_READY_TO_START) && Processor.CurrentProcessorState != RegisterDicomProcessorState.AUTOMATIC_ALIGNMENT_AFTER_BFR || manualAlignmentControl == null))
                return;

            try
            {
                if (ProceedInCaseUserIgnoresCriticalAdditionalPartsToTransformOnDemand() == false)
                    return;

                if (Processor.IsRegistrationInfluencedManuallySinceProcessorStart)
                {
                    if (manualAlignmentControl.AskToRejectManualRegistration() == false)
                        return;

                    //reset manual steps
                    manualAlignmentControl.UndoManualRegistrationOfSelectedRegistrationObject(GetJaw(), GetScene(), RegInfo, DicomObject);
                }

                // The open implant planning views are moved by the inverse of the best-fit matrix,
                // reversing what the BFR applied to the primary DICOM.
                if (Processor.PatientDicomScanWillAlwaysBeAligned == true)
                {
                    //update the implant planning views
                    Matrix4 inverseBFR = RegInfo.BestFitRegistrationMatrix.Inverse();
                    ImplantPlanningHelper.OpenedImplantPlanningViews.ForEach(ipv =>
                    {
                        ipv.UpdateViewAfterPrimaryDicomObjectWasTransformed(inverseBFR);
                    });
                }
                // The restore target depends on the processor type. CT-to-mesh goes back to the
                // automatic alignment or to the three-point registration, depending on
                // IsAutomaticCTtoMeshAlignmentActive. CT-to-CT goes back to its BFR refinement
                // state. Other types are not restored.
                RegisterDicomProcessor registerDicomProcessor = Processor as RegisterDicomProcessor;
                if (registerDicomProcessor != null)
                {
                    if (IsAutomaticCTtoMeshAlignmentActive)
                    {
                        registerDicomProcessor.RestoreToAutoCTtoMeshAlignmentBeforeBFRState(RegInfo, GetJaw(), GetScene());
                    }
                    else
                    {
                        registerDicomProcessor.RestoreToThreePointRegistrationState(RegInfo, GetJaw(), GetScene());
                    }
                }
                else
                {
                    RegisterDicomToDicomProcessor registerDicomToDicomProcessor = Processor as RegisterDicomToDicomProcessor;
                    if (registerDicomToDicomProcessor != null)
                    {
                        registerDicomToDicomProcessor.RestoreToBFRRefinementState(RegInfo, GetJaw(), GetScene());
                    }
                }
            }
            catch (UserBreakException)
            {
                return;
            }
        }
        private void DiscardRegistrationButton_Click(object sender, RoutedEventArgs e)
        {
            if (Processor == null || RegInfo == null || RegInfo.SelectedRegistrationObject == null)
                return;

            try
            {

                if (ProceedInCaseUserIgnoresCriticalAdditionalPartsToTransformOnDemand() == false)
                    return;

                // Manual changes are undone first, so the best-fit control's discard works from
                // the unmodified registration.
                manualAlignmentControl.UndoManualRegistrationOfSelectedRegistrationObject(GetJaw(), GetScene(), RegInfo, DicomObject);
                BestFitAlignmentControl.DiscardRegistrationButton_Click(sender, e);

            }
            catch (UserBreakException)
            {
                return;
            }
        }

        private void DiscardAllAlignmentInformationButton_Click(object sender, RoutedEventArgs e)
        {
            // Available only for CT-to-CT registration.
            if (Processor == null || !(Processor is RegisterDicomToDicomProcessor) || ProcessorControl == null)
                return;

            if(ProceedInCaseUserIgnoresCriticalAdditionalPartsToTransformOnDemand()==false)
                return;

            List<MultiMessageBoxItemData> buttons = new List<MultiMessageBoxItemData>();
            var yesButtonData = new MultiMessageBoxItemData(
                ConfigBase.Translation["RegisterDicomToDicomProcessor.DiscardAllAlignmentInformation.Continue"],
                ConfigBase.Translation["RegisterDicomToDicomProcessor.DiscardAllAlignmentInformation.Continue.Description"],
                ConfigBase.Icon["Continue.Icon"] as ImageSource);

            var noButtonData = new MultiMessageBoxItemData(
                ConfigBase.Translation["RegisterDicomToDicomProcessor.DiscardAllAlignmentInformation.Cancel"],
                ConfigBase.Translation["RegisterDicomToDicomProcessor.DiscardAllAlignmentInformation.Cancel.Description"],
                ConfigBase.Icon["Cancel.Icon"] as ImageSource);

            buttons.Add(yesButtonData);
            buttons.Add(noButtonData);

            int ret = MultiMessageBoxMoveable.Show(
                ConfigBase.Translation["RegisterDicomToDicomProcessor.DiscardAllAlignmentInformation.Caption"],
                ConfigBase.Translation["RegisterDicomToDicomProcessor.DiscardAllAlignmentInformation.Message"],
                ProcessorControl.DentalCADWindow,
                buttons);

            // The cancel entry is the second item added. A result of 1 returns without discarding
            // anything.
            if (ret == 1) return;

            (Processor as RegisterDicomToDicomProcessor).IsProcessorClosingWithDiscardAlignmentInformation = true;

            ProcessorControl.AcceptEnabled = true;
            // Deferred at ContextIdle priority, so the accept click is raised only after the
            // dispatcher has handled higher-priority work, such as the binding and layout updates
            // caused by enabling accept.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                InvokeAutoAcceptOnControl();
            }, DispatcherPriority.ContextIdle);
        }

        private bool ProceedInCaseUserIgnoresCriticalAdditionalPartsToTransformOnDemand()
        {
            // Returns true if the processor control is the CT-to-mesh or the CT-to-CT type and its
            // own check passes. It returns false for any other control type or for a null control.
            RegisterDicomProcessorControl RcontrolCtToMesh = (ProcessorControl as RegisterDicomProcessorControl);
            if (RcontrolCtToMesh != null && RcontrolCtToMesh.ProceedInCaseUserIgnoresCriticalAdditionalPartsToTransformOnDemand())
                return true;

            RegisterDicomToDicomProcessorControl RcontrolCtToCt = (ProcessorControl as RegisterDicomToDicomProcessorControl);
            return RcontrolCtToCt != null && RcontrolCtToCt.ProceedInCaseUserIgnoresCriticalAdditionalPartsToTransformOnDemand();
        }

        #endregion
    }
}
