/*
 * Accepts a placement correction by running three checks in order (pending contact point moves,
 * tooth angle limits, preform intrusions) and returning false at the first that fails. Only when
 * all pass does it finalize the processor's action, deactivate and shut down the control, and
 * possibly autosave.
 */
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using GalaSoft.MvvmLight.Messaging;
using MaterialDesignThemes.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for CorrectPlacementProcessorControlNew.xaml
    /// </summary>
    public partial class CorrectPlacementProcessorControlNew : IProcessorControl
    {
        private async Task<bool> AcceptPlacementCorrectionAsync()
        {
            if (m_processor == null)
            {
                throw new Exception("Tried to accept placement correction, but processor is null");
            }
            // The contact point check runs only when the dirty list holds entries, so a null or
            // empty list counts as passing.
            if (contactPointEditorMeshDirtyList != null && contactPointEditorMeshDirtyList.Count > 0 && !CorrectPlacementProcessorControl.MoveContactPointAccept(contactPointEditorMeshDirtyList))
            {
                return false;
            }
            if (!CorrectPlacementProcessor.CheckToothAngleLimits(m_processor.GetAllPartsToModify(true), true))
            {
                return false;
            }
            if (CorrectPlacementProcessor.FindBadPreformIntrusions(m_processor.ApplicableTeeth, true))
            {
                return false;
            }
            // The processor's action is finalized before the control is shut down.
            m_processor.FinalizeAction();
            m_IsActive = false;
            ShutDownProcessorControl();
            // Autosave needs the setting on and either a recorded change or wizard use.
            if (Config.ApplicationSettings.AutoSaveSceneOnImportantSteps && (changedSomething || IsInsideWizard))
            {
                await AutoSaveSceneToProjectDirForProcessorAsync(true, true, null);
            }
            return true;
        }
    }
}
