/*
 * Commits the virtual tooth setup when cancel() is called. It first applies the current step's
 * transformations and stores the intermediate steps and Fipos Rx data in the jaw's ortho data. It
 * then resets and rebuilds the gingiva and, when only initial setups exist, may delete newly
 * planned ortho parts. Next it generates restorative tooth models and may save the tooth models
 * and the scene. It returns false only when the user cancels tooth model saving, and then CleanUp
 * is not reached.
 */
#nullable disable

using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalData.SolverenOrtho;
using DentalGUIHelper;
using DentalHelperLib;
using DentalHelperLib.Ortho;
using DentalNesting;
using DentalProcessors;
using DentalProcessors.ViewModels.Interface;
using DentalProcessors.Views;
using DentalServices;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using Color = System.Windows.Media.Color;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace DentalProcessorControls.Ortho
{
	internal partial class OrthoVirtualSetupViewModel : ProcessorViewModelBase<OrthoVirtualSetupProcessor>
	{
    
    
		public override async Task<bool> cancel()
		{
			// A pending step generation from Fipos is cancelled before the current step is
			// finalized.
			await CancelAddStepFromFiposGenerator();
			if (_currentStep != null)
			{
        // Apply the final transformations to _currentStep
        ApplyTransformations();
        // Only steps not flagged as the initial setup get their step info refreshed.
        if (_currentStep.IsInitialSetup != true)
        {
          UpdateStepInfo(_currentStep);
        }
        // Records which intermediate step was active when the setup was committed.
        Jaw.OrthoData.IntermediateStepGuid = _currentStep.Guid;
      }

      ShowMovedTeethNotification();

      _dataManager.StoreStepsInMeshData(IntermediateSteps);
      Jaw.OrthoData.FiposRxDataList.AddRange(_fiposRxDataList);

      // Read once before any parts are removed, and used below to decide whether newly planned
      // parts are deleted.
      var hasNonInitialSteps = HasNonInitialSteps;

      //manually remove align control and its symmetric counterparts from _teeth Skeleton as align probes will be removed already for the segmentation controls.
      if (this._alignControl != null)
      {
        this._alignControl.ChildObjectRemoveAll();
      }

      // Union merges upper and lower segmented teeth so each part appears only once.
      foreach (var tp in GetSegmentedTeethInJaw(true).Union(GetSegmentedTeethInJaw(false)))
      {
        //Resets the gingiva parts to have correct alignment after changed repositions of other intermediate steps.
        if (tp.PartType == ToothPartType.GINGIVA || tp.PartType == ToothPartType.OLD_GINGIVA)
        {
          tp.MatrixToWorld = Matrix4.Identity;
        }
      }

      // Gingiva is rebuilt only for jaw sides that have applicable teeth; if only lower teeth
      // apply, only UpdateGingiva(false) runs.
      if (m_processor.ApplicableTeethUpper.Count > 0)
      {
        UpdateGingiva(true);
      }

      if (m_processor.ApplicableTeethLower.Count > 0)
      {
        UpdateGingiva(false);
      }

      using (new HourGlassHolder())
      {
        // Delete new Ortho Plan teeth that did not exist before 
        if (Config.ApplicationSettings.OrthoVirtualToothSetupWhenOnlyInitialToothSetupsAreThereRemoveNewOrthoPlannedTooth && !hasNonInitialSteps)
        {
          foreach (var tooth in GetJaw().Teeth)
          {
            // Only teeth that have a backup are examined, so teeth without one keep all their
            // parts.
            if (m_processor.UndoActionBackup.GetExistingBackupToothForNumber(tooth.ToothNumber) != null)
            {
              foreach (var part in tooth.GetPartsOfTypes(ToothPartTypeCollection.OrthoPartsForAnOrthoRestorativePlan))
              {
                if (!m_processor.UndoActionBackup.IsPartInBackupByReferenceCheckOnly(part)) // if the part doesn't exist in the backup we simply remove it, although this isn't strictly necessary it makes the behavior more transparent
                {
                  // The part is detached from its tooth before it is disposed.
                  part.RemovePart();
                  part.Dispose();
                }
              }
            }
          }
        }

        Dictionary<int, ToothPart> generatedToothLibraryList = null;

        // The result is captured in the closure and is read only after the awaited call completes.
        await AsyncAwaitHelper.callFuncAsync(() =>
				  {
					  generatedToothLibraryList = GenerateOrthoPlanRestorativeToothModels();
				  });

        // A null or empty result skips the notification.
        if (generatedToothLibraryList is { Count: > 0 })
        {
          SolverenNotification.Show(Config.Translation.StringFormat("OrthoVirtualToothSetupGenerateOrthoPlanRestorativeToothModelsInformation", ToothList.ToothNumbersForDisplay(generatedToothLibraryList.Values, true)),
            Title, MessageBoxImage.Information, true);
        }

        foreach (var tooth in m_processor.ApplicableTeeth)
        {
          foreach (var allPart in tooth.GetPartsOfTypes(ToothPartTypeCollection.OrthoPlanRestorativeToothModels))
          {
            // Both placement processor types share one setting, while freeform is cleared under
            // its own setting.
            if (Config.ApplicationSettings.OrthoRestorativeTriggerCorrectPlacementAfterVirtualSetup)
            {
              allPart.ClearProcessorsUsed(typeof(OrthoRestorativesCorrectPlacementProcessor));
              allPart.ClearProcessorsUsed(typeof(CorrectPlacementProcessor));
            }

            if (Config.ApplicationSettings.OrthoRestorativeTriggerFreeformAfterVirtualSetup)
            {
              allPart.ClearProcessorsUsed(typeof(FreeformProcessor));
            }
          }
        }

        if (ApplicationSettings.OrthoSaveToothModels && ApplicationSettings.OrthoSaveToothModelsAfterVirtualSetup)
        {
          // The save call sets this through ref when the user aborts saving.
          bool cancel = false;

          await AsyncAwaitHelper.callFuncAsync(() =>
          {
            ScanInfoWriter.SaveToothModelsAutomaticallyToProjectDirIfPossible(GetJaw(), m_processor.GetAllPartsToModify(true), true, cancel: ref cancel);
          });

          //saving cancelled -> don't finish virtual tooth set
          if (cancel)
          {
            // Returning here skips the scene autosave, the second notification and CleanUp.
            return false;
          }
        }

        // autoSaveScene is optional, and a null delegate is treated as an already completed task.
        await (autoSaveScene?.Invoke() ?? Task.CompletedTask);
      }

      ShowMovedTeethNotification();

      // CleanUp is reached only when no saving was cancelled.
      CleanUp();

      return true;
		}
	}
}
