/*
 * Reacts to the end of the background loads of the material block library and the nesting queue,
 * lets the user show or deselect a block's CNC file, builds the tools context menu and manages the
 * tool windows it opens, and guards hiding of the material block library. Each tool window opener
 * first reuses an open window that hosts the same control type. Otherwise it records the type in
 * toolWindows, creates the processor or control, wraps it in a DentalToolWindow and attaches
 * dtw_Closing. dtw_Closing removes the recorded types again and rejects a hosted control that was
 * not accepted. Hiding the library, by button or by method, runs the library window's closing
 * handler with a fresh CancelEventArgs, so the same confirmation prompts decide whether it may
 * close.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.Windows.Media;
using DentalProcessorControls.NestingControls;
using DentalData;
using DentalData.Config;
using DentalHelperLib;
using DentalConfig;
using DentalBaseDotNet;
using DentalNesting;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;
using System.Windows.Threading;
using DentalGUIHelper;
using DentalProcessors;

namespace DentalProcessorControls.NestingControls
{
  /// <summary>
  /// Interaction logic for NestingGUI.xaml
  /// </summary>
  public partial class NestingGUI : UserControl, IDisposable, INotifyPropertyChanged
  {
    /// <summary>
    /// Clears the loading flag first, then carries out an auto-show that was requested while the
    /// load was still running (pending value 1).
    /// </summary>
    private void MaterialBlockLibrary_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      IsMaterialLibraryLoading = false;
      if (AutoShowBlockLibraryPending == 1)
        AutoShowBlockLibrary(true, true);
      if (IsMaterialLibraryVisible)
      {
        // Setting the flag off and on again gives any code that reacts to a change of this
        // property a fresh change now that the library has loaded.
        IsMaterialLibraryVisible = false;
        IsMaterialLibraryVisible = true;
      }
      // check if prototypes should be created
      if (ApplicationSettings.NestingMaterialBlockCreatePrototypesOnLoadIfRequired && _MaterialBlockLibrary != null)
        DentalNesting.MaterialBlockLibrary.CreatePrototypes(DentalData.Config.ApplicationSettings.MaterialBlockLibraryPrototypeDir, false, null, false);

      if (_NestingMaterialBlockLibraryView != null)
        _NestingMaterialBlockLibraryView.AutoProcessProducedBlocks();

      UpdateMaterialTypeFilterByReconstructionIfNoBlockIsLoaded();
    }

    /// <summary>
    /// Hides the queue progress indicator and enables both queue buttons only when the nesting
    /// queue is in use.
    /// </summary>
    private void NestingQueue_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (progressNestingQueue != null)
        progressNestingQueue.Visibility = Visibility.Collapsed;
      if (buttonShowNestingQueue != null) { buttonShowNestingQueue.IsEnabled = UseNestingQueue; buttonShowNestingQueue2.IsEnabled = UseNestingQueue; }

      // The status refresh is skipped while the block library is still loading asynchronously.
      if (NestingQueue != null && _MaterialBlockLibrary != null && !_MaterialBlockLibrary.IsLoadingAsync)
        NestingQueue.UpdateStatus();

      if (AutoShowNestingQueuePending == 1)
        AutoShowNestingQueue(true, true);
    }

    /// <summary>
    /// Keeps the queue status in step with changes to the material entries; it checks the backing
    /// field, so an unused or not yet created queue is not touched.
    /// </summary>
    private void MaterialEntries_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      if (UseNestingQueue && _NestingQueue != null)
        NestingQueue.UpdateStatus();
    }

    /// <summary>
    /// Creates the library lazily on first read when UseBlockLibrary is on; with it off this
    /// returns null, and callers must allow for that.
    /// </summary>
    public DentalNesting.MaterialBlockLibrary MaterialBlockLibrary
    {
      get
      {
        if (_MaterialBlockLibrary == null && UseBlockLibrary)
          InitMaterialBlockLibrary();
        return _MaterialBlockLibrary;
      }
    }

    /// <summary>
    /// A directory change is allowed when there is no nesting or it has no data, or when the user
    /// picked either of the two OK results (fine tuning available or unavailable).
    /// </summary>
    private bool IsAllowDirChange(DentalConfig.MultiMessageBox.MessageResult res)
    {
      return this.Nesting == null || !Nesting.HasData ||
          res == DentalConfig.MultiMessageBox.MessageResult.ButtonOKFineTuningAvailable ||
          res == DentalConfig.MultiMessageBox.MessageResult.ButtonOKFineTuningUnavailable; // OK
    }

    /// <summary>
    /// Shows a CNC file for a block, or deselects it when the same file is already shown. With
    /// cncFile null, the file is taken from the block's library entry, asking the user when there
    /// are several.
    /// </summary>
    private void ShowCNCFile(string fullPathOfMaterialBlock, string cncFile)
    {
      if (Nesting == null)
        return;

      if (ApplicationSettings.NestingShowCNCButtonsHiddenInGUIEverywhere)
      {
        Nesting.CNCFileObjectName = null;
        return;
      }

      // Reading MaterialBlockLibrary here may create the library; an unknown path yields a null
      // entry.
      DentalNesting.MaterialBlockLibraryEntry mbe = MaterialBlockLibrary == null ? null : MaterialBlockLibrary.FindEntryByFullPath(fullPathOfMaterialBlock);
      if (cncFile == null && mbe != null)
      {
        List<string> materialBlockCncFiles = mbe.CNCFileNames;
        if (materialBlockCncFiles == null || materialBlockCncFiles.Count == 0)
          return;
        if (materialBlockCncFiles.Count == 1)
          cncFile = materialBlockCncFiles[0];
        else
        {
          // Sorts newest first by last write time. A file whose time cannot be read counts as 0
          // ticks and ends up last. Math.Sign keeps the long difference from overflowing an int:
          // ta=100, tb=200 gives 1, so b comes before a.
          materialBlockCncFiles.Sort((a, b) =>
          {
            long ta = 0;
            try { ta = System.IO.File.GetLastWriteTimeUtc(a).Ticks; } catch { };
            long tb = 0;
            try { tb = System.IO.File.GetLastWriteTimeUtc(b).Ticks; } catch { };
            return Math.Sign(tb - ta);
          });
          // One slot more than there are files holds "Cancel"; the other labels read "1 :name", "2
          // :name" and so on.
          string[] materialBlockBuilds = new string[materialBlockCncFiles.Count + 1];
          for (int i = 0; i < materialBlockCncFiles.Count; i++)
            materialBlockBuilds[i] = (i + 1) + " :" + System.IO.Path.GetFileNameWithoutExtension(materialBlockCncFiles[i]);
          materialBlockBuilds[materialBlockCncFiles.Count] = "Cancel";
          int chosenBuildIndex = MultiMessageBox.Show("Nesting.ShowCNC", ContainerWindow, materialBlockBuilds);
          // Choosing Cancel returns index Count and is rejected by the upper bound, as is any
          // negative result.
          if (chosenBuildIndex < 0 || chosenBuildIndex >= materialBlockCncFiles.Count)
            return;
          cncFile = materialBlockCncFiles[chosenBuildIndex];
        }
      }

      // A missing file or path only clears the current selection here; the return comes in the try
      // block below.
      if (cncFile == null || fullPathOfMaterialBlock == null || !System.IO.File.Exists(cncFile))
        Nesting.CNCFileObjectName = null;

      // Asking again for the file that is already shown toggles it off.
      if (Nesting.CNCFileObjectName != null && Nesting.CNCFileObjectName == cncFile)
      {
        // deselect cnc file
        Nesting.CNCFileObjectName = null;
        return;
      }

      try
      {
        if (cncFile == null || !System.IO.File.Exists(cncFile))
          return;

        if (mbe != null && mbe.MachineDescriptorOnWrite != null)
        {
          string errorMessage = null;
          if (!mbe.MachineDescriptorOnWrite.IsShowCNCSupported)
          {
            errorMessage = DentalConfig.ConfigBase.Translation["Nesting.ShowCNCNotPossibleForThisMachine"];
          }
          else if (mbe.MachineDescriptorOnWrite.IsShowCNCSupportedWithAPTFileOnly)
          {
            // Machines that show CNC only from APT data need the companion "<cncFile>.apt_temp"
            // next to the file and the setting that allows loading such files.
            if (!System.IO.File.Exists(cncFile + ".apt_temp") || !ApplicationSettings.NestingLoadCNC_APT_Temp_Files)
              errorMessage = DentalConfig.ConfigBase.Translation["Nesting.ShowCNCNotPossibleForThisMachine"] + " (apt_temp)";
          }
          if (!string.IsNullOrEmpty(errorMessage))
          {
            SolverenMessageBox.Show(errorMessage);
            return;
          }
        }

        // Without a library entry no block can be loaded to match the file, so nothing is shown.
        if (mbe == null)
          return;

        // If a different block is loaded, the switch must be allowed, confirmed when
        // reconstructions exist that were not yet written, and then the nesting is cleared before
        // the entry is loaded through the library view's load handler, which can cancel.
        if (Nesting.MaterialBlock == null || !Nesting.ArePathsEqual(Nesting.MaterialBlock.FileName, mbe.FullPath))
        {
          if (!CheckMaterialBlockChangeAllowed(true))
            return;

          MessageBoxResult res;
          if (Nesting.Reconstructions.Count > 0 && !Nesting.NestingWasWritten)
          {
            res = SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["Nesting.ReallyChangeMaterialBlock"], DentalConfig.ConfigBase.Translation["Nesting"], MessageBoxButton.OKCancel);
            if (res == MessageBoxResult.Cancel)
              return;
          }
          Nesting.Clear(true);

          bool cancel = false;
          _NestingMaterialBlockLibraryView_NestingMaterialBlockLibraryViewOnLoadEvent(mbe, null, ref cancel);
          if (cancel)
            return;
        }

        // Extreme compact mode is left before the CNC file is selected.
        if (InExtremeCompactMode)
          InExtremeCompactModeDisable(false);

        Nesting.CNCFileObjectName = cncFile;
      }
      catch (Exception ex)
      {
        // Any exception goes to ErrorReporting rather than out of this UI handler.
        ErrorReporting.HandleException(ex, false);
      }
    }

    /// <summary>
    /// Marking the preview event handled keeps the button from receiving the click when the library
    /// is visible and hiding it was refused.
    /// </summary>
    private void buttonMaterialLibrary2_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (IsMaterialLibraryVisible && !CanHideMaterialBlockLibrary())
        e.Handled = true;
    }

    private void OnButtonMaterialLibraryClick(object sender, RoutedEventArgs e)
    {
      if (!UseBlockLibrary)
        return;
      // If hiding is refused, the library is set visible again, so a refused click leaves it open.
      if (IsMaterialLibraryVisible && CanHideMaterialBlockLibrary())
        IsMaterialLibraryVisible = false;
      else
        IsMaterialLibraryVisible = true;
      e.Handled = true;
    }

    /// <summary>
    /// The WinForms menu drops down to the lower left from the sender's top-left corner on screen.
    /// </summary>
    private void OnButtonToolsClick(object sender, RoutedEventArgs e)
    {
      var contextMenuStrip = GenerateToolBoxContextMenu();
      System.Drawing.Point locationToShow = GetPointOnScreen(sender);
      DentalHelperLib.ToolStripHelper.ApplyStyleIconsAndTextTranslations(contextMenuStrip, true, locationToShow);
      contextMenuStrip.Show(locationToShow, System.Windows.Forms.ToolStripDropDownDirection.BelowLeft);
    }

    /// <summary>
    /// Falls back to the cursor position when sender is not a Visual; otherwise uses the control's
    /// top-left in screen coordinates, truncated to whole pixels.
    /// </summary>
    private static System.Drawing.Point GetPointOnScreen(object sender)
    {
      // get position on screen
      System.Drawing.Point locationOnTargetScreen = System.Windows.Forms.Cursor.Position;
      var control = sender as Visual;
      if (control != null)
      {
        var targetScreenTopLeft = control.PointToScreen(new Point(0, 0));
        locationOnTargetScreen.X = (int)targetScreenTopLeft.X;
        locationOnTargetScreen.Y = (int)targetScreenTopLeft.Y;
      }
      return locationOnTargetScreen;
    }

    /// <summary>
    /// Entries are added only when the main window is a DentalCADWindow; otherwise an empty strip
    /// is returned. Item texts are keys that go through ApplyStyleIconsAndTextTranslations before
    /// the menu is shown.
    /// </summary>
    private System.Windows.Forms.ContextMenuStrip GenerateToolBoxContextMenu()
    {
      var contextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
      contextMenuStrip.Renderer = SolverenToolStripRenderer.Instance;
      contextMenuStrip.DropShadowEnabled = false;
      var items = contextMenuStrip.Items;

      if (Application.Current.MainWindow is DentalCADWindow dw)
      {
        // The separator is added only if one of the first five optional tools was added; the
        // render effect and background entries do not set it.
        bool addSeparator = false;
        if (ApplicationSettings.NestingViewClipPlaneSelector)
        {
          items.Add("ViewRestrictions", null, (sender, args) => { this.ShowViewClipPlaneSelector(); });
          addSeparator = true;
        }
        if (ApplicationSettings.NestingShowSpaceRuler)
        {
          items.Add("SpaceRuler", null, (sender, args) => { this.ShowSpaceRuler(); });
          addSeparator = true;
        }
        if (ApplicationSettings.NestingShowRegistrationTool)
        {
          items.Add("DentalHelperLib.Registration3DTool.Title", null, (sender, args) => { ShowRegistration3DToolEvent(this); });
          addSeparator = true;
        }
        if (ApplicationSettings.NestingShowAddRemoveMesh)
        {
          items.Add("AddRemoveMeshOrImage.MenuEntry", null, (sender, args) => { this.ShowAddRemoveMeshControl(); });
          addSeparator = true;
        }
        if (ApplicationSettings.NestingShowLoadImage2DTool)
        {
          items.Add("DentalProcessors.Load2DImageProcessor.MenuEntry", null, (sender, args) => { this.ShowLoad2DImageControl(); });
          addSeparator = true;
        }
        if (Nesting.NestingRenderEffectsSupported)
        {
          // The render effect entry needs customer ID 0 or a non-empty control key setting, in
          // addition to renderer support.
          if (ApplicationSettingsProviderCAD.CustomerID == 0 || !String.IsNullOrEmpty(ApplicationSettings.ShowDentalRenderEffectControlKey))
          {
            items.Add("DentalRenderEffectControl", null, (sender, args) => { this.ShowDentalRenderEffectControl(); });
          }
        }

        if (ApplicationSettings.ShowViewerBackgroundSettingsControl)
          items.Add("SceneBackgroundSettingsControl", null, (sender, args) => { this.ShowSceneBackgroundControl(); });
        if (addSeparator)
        items.Add(new System.Windows.Forms.ToolStripSeparator());
        // Settings and About are added whenever the main window is a DentalCADWindow.
        items.Add("SettingsBox", null, (sender, args) => { dw.ShowSettingsBox(this, null);  });
        items.Add("AboutBox", null, (sender, args) => { dw.About(); });

      }
      return contextMenuStrip;
    }

    private void ShowLoad2DImageControl()
    {
      DentalToolWindow dtw = (DentalToolWindow)DentalGUIHelper.UIHelper.FindWindowForControl(typeof(Load2DImageProcessorControl), ContainerWindow);
      if (dtw == null)
      {
        RegisterToolWindow(typeof(Load2DImageProcessorControl));

        // The processor comes from the factory and is initialised with the scene; the control is
        // then created for that same processor and gets this nesting.
        ProcessorFactory ep = new ProcessorFactory(ContainerWindow);
        DentalHelperLib.IProcessor processor;
        processor = ep.CreateProcessor(typeof(NestingLoad2DImageProcessor), null, null);
        if (processor == null)
          return;
        (processor as NestingLoad2DImageProcessor).Init(Scene);

        Load2DImageProcessorControl cntrl = ep.CreateControlForExistingProcessor(processor, null, false) as Load2DImageProcessorControl;
        if (cntrl == null)
          return;
        cntrl.Nesting = this.Nesting;
        dtw = new DentalToolWindow(ContainerWindow, this.Scene, new ControlHostDialog(cntrl, true, null),
            DentalConfig.ConfigBase.Translation["DentalProcessors.Load2DImageProcessor.MenuEntry"], "Load2DImageControl", true);
        dtw.Closing += dtw_Closing;
      }
      dtw.Show();
      dtw.Activate();
    }

    private void ShowAddRemoveMeshControl()
    {
      DentalToolWindow dtw = (DentalToolWindow)DentalGUIHelper.UIHelper.FindWindowForControl(typeof(AddRemoveMeshProcessorControl), ContainerWindow);
      if (dtw == null)
      {
        RegisterToolWindow(typeof(AddRemoveMeshProcessorControl));

        ProcessorFactory ep = new ProcessorFactory(ContainerWindow);
        DentalHelperLib.IProcessor processor;
        processor = ep.CreateProcessor(typeof(NestingAddRemoveMeshProcessor), null, null);
        if (processor == null)
          return;
        (processor as NestingAddRemoveMeshProcessor).Init(Scene);
        AddRemoveMeshProcessorControl cntrl = ep.CreateControlForExistingProcessor(processor, null, false) as AddRemoveMeshProcessorControl;
        if (cntrl == null)
          return;

        // Lets the add/remove mesh control open the registration tool; that call passes a sender
        // other than this, so "move all visible objects" stays off there.
        cntrl.OnShowRegisrationTool += new OnShowRegisrationToolEventHandler(ShowRegistration3DToolEvent);
        // Scene mouse handling of the nesting stays suspended until dtw_Closing turns it back on.
        if (Nesting != null)
          Nesting.TemporaryDisableSceneMouseDownMoveAndUpEvents = true;

        dtw = new DentalToolWindow(ContainerWindow, Scene, new ControlHostDialog(cntrl, true, null),
            DentalConfig.ConfigBase.Translation["AddRemoveMeshOrImage.MenuEntry"], "AddRemoveMeshOrImage", true);
        dtw.Closing += dtw_Closing;
      }
      dtw.Show();
      dtw.Activate();
    }

    private void ShowRegistration3DToolEvent(object sender)
    {
      // create or show window that contains a Registration3DToolNesting
      DentalToolWindow dtw = (DentalToolWindow)DentalGUIHelper.UIHelper.FindWindowForControl(typeof(Registration3DToolNesting), ContainerWindow);
      if (dtw == null)
      {
        RegisterToolWindow(typeof(Registration3DToolNesting));

        Registration3DToolNesting cntrl = new Registration3DToolNesting(Scene);
        // Only when opened from this control's own tools menu may the user move every visible
        // object.
        if (Object.ReferenceEquals(sender, this))
          cntrl.Registration3DAllowToMoveAllVisibleObjects = true; // allow the user to move a fixed primary later
        cntrl.UseBrushSelectionUndoRedo = true;
        cntrl.FreezeObjects = true;
        cntrl.AllowClicksOnAllVisibleObjects = true;
        if (Nesting != null)
          cntrl.PreRegistrationEvent += new DentalHelperLib.IRegistration3DTool.PreRegistrationEventHandler(Nesting.Nesting_PreRegistrationEvent);

        if (Nesting != null)
          cntrl.OnRegistrationEvent += new DentalHelperLib.IRegistration3DTool.OnRegistrationEventHandler(Nesting.Nesting_OnRegistrationEvent);
        if (Nesting != null)
          Nesting.TemporaryDisableSceneMouseDownMoveAndUpEvents = true;

        // The check callback below decides which clicked objects the registration may use.
        cntrl.SetOnRegistrationObjectCheckEvent(cntrl_OnRegistrationObjectCheckEvent);

        dtw = new DentalToolWindow(ContainerWindow, Scene, cntrl,
            DentalConfig.ConfigBase.Translation["Nesting.Registration3DTool.Title"], "NestingRegistration3DTool", true);
        // catch close event for unregistering
        dtw.Closing += dtw_Closing;
      }
      dtw.Show();
      dtw.Activate();
    }

    /// <summary>
    /// Undoes what the openers set up: re-enables scene mouse events, removes both the window
    /// content type and the hosted control type, since either may have been registered, and rejects
    /// a hosted control that was not accepted.
    /// </summary>
    private void dtw_Closing(object sender, CancelEventArgs e)
    {
      var dtw = sender as DentalToolWindow;
      if (dtw == null || dtw.Content == null)
        return;

      if (Nesting != null)
        Nesting.TemporaryDisableSceneMouseDownMoveAndUpEvents = false;

      UnregisterToolWindow(dtw.Content.GetType());
      if (dtw.Content is ControlHostDialog && (dtw.Content as ControlHostDialog).Control != null)
        UnregisterToolWindow((dtw.Content as ControlHostDialog).Control.GetType());

      if (dtw.Control is ControlHostDialog)
      {
        DentalHelperLib.IProcessorControl cntrl = (dtw.Control as ControlHostDialog).HostedControl;
        if (cntrl != null)
        {
          IAcceptedOrRejected acr = cntrl as IAcceptedOrRejected;

          if (acr != null && !acr.IsAccepted)
            cntrl.Reject();
        }
      }
    }

    /// <summary>
    /// Keeps each type at most once, so a single Remove clears it.
    /// </summary>
    private void RegisterToolWindow(System.Type t)
    {
      if (!toolWindows.Contains(t))
        toolWindows.Add(t);
    }
    private void UnregisterToolWindow(System.Type t)
    {
      toolWindows.Remove(t);
    }

    /// <summary>
    /// Stops running CNC calculations first; a null answer counts as success. It returns true
    /// without closing anything when the container is not a DentalCADWindow.
    /// </summary>
    private bool CloseToolWindows(bool askUser)
    {
      if (!TryCloseRunningCNCCalculations(askUser).GetValueOrDefault(true))
        return false;

      if (!(ContainerWindow is DentalCADWindow dw))
        return true;

      // A copy is iterated because closing a window runs dtw_Closing, which removes entries from
      // toolWindows.
      var toolWindowsClone = new List<Type>(toolWindows);
      bool result = true;
      foreach (Type type in toolWindowsClone)
      {
        if (!CloseToolWindow(type))
          result = false;
      }

      return result;
    }
    /// <summary>
    /// Closes the first owned DentalToolWindow whose content, or hosted control, has the given
    /// type. Returns true when it is already closing or closes without error, and false when Close
    /// throws or no window matches.
    /// </summary>
    public bool CloseToolWindow(Type type)
    {
      foreach (Window ownedWindow in ContainerWindow.OwnedWindows)
      {
        if (ownedWindow is DentalToolWindow &&
            (
            ownedWindow.Content.GetType() == type
            || ownedWindow.Content is ControlHostDialog && (ownedWindow.Content as ControlHostDialog).Control != null && (ownedWindow.Content as ControlHostDialog).Control.GetType() == type
            )
          )
        {
          DentalToolWindow dtw = ownedWindow as DentalToolWindow;
          if (dtw != null && dtw.IsClosingEventRunning)
            return true;
          try
          {
            ownedWindow.Close();
            return true;
          }
          catch (Exception)
          {
          }
          return false;
        }
      }
      return false;
    }
    /// <summary>
    /// Filters which objects the registration tool may use: null and arrows never. Unless all
    /// visible objects are allowed, it also excludes blocks, supports in arrange mode (an unset
    /// check state counts as checked), exact Reconstruction objects in support mode, fixed
    /// reconstructions, and reconstructions while preform placement is used.
    /// </summary>
    private bool cntrl_OnRegistrationObjectCheckEvent(ViewerObject vo, bool allowClicksOnAllVisibleObjects)
    {
      if (vo == null)
        return false;
      if (vo is ArrowObject)
        return false;
      if (!allowClicksOnAllVisibleObjects && vo is MaterialBlock)
        return false;
      if (!allowClicksOnAllVisibleObjects && buttonArrangeObjects.IsChecked.GetValueOrDefault(true) && vo is Support)
        return false;

      if (!allowClicksOnAllVisibleObjects && buttonSupportMode.IsChecked == true && vo.GetType() == typeof(Reconstruction)) // Support a bit special, ignore Inherited objects
        return false;

      if (!allowClicksOnAllVisibleObjects && vo is Reconstruction && (vo as Reconstruction).IsPositionFixed)
        return false;

      if (!allowClicksOnAllVisibleObjects && vo is Reconstruction && Nesting.PreformPlacementUsed)
        return false;

      return true;
    }

    /// <summary>
    /// called by GUI to show/hide the material block library
    /// </summary>
    public void ToggleMaterialBlockLibrary()
    {
      if (IsMaterialLibraryVisible)
        HideMaterialBlockLibrary();
      else
        ShowMaterialBlockLibrary();
    }

    public void ShowMaterialBlockLibrary()
    {
      // With the library unused, both library buttons are disabled instead of showing it.
      if (!UseBlockLibrary)
      {
        if (buttonMaterialLibrary != null)
          buttonMaterialLibrary.IsEnabled = false;
        if (buttonMaterialLibrary2 != null)
          buttonMaterialLibrary2.IsEnabled = false;
        return;
      }

      IsMaterialLibraryVisible = true;
    }

    public void HideMaterialBlockLibrary()
    {
      // While the never-ask lock count is above zero, the library hides without any confirmation.
      if (_NestingMaterialBlockLibraryViewWindow_Closing_NeverAskLockCount == 0)
      {
        if (!CanHideMaterialBlockLibrary())
          return;
      }
      IsMaterialLibraryVisible = false;
    }

    private bool CanHideMaterialBlockLibrary()
    {
      CancelEventArgs e = new CancelEventArgs();
      _NestingMaterialBlockLibraryViewWindow_Closing(null, e);
      return !e.Cancel;
    }

    public void Close(bool cancelButton, bool dontSaveData)
    {
      this.NestingGUIClosed(cancelButton, dontSaveData);
    }

    public bool CheckMaterialBlockChangeAllowed(bool showErrorMessage)
    {
      if (ApplicationSettings.NestingAllowMultipleCAMWindows)
        return true;

      // The search only covers RunCNC controls, checking one per application when multiple CAM
      // windows are not allowed.
      var runCNCControl = FindRunCNCControl(null, true, !ApplicationSettings.NestingAllowMultipleCAMWindows);
      // A running CNC control blocks the change: its visible window is activated, focused and, if
      // wanted, a message is shown. An exception here is swallowed, so the change is then allowed.
      if (runCNCControl != null)
      {
        try
        {
          var win = runCNCControl.Window;
          if (win != null && win.Visibility == Visibility.Visible)
          {
            if (!win.IsActive) win.Activate();
            if (!win.IsFocused) win.Focus();
            if (showErrorMessage)
            SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["Nesting.RunCNCControlClosingButCalculationStillRunning"]);
          }
          return false;
        }
        catch (Exception) { }
      }

      return true;
    }

    /// <summary>
    /// Confirms closing the library: skipped without a live scene or while the lock count is
    /// positive. With no block or a block of zero triangles, and otherwise with a blank block ID or
    /// material descriptor after trimming, the user is asked, and anything but OK cancels. e may be
    /// null.
    /// </summary>
    private void _NestingMaterialBlockLibraryViewWindow_Closing(object sender, CancelEventArgs e)
    {
      if (Nesting == null ||
          Nesting.Scene == null ||
          Nesting.Scene.IsDisposed)
        return;

      if (_NestingMaterialBlockLibraryViewWindow_Closing_NeverAskLockCount > 0)
        return;

      if (Nesting.MaterialBlock == null || Nesting.MaterialBlock.TriangleCount == 0)
      {
        if (SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["Nesting.ClosingLibraryWithoutMaterialBlock"], DentalConfig.ConfigBase.Translation["Nesting"], MessageBoxButton.OKCancel) != MessageBoxResult.OK)
        {
          if (e != null)
            e.Cancel = true;
        }
        return;
      }

      if (Nesting.MaterialBlock.MaterialBlockID == null || Nesting.MaterialBlock.MaterialBlockID.Trim() == "" ||
          Nesting.MaterialBlock.MaterialDescriptor == null || Nesting.MaterialBlock.MaterialDescriptor.Trim() == "")
      {
        if (SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["Nesting.ClosingLibraryWithoutBlockIDorMaterialDescriptor"], DentalConfig.ConfigBase.Translation["Nesting"], MessageBoxButton.OKCancel) != MessageBoxResult.OK)
        {
          if (e != null)
            e.Cancel = true;
        }
      }
    }
  }
}
