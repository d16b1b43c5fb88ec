/*
 * Opens the jaw-correction tool window, tears it down again, and handles the undo and reapply
 * buttons for jaw-motion rearticulation and jaw-motion settings. CorrectJaws stops the timer and
 * disables the control. It saves the false-colour checkbox state and the plane parameters, reverts
 * any intersection-removal deformations, resets the transforms and shows a DentalToolWindow. That
 * window's Closing event runs deleteJawsCorrectionWindow. The handler saves or restores the planes
 * depending on the accepted or rejected state of the window's control, disposes that control,
 * re-enables this control and restores the checkboxes. Every click handler here swallows
 * UserBreakException, so a user abort ends the async void call quietly.
 */
namespace DentalProcessorControls
{
  using System.ComponentModel;
  using System.Threading.Tasks;
  using System.Windows;

  using DentalBaseDotNet;
  using global::DentalGUIHelper;
  using global::DentalHelperLib;

  public partial class ArticulatorProcessorControl : IProcessorControl, IAcceptedOrRejected
  {
    private async Task CorrectJaws(object sender)
    {
      // An open tooth-selection window blocks the correction, and the method returns before the
      // control is disabled or the timer stopped.
      if (this.m_ArticulatorToothSelectWindow != null)
      {
        return;
      }

      if (this.m_Timer != null)
      {
        this.m_Timer.Stop();
      }

      // The control stays disabled while the tool window is open and is re-enabled by the
      // Closing handler, or at once if the selection update is aborted.
      this.IsEnabled = false;

      // The articulator is refreshed first only when the call comes from CorrectJawsButton. An
      // abort re-enables the control and rethrows, so no window opens and the click handler
      // absorbs the exception.
      if (ReferenceEquals(sender, this.CorrectJawsButton))
      {
        try
        {
          await this.UpdateArticulatorFromSelection(this.CorrectJawsButton);
        }
        catch (UserBreakException)
        {
          this.IsEnabled = true;
          throw;
        }
      }

      // A checked false-colour bar is remembered and then unchecked for the correction; null means
      // the Closing handler has nothing to restore.
      this._falseColorBarCheckedBeforeCorrectJaws = null;
      if (this.panel_anatomicDistanceFalseColorBar.Visibility == Visibility.Visible)
      {
        if (this.cb_anatomicDistanceFalseColorBar.IsChecked.GetValueOrDefault())
        {
          this._falseColorBarCheckedBeforeCorrectJaws = this.cb_anatomicDistanceFalseColorBar.IsChecked;
          this.cb_anatomicDistanceFalseColorBar.IsChecked = false;
        }
      }

      // This stays null when the articulator checkbox is hidden; a visible but indeterminate
      // checkbox counts as true.
      bool? showArticulator = null;
      if (this.checkBoxShowArticulator.Visibility == Visibility.Visible)
      {
        showArticulator = this.checkBoxShowArticulator.IsChecked.GetValueOrDefault(true);
      }

      CorrectJawsProcessorControl correctJawsControl = new CorrectJawsProcessorControl(this.GetScene(), this.m_processor, showArticulator);

      // This callback lets the correction control hand back any planes tool it generates.
      correctJawsControl.OnArticulatorPlanesToolGeneration = this.SetArticulatorPlanesTool;

      // The current plane parameters are stored so a rejected correction can restore them in the
      // Closing handler.
      if (this._articulatorPlanesTool != null)
      {
        this._articulatorPlanesTool.StorePlaneParameters(this.GetJaw().AllParts);
      }

      this.m_ArticulatorJawCorrectionWindow = new DentalToolWindow(
        Window.GetWindow(this), 
        this.GetScene(),
        correctJawsControl,
        "Articulator Jaw Correction", 
        "ArticulatorToothSelectionWindow",
        true);

      // A previous intersection-removal result is reverted on the meshes and discarded, and its
      // distance panel hidden, before the transforms are reset.
      if (this.m_RemoveIntersectionsBetweenJawScanData_Result != null)
      {
        this.m_RemoveIntersectionsBetweenJawScanData_Result.UndoDeformationsOnMeshes();
        this.m_RemoveIntersectionsBetweenJawScanData_Result.Dispose();
        this.m_RemoveIntersectionsBetweenJawScanData_Result = null;

        if (this.panel_anatomicDistanceFalseColorBar.Visibility == Visibility.Visible)
        {
          this.panel_anatomicDistanceFalseColorBar.Visibility = Visibility.Hidden;
        }
      }

      this.m_processor.ResetToInitialTransMatrices(true);

      this.m_ArticulatorJawCorrectionWindow.Closing += this.deleteJawsCorrectionWindow;

      // The helper-planes state is read before the checkbox is forced off, so the planes are
      // handed to the correction control after Show only if they were visible.
      bool helperPlanesChecked = this.checkBoxShowHelperPlanes.IsChecked.GetValueOrDefault();
      if (this.ArticulatorShowHelperPlanesCheckbox)
      { // Uncheck checkbox
        using (this._lockTocken = new ArticulatorHelperPlanesCheckboxCheckedLockToken ())
        {
          this.checkBoxShowHelperPlanes.IsChecked = false;
        }
      }

      this.m_ArticulatorJawCorrectionWindow.Show();
      this.m_ArticulatorJawCorrectionWindow.Activate();

      if (this.ArticulatorShowHelperPlanesCheckbox && helperPlanesChecked)
      {
        correctJawsControl.InitArticulatorPlanes(this._articulatorPlanesTool);
      }

      this.m_ArticulatorJawCorrectionWindow.ContentRendered += this.ask;
    }

