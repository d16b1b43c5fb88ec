/*
 * Gates and applies the DICOM-to-jaw-scan registration for this control, driven by the processor's
 * CurrentProcessorState. _preEvaluateDicomRegistrationAsync is the accept step: it blocks on
 * colliding tooth parts and then branches on the state, either starting the next registration
 * stage or finalizing the processor. ApplyThreePointRegistrationAsync runs only in the
 * Registration state and needs all three marker pairs; it moves the DICOM scan and the other
 * parts, then advances the state to ApplyingBestFitRegistration. ApplyBestFitRegistrationAsync
 * runs only in that state: it extracts a surface mesh from the scan, refines the fit and sets
 * BestFitRegistrationDone. All three methods share RegInfo, the marker arrays, AcceptEnabled and
 * PauseAsyncOperation.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.ImplantPlanning;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for RegisterDicomProcessorControl.xaml
    /// </summary>
    public partial class RegisterDicomProcessorControl : ImplantPlanningProcessorControlBase, INotifyPropertyChanged, IHotkeyHandler
    {   
        /// <summary>
        /// Returns true only when the registration is accepted and the processor has been finalized
        /// and shut down; every other path returns false and sometimes starts the next registration
        /// stage, so the caller will reach acceptance on a later call.
        /// </summary>
        private async Task<bool> _preEvaluateDicomRegistrationAsync()
        {
            // These checks run only with a debugger attached and do nothing in a normal run.
            if (Debugger.IsAttached && m_processor == null)
                throw new Exception("Tried to accept dicom registration, but processor is null");
            if (Debugger.IsAttached && RegInfo == null)
                throw new Exception("No Dicom Registration information available.");

            // Collision detection also colors the tooth parts it finds, so the user can see which
            // parts collide before the information dialog appears.
            IEnumerable<ToothPart> collidingJawParts = ImplantPositioningProcessor.RunCollisionDetectionAndColorToothPartsAccordingly(ToothPartTypeCollection.TestForCollisionsInImplantPlanning, GetJaw());
            if (collidingJawParts.Any())
            {
                ImplantPlanningHelper.ShowInformationAboutCollidingObjectsInRegisterDicomProcessors(collidingJawParts.Cast<ViewerObject>().ToList());
                // A colliding result blocks acceptance completely: the user's evaluation choices
                // are cleared and Accept stays disabled until the collision is resolved.
                ResetAllEvaluationOptions();
                AcceptEnabled = false;
                return false;
            }

            switch (m_processor.CurrentProcessorState)
            {
                // After a best-fit run, or after a manual accept, the result counts as precise
                // only when the user picked the "acceptable result" option.
                case RegisterDicomProcessorState.BestFitRegistrationDone:
                case RegisterDicomProcessorState.EvaluationWasAccepted:
                    //set the registration infos
                    if (rbEvaluationContinueWithAcceptableResult.IsChecked.GetValueOrDefault())
                        RegInfo.RegistrationWasPerformedAndWasPrecise = true;
                    else
                        RegInfo.RegistrationWasPerformedAndWasPrecise = false;
                    break;

                case RegisterDicomProcessorState.Registration:

                    // With no marker placed and neither override option chosen, nothing can be
                    // registered, so the three-point tab is brought forward for the user to place
                    // markers.
                    if ((!AnyMarkerDefined) && (rbEvaluationContinueWithAcceptableExternalAlignment.IsChecked.GetValueOrDefault() == false) && (rbEvaluationContinueWithoutAcceptableAlignment.IsChecked.GetValueOrDefault() == false))
                    {
                        evaluationThreePointAlignmentTab.IsSelected = true;
                        AcceptEnabled = false;
                        return false;
                    }

                    // In the wizard, a full set of markers without an override starts the
                    // three-point registration at once; that run changes the state, and acceptance
                    // happens on a later call.
                    if (IsInsideWizard && AllMarkersDefined && 
                        rbEvaluationContinueWithAcceptableExternalAlignment.IsChecked.GetValueOrDefault() == false &&
                        rbEvaluationContinueWithoutAcceptableAlignment.IsChecked.GetValueOrDefault() == false)
                    {
                        //Start automatic registration
                        StartThreePointRegistrationButton_Click(null, null);
                        return false;
                    }

                    // Shows the registration object and zooms to a box that encloses both it and
                    // the DICOM scan, so the user can judge the alignment.
                    m_processor.SelectedRegistrationObject.SetVisibility(true);
                    OBox3 combinedOBox = m_processor.SelectedRegistrationObject.ComputeOrientedBoundingBox();
                    combinedOBox.ExtendBy(DicomObject.BoundingBoxO);
                    GetScene().ZoomToBox(combinedOBox);

                    //set the registration infos
                    if (rbEvaluationContinueWithAcceptableExternalAlignment.IsChecked.GetValueOrDefault())
                    {
                        // An acceptable external alignment counts as precise, and the scan's world
                        // matrix is set to identity, dropping any transform applied to it so far.
                        RegInfo.RegistrationWasPerformedAndWasPrecise = true;
                        DicomObject.MatrixToWorld = Matrix4.Identity;
                    }
                    else if (rbEvaluationContinueWithoutAcceptableAlignment.IsChecked.GetValueOrDefault())
                    {
                        // Continuing without an acceptable alignment leaves the scan's matrix as
                        // it is and only records the result as imprecise.
                        RegInfo.RegistrationWasPerformedAndWasPrecise = false;
                    }

                    break;

                case RegisterDicomProcessorState.ApplyingBestFitRegistration:
                    if (IsInsideWizard)
                    {                     
                        // When the user has already adjusted the registration by hand, best-fit is
                        // skipped and the state jumps to EvaluationWasAccepted, so the next call
                        // follows the accepted-state branch.
                        if (m_processor.IsRegistrationInfluencedManuallySinceProcessorStart)
                        {
                            //auto registration via BFR leads to smooth surface meshes and thus, any  features we added wont be there anylonger
                            //If registration was modified manually, we dont want to destroy our work
                            m_processor.CurrentProcessorState = RegisterDicomProcessorState.EvaluationWasAccepted;
                            return false;
                        }

                        //This call takes some time depending on the pc setup.
                        await StartBestFitMatchingAsync(DicomObject, RegInfo, m_processor.SelectedRegistrationToothPart, GetScene(), GetJaw());

                        // The best-fit run changes the state; acceptance is left to a later call,
                        // so that call sees the new state.
                        return false;
                    }
                    // Outside the wizard this state goes straight on to the final check below,
                    // without running best-fit here.
                    break;
                // An unknown state fails loudly under a debugger; otherwise it falls through to
                // the final check unchanged.
                default:
                    if (Debugger.IsAttached)
                        throw new Exception("Dear developer: Processor is in an unexpected state. Please check if this is correct!");
                    break;
            }

            if (bta())
            {
                //root position can be modified in the operative processor and will be stored in the config file with the following methods!
                if (RegInfo != null && RegInfo.DicomRegistrationMesh != null)
                    RegInfo.DicomRegistrationMesh.Visible = false;

                // Only an imprecise result from the Registration state clears the stored
                // registration object and checksum; every other accepted path, including
                // ApplyingBestFitRegistration outside the wizard, records the checksum of the
                // selected tooth part.
                if ((m_processor.CurrentProcessorState == RegisterDicomProcessorState.Registration) && (RegInfo.RegistrationWasPerformedAndWasPrecise == false))
                {
                    //retain the current set values
                    RegInfo.SelectedRegistrationObject = null;
                    RegInfo.ChecksumOfRegistrationObject = String.Empty;
                }
                else
                {
                    //update the values
                    RegInfo.ChecksumOfRegistrationObject = ImplantPlanningHelper.GetChecksumOfMesh(m_processor.SelectedRegistrationToothPart);
                }

                // Focuses the scene on the scan and the jaw before the processor is finalized.
                ImplantPlanningHelper.FocusViewerObject(DicomObject, GetJaw(), GetScene(), RegisterDicomProcessorBase.ZoomBoxScaleFactor);

                // The processor is finalized before the control shuts down, so its final action
                // runs while the control is still active.
                m_processor.FinalizeAction();

                ShutDownImplantProcessorControl();

                if (DicomViewControl != null)
                    DicomViewControl.SwitchToCompactMode();

                //various flags
                RegInfo.DicomRegistrationWasPerformedOnExternalLoadedProsthesisMeshForEdentulousCase = useAlignmentObjectAsProsthesisMesh.IsChecked.GetValueOrDefault(false);                   

                return true;
            }
            else
            {
                // When bta() returns false, acceptance is withdrawn: the options are reset, the
                // selected tooth part is shown again if one exists, and Accept is disabled.
                ResetAllEvaluationOptions();

                if(m_processor.SelectedRegistrationToothPart!=null)
                    m_processor.SelectedRegistrationToothPart.Visible = true;
                AcceptEnabled = false;
                return false;
            }
        }




        /// <summary>
        /// Computes a rigid transform from three marker pairs and applies it to the scan and the
        /// other parts. It silently does nothing unless every argument is present, the state is
        /// Registration and all markers are defined.
        /// </summary>
        private async Task ApplyThreePointRegistrationAsync(DicomScan dicomObject, DicomRegistrationInformation regInfo, ToothPart selectedRegistrationObjectInPrimaryViewer, Scene scene, Jaw jaw)
        {
            if (dicomObject == null || m_processor.CurrentProcessorState != RegisterDicomProcessorState.Registration || regInfo == null || selectedRegistrationObjectInPrimaryViewer == null || scene == null || jaw == null)
                return;

            if (!AllMarkersDefined)
                return;

            using (var h = new HourGlassHolder()) //@performance
            {
                try
                {                    
                    // Index i of _dicomMarkers and of _jawScanMarkers forms one correspondence, so
                    // the markers must be placed in the same order on both objects; swapping two
                    // markers on one side gives a wrong matrix.
                    List<KeyValuePair<Vec3, Vec3>> listOfRegPoints = new List<KeyValuePair<Vec3, Vec3>>();
                    listOfRegPoints.Add(new KeyValuePair<Vec3, Vec3>(_dicomMarkers[0].Location, _jawScanMarkers[0].Location));
                    listOfRegPoints.Add(new KeyValuePair<Vec3, Vec3>(_dicomMarkers[1].Location, _jawScanMarkers[1].Location));
                    listOfRegPoints.Add(new KeyValuePair<Vec3, Vec3>(_dicomMarkers[2].Location, _jawScanMarkers[2].Location));
                    var threePointRegistrationMatrix = Matrix4.Identity;

                    // The registration fills threePointRegistrationMatrix by ref; it starts as
                    // identity.
                    Registration3D.PointToPointRegistration(listOfRegPoints, ref threePointRegistrationMatrix);                    

                    //Transform roi of registration mech IF this roi is already defined
                    var orientedBoundingBox = regInfo.DicomRegistrationMeshROI;
                    // An empty ROI is left empty; a defined ROI is moved with the scan so it still
                    // covers the same anatomy.
                    if (!orientedBoundingBox.IsEmpty)
                    {
                        regInfo.DicomRegistrationMeshROI = regInfo.DicomRegistrationMeshROI.GetTransformed(threePointRegistrationMatrix);
                    }

                    if (regInfo.DicomRegistrationMesh != null)
                    {
                        // The existing registration mesh is stale when the selected object no
                        // longer lies inside the moved ROI, or when the scan's iso threshold
                        // differs from the one the mesh was built with.
                        if (!IsSelectedRegistrationObjectWithinROI(selectedRegistrationObjectInPrimaryViewer.BoundingBoxO, regInfo.DicomRegistrationMeshROI) ||
                           dicomObject.IsoInnerThreshold != regInfo.DicomRegistrationMeshIsoThreshold)
                        {
                            //check if the current dicom registration mesh was set in the Implant Planning Working Processor
                            if (!m_processor.HasDicomRegistrationMeshAtProcessorStart)
                            {
                                // A stale mesh is removed from the scene and its ROI cleared, but
                                // only if it was created during this processor session; a mesh
                                // that existed at processor start is kept.
                                scene.RemoveObject(regInfo.DicomRegistrationMesh, true);
                                regInfo.DicomRegistrationMesh = null;
                                regInfo.DicomRegistrationMeshROI = OBox3.EmptyBox;
                            }
                            // Updates the restore button in both cases, so it reflects whether the
                            // kept or removed mesh can be restored.
                            RestoreDicomRegistrationMeshButtonIsEnabled = IsRestoreDicomRegistrationMeshPossible;
                        }
                    }

                    //Remember Location in any way to restore it in case a repeat registration will be performed
                    for (int i = 0; i < 3; i++)
                    {
                        // Backs up the marker positions before anything moves, so a repeated
                        // registration can restore them.
                        _dicomMarkerLocationsBackup[i] = _dicomMarkers[i].Location;
                        _jawScanMarkerLocationsBackup[i] = _jawScanMarkers[i].Location;
                    }                    

                    // Gives the processor a chance to request transformations of viewer objects
                    // before the new matrix is applied.
                    m_processor.CheckAndRequestTransformationOfViewerObjectsOnDemand(scene, scene.ViewerObjects);               
                  
                    while (PauseAsyncOperation) await Task.Delay(RegisterDicomProcessorBase.TASK_TIME_DELAY_UNIT_NEXT_PAUSE_CHECK);

                    //apply
                    m_processor.ApplyDicomTransformationToOtherParts(threePointRegistrationMatrix, regInfo, jaw, scene.ViewerObjects, scene);
                    // The new matrix is multiplied onto the existing world matrix rather than
                    // replacing it, so successive registrations build on each other.
                    dicomObject.MatrixToWorld = dicomObject.MatrixToWorld * threePointRegistrationMatrix;
                    // The three-point matrix is stored separately from the best-fit matrix, so
                    // RegInfo holds both stages.
                    regInfo.ThreePointRegistrationMatrix = threePointRegistrationMatrix;

                    // Advancing to ApplyingBestFitRegistration is what lets
                    // ApplyBestFitRegistrationAsync, and the matching branch in the
                    // pre-evaluation, run next.
                    m_processor.CurrentProcessorState = RegisterDicomProcessorState.ApplyingBestFitRegistration;
                    Viewer.LogPrintf("registration object checksum: " + ImplantPlanningHelper.GetChecksumOfMesh(m_processor.SelectedRegistrationToothPart));
                    dicomObject.PrintOBox3CornersOnConsole(false);
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            } 
        }


        


        /// <summary>
        /// Refines the three-point result by best-fit matching against a surface mesh extracted
        /// from the scan. Returns true only when extraction and the fit both report success; most
        /// failures return false rather than throwing.
        /// </summary>
        private async Task<bool> ApplyBestFitRegistrationAsync(DicomScan dicomObject, DicomRegistrationInformation regInfo, ToothPart selectedRegistrationObject, Scene scene, Jaw jaw)
        {
            bool result = false;

            // Requires every argument and the ApplyingBestFitRegistration state; otherwise it
            // returns false without touching the scene.
            if (selectedRegistrationObject == null || dicomObject == null || m_processor.CurrentProcessorState != RegisterDicomProcessorState.ApplyingBestFitRegistration || regInfo == null || scene == null || jaw == null)
                return result;

            // Declared outside the try so the finally block can remove the temporary object
            // whatever path is taken.
            ViewerObject accumulatedObject = null;

            try
            {
                using (var h = new HourGlassHolder())
                {
                    progress.Visibility = Visibility.Visible;
                    progress.IsIndeterminate = true;
                    // The running flag and the indeterminate progress bar are reset in the finally
                    // block, even on failure or cancellation.
                    AsyncAwaitHelper.IsRunning = true;

                    // Extraction fills regInfo.DicomRegistrationMesh; that mesh is the fixed
                    // target of the fit below.
                    result = await ExtractDicomRegistrationMeshAsync(selectedRegistrationObject, dicomObject, regInfo);
                    m_processor.SelectedRegistrationObject.SetVisibility(false);
                    // The state is set to ExtractedDicomRegistrationMesh whether extraction
                    // succeeded or not; a failed extraction sets it back to
                    // ApplyingBestFitRegistration, so the stage can be retried.
                    m_processor.CurrentProcessorState = RegisterDicomProcessorState.ExtractedDicomRegistrationMesh;

                    if (result && regInfo.DicomRegistrationMesh != null)
                    {
                        // Hides the scan and shows the extracted mesh, then draws at once so the
                        // mesh is on screen while the fit runs.
                        dicomObject.Visible = false;
                        regInfo.DicomRegistrationMesh.Visible = true;
                        scene.EnforceDrawNow();

                        // Iterations come from the application settings; stop error, maximum
                        // distance, overlap factor and visualization come from this control's
                        // fields.
                        Registration3DSettings registrationSettings = new Registration3DSettings(ApplicationSettingsProviderImplantPlanning.Instance.BestFitIterations, _bestFitStopError, _bestFitMaxDistance, _bestFitOverlaptFactor);
                        registrationSettings.visualizationType = _showIntermediateBFRIterationResult;

                        // When regions are marked on the registration object, only the points
                        // carrying the processor's feature labels take part in the fit.
                        if (regInfo.MarkedRegionsOnRegistrationObjectExist)
                        {
                            registrationSettings.restrict_to_these_feature_labels_in_moving_model = m_processor.UsedFeatureLabelForBFR;
                        }
                     
                        // The fit works on a temporary merged copy of the selected tooth part,
                        // which the finally block removes from the scene.
                        accumulatedObject = m_processor.GenerateAccumulatedViewerObject(new List<ToothPart>() { selectedRegistrationObject }, scene);

                        var bfrMatrix = Matrix4.Identity;
                        double error = 0;                                      
                        // Runs the fit through the async helper; bfrMatrix and error are filled by
                        // ref, and result is replaced by the fit's own success flag.
                        result = await AsyncAwaitHelper.callFuncAsync(() => { return PerformBestFitRegistration(ref bfrMatrix, ref error, accumulatedObject, registrationSettings, scene, regInfo.DicomRegistrationMesh); });


                        // Under a debugger, an identity, zero or non-finite matrix, or a failed
                        // fit, is treated as an error; in a normal run the matrix is applied as
                        // returned.
                        if (Debugger.IsAttached && (!result || bfrMatrix.isIdentity || bfrMatrix.isZero || bfrMatrix.isNaN_Or_Infinity))
                            throw new Exception("Result of the BFR matrix may not be valid!");

                        //Transform rois of registration meshes
                        var orientedBoundingBox = regInfo.DicomRegistrationMeshROI;
                        // As in the three-point stage, only a defined ROI is moved with the scan.
                        if (!orientedBoundingBox.IsEmpty)                    
                            regInfo.DicomRegistrationMeshROI = regInfo.DicomRegistrationMeshROI.GetTransformed(bfrMatrix);

                        // Only the DICOM-side markers are moved by the fit matrix, so they stay on
                        // the same anatomy of the moved scan; the jaw scan markers do not move.
                        if (AllMarkersDefined)
                        {
                            _dicomMarkers[0].Location = bfrMatrix * _dicomMarkers[0].Location;
                            _dicomMarkers[1].Location = bfrMatrix * _dicomMarkers[1].Location;
                            _dicomMarkers[2].Location = bfrMatrix * _dicomMarkers[2].Location;
                        }

                        m_processor.CheckAndRequestTransformationOfViewerObjectsOnDemand(scene, scene.ViewerObjects);

                        while (PauseAsyncOperation) await Task.Delay(RegisterDicomProcessorBase.TASK_TIME_DELAY_UNIT_NEXT_PAUSE_CHECK);

                        //apply
                        m_processor.ApplyDicomTransformationToOtherParts(bfrMatrix, regInfo, jaw, scene.ViewerObjects, scene);

                        // Composed onto the three-point result already in the world matrix, so the
                        // scan ends up with both transforms.
                        dicomObject.MatrixToWorld = dicomObject.MatrixToWorld * bfrMatrix;

                        //switch back the visibilities
                        dicomObject.Visible = true;
                        // Stores the fit matrix and its final error, and hides the mesh again now
                        // that the scan is visible.
                        regInfo.BestFitRegistrationMatrix = bfrMatrix;
                        regInfo.DicomRegistrationMesh.Visible = false;
                        regInfo.BFRError = error;

                        //switch ProcessorState
                        m_processor.CurrentProcessorState = RegisterDicomProcessorState.BestFitRegistrationDone;

                        //refresh all ipv
                        ImplantPlanningHelper.OpenedImplantPlanningViews.ForEach(ipv => ipv.UpdateViewAfterPrimaryDicomObjectWasTransformed(bfrMatrix));
                        // Each open implant planning view is updated with the same matrix before
                        // this redraw, so all views show the moved scan.
                        scene.EnforceDrawNow();

                        Viewer.LogPrintf("dicom surface mesh for registration checksum: " + ImplantPlanningHelper.GetChecksumOfMesh(RegInfo.DicomRegistrationMesh));
                        dicomObject.PrintOBox3CornersOnConsole(false);
                    }
                    else
                        m_processor.CurrentProcessorState = RegisterDicomProcessorState.ApplyingBestFitRegistration;
                }
            }
            catch (UserBreakException ex)
            {
                throw ex;
            }
            catch (Exception ex) //exceptions can be thrown and user should not be bugged by this ... result is just false
            {
                // Any other exception ends the stage with false; a UserBreakException is passed on
                // to the caller instead.
                result = false;
            }
            finally
            {
                // Always runs, so the running flag, the temporary merged object and the progress
                // bar are cleared even after an exception or a cancellation.
                if (AsyncAwaitHelper != null)
                    AsyncAwaitHelper.IsRunning = false;

                scene.RemoveObject(accumulatedObject, true);
                accumulatedObject = null;

                progress.Visibility = Visibility.Hidden;
                progress.IsIndeterminate = false;
            }
            
            // The value is false unless both the extraction and the fit reported success.
            return result;
        }

    }
}
