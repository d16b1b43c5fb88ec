/*
 * Handles the margin-tool result, the close request and mouse clicks in the secondary scene for
 * the reconstruction editor. The nested margin control builds a tooth part from either a free
 * closed line or the manual preparation margin, and returns a result that the processor's own
 * success value can override. The close handler first blocks while a host window is open and
 * closes any running sub-control. It then sets the event's Cancel flag from the user's answers
 * about missing construction types and unsaved changes. The scene handlers use the checked mode
 * button to decide what a click does: add an implant, open the margin editor or set the insertion
 * direction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using DentalBaseDotNet;
using DentalData;
using DentalNesting;
using DentalConfig;
using DentalProcessors;

using System.Threading.Tasks;

namespace DentalProcessorControls.NestingControls
{
  public partial class EditReconstructionControl : UserControl, IDisposable
	{   
    public partial class NestingPreparationMarginProcessorControl : PreparationMarginProcessorControl
		{
      /// <summary>
      /// Returns false straight away when the processor is not a nesting margin processor or no
      /// tooth is current. If an exception is thrown, it is reported, a message box is shown and
      /// the local result stays false.
      /// </summary>
      public async Task<bool> callNestingPreparationMarginResultHandlerAsync()
      {
        NestingPreparationMarginProcessor nestingProcessor = this.Processor as NestingPreparationMarginProcessor;
        if (nestingProcessor == null)
        {
          return false;
        }
        // Cleared before the work starts so that a value left over from an earlier call cannot
        // override this result at the return; a value set during this run takes precedence over
        // the local result.
        nestingProcessor.NestingPreparationMarginResultHandlerSuccess = null;
        bool currentProcessorResult = false;
        try
        {
          var t = this.CurrentTooth;
          if (t == null)
          {
            return false;
          }
          // Both builders receive false, so neither is asked to write features into the scan data.
          bool writeFeaturesToScanData = false;
          // The free line is used only when detection is off and the closed free line has at least
          // three points. Otherwise the manual preparation margin is used, and with neither the
          // result is false.
          if (!(this.btnDetect.IsChecked == true) && (this.DrawInterfaceFreeClosed != null && this.DrawInterfaceFreeClosed.RenderPoints.Count > 2))
          {
            ToothPart tp = null;
            await this.AsyncAwaitHelper.callFuncAsync(() => tp = this.createToothFromFreeline(t, writeFeaturesToScanData));
            // Records on the tooth part that this controller's type was used, setting the mark
            // only if it is not already there.
            if ((tp != null) && (!tp.GetProcessorsUsed(this.thisProcessorController.GetType())))
            {
              tp.SetProcessorsUsed(this.thisProcessorController.GetType());
            }
            currentProcessorResult = true;
          }
          else if (this.PreparationMargin != null)
          {
            ToothPart tp = null;
            await this.AsyncAwaitHelper.callFuncAsync(() => tp = this.createToothFromManualLine(t, writeFeaturesToScanData));
            if ((tp != null) && (!tp.GetProcessorsUsed(this.thisProcessorController.GetType())))
            {
              tp.SetProcessorsUsed(this.thisProcessorController.GetType());
            }
            currentProcessorResult = true;
          }
          else
          {
            currentProcessorResult = false;
          }
        }
        catch (Exception e)
        {
          ErrorReporting.HandleException(e);
          SolverenMessageBox.Show(ConfigBase.Translation["PreparationMarginProcessor.CutOperationFailed"], ConfigBase.Translation[this.Title], MessageBoxButton.OK, MessageBoxImage.Hand);
        }
        return nestingProcessor.NestingPreparationMarginResultHandlerSuccess.GetValueOrDefault(currentProcessorResult);
      }

      /// <summary>
      /// Only forwards the cut-control cancel check and returns its answer unchanged.
      /// </summary>
      public async Task<bool> checkCanCancalPreparationMarginDrawInterfaceAsync()
      {
        bool res = await this.checkCanCancelCutControlAsync();
        return res;
      }
		}


    /// <summary>
    /// Raised on a close request; every branch that should keep the window open does so by setting
    /// e.Cancel to true.
    /// </summary>
    private async void ai_EditReconstructionControl_Unhandled(object sender, CancelEventArgs e)
    {
      bool wasStartedInCurrentControlMode = false;
      // Skips the usual questions only when the None button exists and is unchecked and a main
      // bridge axis is defined. In that case the handler moves to the final step and cancels the
      // close further down.
      bool canceledFromCurrentControlMode =  Nesting_EditReconstruction_SetNoneButton!=null &&  (this.Nesting_EditReconstruction_SetNoneButton.IsChecked==false);
      if (canceledFromCurrentControlMode)
      {
        bool mainBridgeAxisWasDefined = this.IsMainBridgeAxisDefined;
        canceledFromCurrentControlMode=mainBridgeAxisWasDefined;
      }
      // While a tool window is hosted, closing is refused and the user is told which window to
      // close first.
      if ((this.currentControlHostWindow!=null) && (this.Reconstruction!=null) && (e!=null && !e.Cancel))
      {
        SolverenMessageBox.Show(ConfigBase.Translation["PleaseCloseWindow"] + " : " + this.currentControlHostWindow.Title);
        e.Cancel=true;
        return;
      }

      // A running sub-control is closed with true first; if that fails, it is tried again with
      // false, and a second failure is reported without stopping the close. The flag set here lets
      // a later cancel restart the mode.
      if (this._control!=null)
      {
        wasStartedInCurrentControlMode=true;
        bool canceledFromRootWindowButton=await this.CloseCurrentControl(true);
        if (!canceledFromRootWindowButton)
        {
          bool dummy2=await this.CloseCurrentControl(false);
          if (dummy2==false)
          {
            ErrorReporting.HandleException(new Exception("NestingEditReconstructionControlCloseCurrentControlFailed"), false);
          }
        }
      }

      if (canceledFromCurrentControlMode) 
      {
        TransitionToFinalStep(); e.Cancel=true; return;
      }

      // The remaining questions apply only when a reconstruction and a secondary object exist and
      // nothing has cancelled the close yet.
      if (this.Reconstruction!=null && e!=null && e.Cancel==false && this.SecondaryObject!=null) 
      {
        if (this.EditMargins!=null)
        {
          // Stops at the first margin whose reconstruction type is undefined.
          bool allcomplete = true;
          foreach (EditMargin m in this.EditMargins)
          {
            if (!m.IsReconstructionTypeDefined) { allcomplete=false; break; }
          }
          if (allcomplete==false)
          {
            this.ClosedDialogWithInputPreparationTypesMissing = true;
            // The returned index follows the button order: 0 changes the types, 1 rejects and 2
            // cancels. Any other value leaves Cancel as it is and goes on to the modification
            // check.
            int result = MultiMessageBox.Show(ConfigBase.Translation ["NestingNotAllConstructionTypesAreDefined"]
                                              + Environment.NewLine
                                              + ConfigBase.Translation ["NestingNotAllConstructionTypesAreDefined.Description"] , 
                                              new string[] { "Nesting.ChangeConstructionType",
                                                             "Nesting.EditReconstructionControl.RejectChanges",
                                                             "Cancel" });
            if (result == 2) //cancel
            {
              e.Cancel = true; 
            }
            else if (result == 1) //reject
            { 
              // The extra confirmation appears only when the user has made modifications; pressing
              // Cancel there keeps the window open.
              if (this.HasUserModification && (MessageBoxResult.Cancel == SolverenMessageBox.Show(ConfigBase.Translation["NestingNotAllConstructionTypesAreDefined.Ignore"],
                       ConfigBase.Translation["NestingNotAllConstructionTypesAreDefined"], MessageBoxButton.OKCancel, MessageBoxImage.Hand)))
              {
                e.Cancel = true;
              }
              // Reject runs only when the confirmation prompt was not cancelled. The close goes
              // ahead only when the reject succeeds.
              bool rejectOk = !e.Cancel && this.Reject();
              if (rejectOk==false)
              {
                e.Cancel=true;
              }
              else {  return;  }
            }
            else if (result == 0) //change
            {
              // When forcing the types succeeds, the handler returns with Cancel still false; when
              // it fails, the close is cancelled.
              if (!this.ForceInputPreparationTypes())
              {
                e.Cancel = true;
              }
              else {  return;  }
            }
          }
          else
          {
            this.ClosedDialogWithInputPreparationTypesMissing = false;
          }
        }

        // Asked only for modifications that were not accepted already, and skipped when an earlier
        // step cancelled the close.
        if (this.HasUserModification && this.acceptDone==false && e.Cancel==false)
        {
          // Same index order as above: 0 accepts, 1 rejects and 2 cancels. Accept or reject
          // returns at once when it succeeds.
          int result = MultiMessageBox.Show("Nesting.EditReconstructionControl.ClosingQuestion", 
                          new string[] { "Nesting.EditReconstructionControl.AcceptChanges", 
                                         "Nesting.EditReconstructionControl.RejectChanges", 
                                         "Cancel" });
          if (result == 2)
          {
            e.Cancel=true;
          }
          if (result == 0)
          {
            if (!this.Accept()){
              e.Cancel=true;
            }
            else {  return;  }
          }
          if (result == 1)
          {
            if (!this.Reject()){
              e.Cancel=true;
            }
            else {  return;  }
          }
        }

        // The sub-control closed at the start is restarted, so a cancelled close leaves the editor
        // in the mode it was in.
        if (e.Cancel && wasStartedInCurrentControlMode)
        {
          this.RestartMode();
        }
      }
    }



    /// <summary>
    /// Acts only in add-implant mode, only on a left double-click and only while no tool window is
    /// hosted.
    /// </summary>
    private async void ai_SecondaryScene_ShapeDoubleClicked(object sender, ViewerMouseEventArgs argsMayBeNull)
    {
      if (argsMayBeNull != null && argsMayBeNull.ViewerObject != null)
      {
        if (this.currentControlHostWindow != null) { return; }
        {
          if (this.Nesting_EditReconstruction_AddImplantButton.IsChecked.GetValueOrDefault(false))
          {
            if (argsMayBeNull.Button != System.Windows.Forms.MouseButtons.Left) { return; }
            if (null!=this.EditMargins)
            {
              var vo = argsMayBeNull.ViewerObject;
              foreach (EditMargin em in this.EditMargins)
              {
                // The clicked object is matched by reference against each margin's preparation
                // object or mesh curve. The implant is added for the first match only.
                if (object.ReferenceEquals(em.PreparationObject, vo) || object.ReferenceEquals(em.MeshCurveObject, vo))
                {
                  await this.Nesting_EditReconstruction_AddImplant(em);
                  return;
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// A right-click on a margin curve opens the margin editor, but only while Modify Margins is
    /// checked.
    /// </summary>
    private async void ai_SecondaryScene_ShapeRightMouseDown(object sender, ViewerMouseEventArgs argsMayBeNull)
    {
      if (argsMayBeNull != null && argsMayBeNull.ViewerObject != null && !argsMayBeNull.IgnoreFurtherEvents && (this.currentControlHostWindow == null))
      {
        DentalBaseDotNet.MeshCurveObjectDotNet ms = argsMayBeNull.ViewerObject as DentalBaseDotNet.MeshCurveObjectDotNet;
        if (null!=ms)
        {
          EditMargin em = ms.Tag as EditMargin;
          if (null!=em)
          {
            if (this.Nesting_EditReconstruction_ModifyMarginsButton != null && this.Nesting_EditReconstruction_ModifyMarginsButton.IsChecked.GetValueOrDefault(false))
            {
              // Marks the event as handled; the point-picker handler checks this flag and ignores
              // the event.
              argsMayBeNull.IgnoreFurtherEvents=true;
              if (this.currentControlHostWindow==null)
              {
                await this.ShowEditMarginTool(em);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Only left clicks on a tooth part tagged with an edit margin are handled. Modify Margins
    /// takes priority over the insertion-direction mode.
    /// </summary>
    private async void ai_SecondaryScene_ShapePointPickerClicked(object sender, ViewerMouseEventArgs argsMayBeNull)
    {
      if (argsMayBeNull != null && argsMayBeNull.ViewerObject != null && (this.currentControlHostWindow == null))
      {
        if (argsMayBeNull.IgnoreFurtherEvents) return;
        if (argsMayBeNull.MouseEventArgs.Button != System.Windows.Forms.MouseButtons.Left) return;
        ToothPart selectedTp = argsMayBeNull.ViewerObject  as ToothPart;
        if (null!=selectedTp)
        {
          EditMargin em = selectedTp.Tag as EditMargin;
          if (null!=em)
          {
            if (this.Nesting_EditReconstruction_ModifyMarginsButton != null && this.Nesting_EditReconstruction_ModifyMarginsButton.IsChecked.GetValueOrDefault(false))
            {
              argsMayBeNull.IgnoreFurtherEvents=true;
              if (this.currentControlHostWindow==null)
              {
                await this.ShowEditMarginTool(em);
              }
            }
            else if ((em.m_AxisInsertionEditInterface!=null) && (this.Nesting_EditReconstruction_SetInsertionDirectionButton != null)) 
            {
              if (this.Nesting_EditReconstruction_SetInsertionDirectionButton.IsChecked.GetValueOrDefault(false))
              {
                // The modifier keys are compared for equality, so each flag is true only when that
                // key is pressed on its own.
                bool all   = System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control;
                bool zaxis = System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift;
                // With Control alone, the margin's own insertion axis is used; with Shift alone,
                // the current view direction is used. With both keys or neither, the direction is
                // left unchanged.
                if (all || zaxis)
                {
                  Vec3 dummy = this.SecondaryScene.ViewDirection;
                  if (all && zaxis)
                  {
                    dummy = Vec3.AxisZ;
                  }
                  else 
                  {
                    if (all) 
                    {
                      dummy = em.AxisInsertion;
                    }
                  }
                  // The direction is stored for the margin's tooth first. The modification-done
                  // handler then runs under the hourglass, and the scene is redrawn after that so
                  // the new axis is shown.
                  em.m_AxisInsertionEditInterface.SetCurrentInsertionDirectionForTooth(em.Tooth, dummy);
                  using (HourGlassHolder hg = new HourGlassHolder())
                  {
                    this.ai_OnInsertionDirectionEditInterfaceModificationDone(em.m_AxisInsertionEditInterface,em.Tooth);
                  }
                  this.SecondaryScene.EnforceDrawNow();
                }
              }
            }
          }
        }
      }
    }
  } 
}