    private async void CorrectJawsButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        await this.CorrectJaws(sender);
      }
      catch (UserBreakException)
      {
      }
    }

    /// <summary>
    /// Runs when the correction window closes. The window field is still set here and is cleared
    /// only after its control is disposed.
    /// </summary>
    private async void deleteJawsCorrectionWindow(object sender, CancelEventArgs e)
    {
      if (this.m_processor == null)
        return;
      if (this.m_Timer != null)
      {
        this.m_Timer.Stop();
      }

      // The accepted and rejected checks are independent: acceptance writes the planes into the
      // parts to modify, and rejection restores the parameters stored when the window opened.
      if (((this.m_ArticulatorJawCorrectionWindow.Control as IAcceptedOrRejected).IsAccepted))
      {
        if (this._articulatorPlanesTool != null)
        {
          this._articulatorPlanesTool.SavePlanesData(((IProcessor)this.m_processor).GetAllPartsToModify(false));
        }
      }

      if (((this.m_ArticulatorJawCorrectionWindow.Control as IAcceptedOrRejected).IsRejected))
      {
        if (this._articulatorPlanesTool != null)
        {
          this._articulatorPlanesTool.RestorePlaneParameters(this.GetJaw().AllParts);
        }
      }

      ((CorrectJawsProcessorControl)this.m_ArticulatorJawCorrectionWindow.Control).ResetFreeforming();
      ((CorrectJawsProcessorControl)this.m_ArticulatorJawCorrectionWindow.Control).RemoveArticulationPlane();
      ((CorrectJawsProcessorControl)this.m_ArticulatorJawCorrectionWindow.Control).Dispose();
      this.m_ArticulatorJawCorrectionWindow = null;
      
      this.IsEnabled = true;

      // With no helper, or no GUI-state operation running, the running-changed handler is invoked
      // directly with IsRunning false.
      if ((this.AsyncAwaitHelper == null) || (!this.AsyncAwaitHelper.IsRunningGUIState))
      {
        this.AsyncHelper_OnIsRunningChanged(this, new global::DentalHelperLib.AsyncAwaitHelper.AsyncToggledEventArgs { IsRunning = false });
      }

      // This restores the checked state saved in CorrectJaws only while the panel is still
      // visible. The saved value is then cleared whether or not it was applied.
      if (this.panel_anatomicDistanceFalseColorBar.Visibility == Visibility.Visible)
      {
        if (this._falseColorBarCheckedBeforeCorrectJaws.HasValue)
        {
          this.cb_anatomicDistanceFalseColorBar.IsChecked = this._falseColorBarCheckedBeforeCorrectJaws.Value;
        }
      }

      // After a correction, the jaw-motion articulation can be reapplied but no longer undone.
      this.bJawMotionModelArticulationReapply.Visibility = Visibility.Visible;
      this.bJawMotionModelArticulationUndo.Visibility = Visibility.Hidden;

      this._falseColorBarCheckedBeforeCorrectJaws = null;

      if (this.checkBoxShowArticulator.Visibility == Visibility.Visible)
      {
        if (this.checkBoxShowArticulator.IsChecked.HasValue)
        {
          // The checkbox is synced to the processor with both handlers detached, so the sync does
          // not trigger the handler's own reaction.
          if (this.checkBoxShowArticulator.IsChecked.Value != this.m_processor.isShowArticulatorMeshes())
          {
            this.checkBoxShowArticulator.Checked -= this.checkBoxShowArticulator_CheckedUnchecked;
            this.checkBoxShowArticulator.Unchecked -= this.checkBoxShowArticulator_CheckedUnchecked;
            this.checkBoxShowArticulator.IsChecked = this.m_processor.isShowArticulatorMeshes();
            this.checkBoxShowArticulator.Checked += this.checkBoxShowArticulator_CheckedUnchecked;
            this.checkBoxShowArticulator.Unchecked += this.checkBoxShowArticulator_CheckedUnchecked;
          }
        }
      }

      if (this.ArticulatorShowHelperPlanesCheckbox)
      {
        this.checkBoxShowHelperPlanes.IsChecked = this.ArticulatorHelperPlanesCheckboxChecked;
      }

      this.RaisePropertyChanged("ArticulatorShowHelperPlanesCheckbox");
      try
      {
        // The refresh is skipped when cancelled. An abort clears AcceptPending, and otherwise a
        // pending accept runs in finally even if the refresh was skipped.
        if (!this.cancelled)
        {
          await this.UpdateArticulatorFromSelection(sender);
        }
      }
      catch (UserBreakException)
      {
        this.AcceptPending = false;
      }
      finally
      {
          if (this.AcceptPending)
          {
            this.Accept();
          }
      }
    }

    private async void JawMotionModelArticulationUndo_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // The container is hidden only after the undo and refresh complete; an abort leaves it
        // visible.
        this.m_processor.UndoRearticulateFromJawMotion();
        await this.UpdateArticulatorFromSelection(this);
        this.jawMotionModelArticulationContainer.Visibility = Visibility.Hidden;
      }
      catch (UserBreakException)
      {
      }
    }

    private async void JawMotionModelArticulationReapply_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // This is the same revert of intersection-removal deformations as in CorrectJaws, so the
        // rearticulation runs on the reverted meshes.
        if (this.m_RemoveIntersectionsBetweenJawScanData_Result != null)
        {
          this.m_RemoveIntersectionsBetweenJawScanData_Result.UndoDeformationsOnMeshes();
          this.m_RemoveIntersectionsBetweenJawScanData_Result.Dispose();
          this.m_RemoveIntersectionsBetweenJawScanData_Result = null;
          if (this.panel_anatomicDistanceFalseColorBar.Visibility == Visibility.Visible)
          {
            this.panel_anatomicDistanceFalseColorBar.Visibility = Visibility.Hidden;
          }
        }

        // The plane argument is null when no movement register info exists.
        this.m_processor.RearticulateFromJawMotion(this._MarkDataFromJawMotion, this._movementRegisterInfo?.Plane);
        await this.UpdateArticulatorFromSelection(this);

        // The undo and reapply buttons swap only after a successful refresh.
        this.bJawMotionModelArticulationReapply.Visibility = Visibility.Hidden;
        this.bJawMotionModelArticulationUndo.Visibility = Visibility.Visible;
      }
      catch (UserBreakException)
      {
      }
    }

    private async void JawMotionSettingsUndo_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        this.ResetJawMotionData();
        await this.UpdateArticulatorFromSelection(this);
        this.jawMotionSettingsContainer.Visibility = Visibility.Hidden;
        // The notification appears only if the refresh was not aborted.
        SolverenNotification.Show("Articulator.JawMotionArticulatorSettingsApplied.UndoExecuted", "Articulator.JawMotionArticulatorSettingsApplied.UndoExecuted.Title", MessageBoxImage.Information, true);
      }
      catch (UserBreakException)
      {
      }
    }
  }
}
