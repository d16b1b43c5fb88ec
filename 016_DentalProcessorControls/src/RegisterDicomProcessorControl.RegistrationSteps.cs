/*
 * Registration steps for a DICOM scan against a selected tooth part: extracting a DICOM surface
 * mesh around the part, starting three-point and best-fit registration, undoing manual alignment,
 * and rolling back to earlier processor states. The entry points are async void handlers. Each
 * checks that m_processor and its inputs are present, then awaits the work and catches
 * UserBreakException, so a user cancel ends the step quietly. Steps that change transforms first
 * call CheckAndRequestTransformationOfViewerObjectsOnDemand, then poll PauseAsyncOperation at a
 * fixed delay before touching any matrix. The two BFR improvement handlers share the mesh
 * extraction, and both reset the registration mesh when it does not succeed.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using WPFToothSelectionControlv2;
using static DentalHelperLib.ImplantPlanningHelper;
using Scene = DentalData.Scene;
using DentalProcessors;
using Matrix4 = DentalBaseDotNet.Matrix4;

namespace DentalProcessorControls
{
   /// <summary>
   /// Interaktionslogik für RegisterDicomProcessorControl.xaml
   /// </summary>
   public partial class RegisterDicomProcessorControl : ImplantPlanningProcessorControlBase, INotifyPropertyChanged, IHotkeyHandler
   {
      #region private Methods

      /// <summary>
      /// Returns true when the existing mesh can be reused or a new one was generated. Returns
      /// false on null inputs, an empty bounding box, or a failed generation.
      /// </summary>
      private async Task<bool> ExtractDicomRegistrationMeshAsync(ToothPart selectedRegistrationObject, DicomScan dicomObject, DicomRegistrationInformation regInfo)
      {
         if (selectedRegistrationObject == null || dicomObject == null || regInfo == null) return false;

         // Starts as true, so when the ROI still contains the part and the threshold is unchanged,
         // no mesh is built and the method still reports success.
         bool closing = true;
         // The hourglass lasts for the whole check and generation and ends when the block is left,
         // including through the early return below.
         using (var hourGlass = new HourGlassHolder())
         {
            var boundingBoxO = selectedRegistrationObject.BoundingBoxO;
            // No ROI can be derived from an empty box, so the user is told and nothing is
            // generated.
            if (boundingBoxO.IsEmpty)
            {
               SolverenMessageBox.Show(ConfigBase.Translation["DentalProcessorControls.RegistrationDicomProcessor.EmptyOBoxOfSelectedRegistrationObject"]);
               return false;
            }

            // Kept so the previous ROI can be put back if generation fails.
            var roi = regInfo.DicomRegistrationMeshROI;
            // A new mesh is needed when the part's box has left the stored ROI or the scan's inner
            // iso threshold differs from the one the mesh was built with.
            if (!IsSelectedRegistrationObjectWithinROI(boundingBoxO, regInfo.DicomRegistrationMeshROI) ||
                regInfo.DicomRegistrationMeshIsoThreshold != dicomObject.IsoInnerThreshold)
            {
               // The new ROI is the part's box scaled by 1 + _scaleFactorROI; a factor of 0.2
               // gives a box 1.2 times the size, leaving a margin around the part.
               regInfo.DicomRegistrationMeshROI = boundingBoxO.GetScaled(1 + _scaleFactorROI);
               // Generation runs through AsyncAwaitHelper, and its boolean result becomes the
               // method's result.
               closing = await ((IProcessorControl)this).AsyncAwaitHelper.callFuncAsync(() => GenerateSurfaceMesh(regInfo.DicomRegistrationMeshROI));

               if (!closing)
               {
                  // Puts the old ROI back so regInfo does not describe a region whose mesh was
                  // never built.
                  regInfo.DicomRegistrationMeshROI = roi;
                  SolverenMessageBox.Show(
                     ConfigBase.Translation["DicomSurfaceGenerationNoDataCreated"],
                     ConfigBase.Translation["DicomSurfaceGenerationNoDataCreated.Title"],
                     MessageBoxButton.OK,
                     MessageBoxImage.Stop);
               }
            }
         }

         return closing;
      }

      /// <summary>
      /// Reverts manual alignment: the manual matrix is cancelled on the DICOM object, the other
      /// parts and the open views, and the selected part gets back its matrix from before manual
      /// alignment.
      /// </summary>
      private async Task UndoManualRegistrationOfSelectedRegistrationObject(Jaw jaw, Scene scene, DicomRegistrationInformation regInfo, DicomScan dicomObject)
      {
         if (m_processor == null || jaw == null || scene == null || regInfo == null || m_processor.SelectedRegistrationToothPart == null || dicomObject == null) return;

         try
         {
            m_processor.CheckAndRequestTransformationOfViewerObjectsOnDemand(scene, scene.ViewerObjects);
            // Waits until no pause is requested before any matrix is changed.
            while (PauseAsyncOperation)
            {
               await Task.Delay(RegisterDicomProcessorBase.TASK_TIME_DELAY_UNIT_NEXT_PAUSE_CHECK);
            }

            m_processor.IsDistanceColoringUpdateRequired = true;

            if (regInfo.RegistrationInfluencedManually)
            {
               // Multiplying by the inverse cancels the manual step. The same inverse goes to the
               // other parts, the DICOM matrix and every open view, so they stay aligned with each
               // other.
               Matrix4 invertedManualTransformation = regInfo.ManualRegistrationMatrix.Inverse();
               m_processor.ApplyDicomTransformationToOtherParts(
                  invertedManualTransformation,
                  regInfo,
                  jaw,
                  scene.ViewerObjects,
                  scene);
               dicomObject.MatrixToWorld = dicomObject.MatrixToWorld * invertedManualTransformation;
               OpenedImplantPlanningViews.ForEach(ipv => ipv.UpdateViewAfterPrimaryDicomObjectWasTransformed(invertedManualTransformation));
               // Reset to identity so a later undo applies no further correction.
               regInfo.ManualRegistrationMatrix = Matrix4.Identity;
            }
            // Applied even when no manual DICOM transform was recorded, so the part always returns
            // to its stored pre-alignment position.
            m_processor.SelectedRegistrationToothPart.MatrixToWorld = m_processor.MatrixToWorldOfSelectedRegistrationObjectBeforeManualAlignment;
            UpdatePanoramaIntersectionLineRenderEffect(m_processor.SelectedRegistrationToothPart);
            SetSelectedRegistrationObjectToUndoRedoControl(m_processor.SelectedRegistrationToothPart);
         }
         catch (UserBreakException ube)
         {
         }
      }

      /// <summary>
      /// Runs three-point registration only when all markers are set; otherwise
      /// IntelligentOptionSelector is called instead.
      /// </summary>
      private async void StartThreePointRegistrationProcess()
      {
         if (m_processor == null || RegInfo == null) return;

         try
         {
            if (AllMarkersDefined)
            {
               // Locks marker setting before awaiting, so markers cannot change while registration
               // runs.
               CurrentMarkerSettingState = RegisterDicomProcessorMarkerSettingState.Lock;

               await StartThreePointRegistration(
                  DicomObject,
                  RegInfo,
                  m_processor.SelectedRegistrationToothPart,
                  GetScene(),
                  ((IProcessorControl)this).GetJaw());
            }
            else
            {
               IntelligentOptionSelector();
            }
         }
         catch (UserBreakException ube)
         {
         }
      }

      /// <summary>
      /// Starts best-fit matching with the current DICOM object, RegInfo, selected part, scene and
      /// jaw.
      /// </summary>
      private async void StartBestFitRegistrationProcess()
      {
         if (m_processor == null) return;

         try
         {
            await StartBestFitMatchingAsync(DicomObject, RegInfo, m_processor.SelectedRegistrationToothPart, GetScene(), ((IProcessorControl)this).GetJaw());
         }
         catch (UserBreakException ube)
         {
         }
      }

      /// <summary>
      /// Extracts or reuses the registration mesh, then on success updates the visualization preset
      /// for the current state and opens the mesh edit control.
      /// </summary>
      private async void StartBFRImprovements()
      {
         if (m_processor == null) return;

         using (var hourGlass = new HourGlassHolder())
         {
            bool brfImprovementSuccess = false;
            // Stays true while the extraction runs and is cleared in the finally block on every
            // path.
            IsBFRImprovementsRunning = true;
            try
            {
               brfImprovementSuccess = await ExtractDicomRegistrationMeshAsync(
                  m_processor.SelectedRegistrationToothPart,
                  DicomObject,
                  RegInfo);

               if (brfImprovementSuccess)
               {
                  UpdateImplantPlanningVisualizationPreset(m_processor.CurrentProcessorState);
                  OpenDicomRegistrationMeshEditProcessorControl();
               }
            }
            catch (UserBreakException ube)
            {
               brfImprovementSuccess = false;
            }
            catch (Exception e)
            {
               // Any other exception also counts as failure, so the finally block resets the mesh.
               brfImprovementSuccess = false;
            }
            finally
            {
               // Marks the helper as no longer running, whatever way the step ended.
               if (((IProcessorControl)this).AsyncAwaitHelper != null)
               {
                  ((IProcessorControl)this).AsyncAwaitHelper.IsRunning = false;
               }

               IsBFRImprovementsRunning = false;
               if (!brfImprovementSuccess)
               {
                  // A failed or cancelled run discards the registration mesh.
                  ResetDicomRegistrationMesh();
               }
            }
         }
      }

      /// <summary>
      /// Returns to the non-registration state after any pause, then refreshes the marked surface
      /// region drawn on the registration object. Skipped when processing has not started.
      /// </summary>
      private async void ResetFromRegistrationEvaluationState()
      {
         if (m_processor == null || m_processor.CurrentProcessorState == RegisterDicomProcessorState.NotStarted || RegInfo == null || RegInfo.SelectedRegistrationObject == null) return;

         try
         {
            m_processor.CheckAndRequestTransformationOfViewerObjectsOnDemand(GetScene(), GetScene().ViewerObjects);
            while (PauseAsyncOperation)
            {
               await Task.Delay(RegisterDicomProcessorBase.TASK_TIME_DELAY_UNIT_NEXT_PAUSE_CHECK);
            }
            m_processor.RestoreToNonRegistrationState(((IProcessorControl)this).GetJaw(), GetScene(), DicomObject, RegInfo);

            UpdateMarkedSurfaceRegionVisualizationOnRegistrationObject();
         }
         catch (UserBreakException ube)
         {
         }
      }

      /// <summary>
      /// Allowed only from the manual or best-fit registration state; in any other state nothing
      /// happens.
      /// </summary>
      private async void ResetToThreePointRegistrationState()
      {
         if (m_processor == null ||
            (m_processor.CurrentProcessorState != RegisterDicomProcessorState.ManualRegistrationState &&
             m_processor.CurrentProcessorState != RegisterDicomProcessorState.BestFitRegistrationState))
         {
            return;
         }

         try
         {
            m_processor.CheckAndRequestTransformationOfViewerObjectsOnDemand(GetScene(), GetScene().ViewerObjects);
            while (PauseAsyncOperation)
            {
               await Task.Delay(RegisterDicomProcessorBase.TASK_TIME_DELAY_UNIT_NEXT_PAUSE_CHECK);
            }

            // When manual changes were made since the processor started, the user must agree to
            // discard them; declining leaves every state unchanged.
            if (m_processor.IsRegistrationInfluencedManuallySinceProcessorStart)
            {
               var closing = AskToRejectManualRegistration();
               if (!closing)
               {
                  return;
               }

               // Awaited, so the manual step is undone (after any pause) before the restore below.
               await UndoManualRegistrationOfSelectedRegistrationObject(((IProcessorControl)this).GetJaw(), GetScene(), RegInfo, DicomObject);
            }

            // Taken before the restore call, so the views below get the inverse of the best-fit
            // matrix as it stood before restoring.
            Matrix4 inverseBFR = RegInfo.BestFitRegistrationMatrix.Inverse();

            m_processor.RestoreToThreePointRegistrationState(
               DicomObject,
               RegInfo,
               ((IProcessorControl)this).GetJaw(),
               GetScene(),
               false);

            // Tells each open view the DICOM object moved by the inverse best-fit transform.
            OpenedImplantPlanningViews.ForEach(ipv => ipv.UpdateViewAfterPrimaryDicomObjectWasTransformed(inverseBFR));
         }
         catch (UserBreakException ube)
         {
         }
      }

      /// <summary>
      /// Same flow as StartBFRImprovements, but on success it opens the registration marker tool
      /// instead of the mesh edit control.
      /// </summary>
      private async void StartBFRImprovementsForMarkerTool()
      {
         if (m_processor == null) return;

         using (var hourGlass = new HourGlassHolder())
         {
            bool brfImprovementSuccess = false;
            IsBFRImprovementsRunning = true;
            try
            {
               brfImprovementSuccess = await ExtractDicomRegistrationMeshAsync(
                  m_processor.SelectedRegistrationToothPart,
                  DicomObject,
                  RegInfo);

               if (brfImprovementSuccess)
               {
                  UpdateImplantPlanningVisualizationPreset(m_processor.CurrentProcessorState);
                  OpenRegistrationMarkerTool();
               }
            }
            catch (UserBreakException)
            {
               brfImprovementSuccess = false;
            }
            catch (Exception)
            {
               brfImprovementSuccess = false;
            }
            finally
            {
               if (((IProcessorControl)this).AsyncAwaitHelper != null)
               {
                  ((IProcessorControl)this).AsyncAwaitHelper.IsRunning = false;
               }

               IsBFRImprovementsRunning = false;
               if (!brfImprovementSuccess)
               {
                  ResetDicomRegistrationMesh();
               }
            }
         }
      }
      #endregion

   }
}
