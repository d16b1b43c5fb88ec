/*
 * Builds the toolbox context menu of the nesting view, opens and closes its tool windows, and
 * handles the events of the material block library view. A tool window is first looked up among
 * the container window's owned windows. Only if none is found is its processor and control
 * created, its type recorded in toolWindows, and dtw_Closing attached, which later unrecords it,
 * turns scene mouse handling back on and rejects a hosted control that was not accepted. The
 * library handlers take a ref cancel flag, return at once if it is already set, and set it when a
 * CNC window blocks the change or the user declines a prompt. A library entry counts as the loaded
 * block when MaterialBlockID and MaterialDescriptor match, and for destroy and revert also the
 * file path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Media3D;
using DentalConfig;
using DentalData;
using DentalBaseDotNet;
using DentalHelperLib;
using DentalNesting;
using DentalGUIHelper;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// Interaction logic for NestingGUI.xaml
    /// </summary>
    public partial class NestingGUI : System.Windows.Controls.UserControl, IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Every entry past the optional ones depends on the main window being a DentalCADWindow.
        /// Each optional entry is gated by its own setting, and its text is the translation key
        /// string as written here. Settings and About are always appended at the end when that
        /// window exists.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip GenerateToolBoxContextMenu()
        {
            System.Windows.Forms.ContextMenuStrip rectream = new System.Windows.Forms.ContextMenuStrip();
            rectream.Renderer = SolverenToolStripRenderer.Instance;
            rectream.DropShadowEnabled = false;
            var items = rectream.Items;
            // When the main window is not a DentalCADWindow, the menu is returned with no items.
            DentalCADWindow dw = Application.Current.MainWindow as DentalCADWindow;
            if (dw != null)
            {
                bool useSep = false;

                if (Config.ApplicationSettings.NestingViewClipPlaneSelector)
                {
                    items.Add("ViewRestrictions", null, (sender, args) => ShowViewClipPlaneSelector());
                    useSep = true;
                }
                if (Config.ApplicationSettings.NestingShowSpaceRuler)
                {
                    items.Add("SpaceRuler", null, (sender, args) => ShowSpaceRuler());
                    useSep = true;
                }
                if (Config.ApplicationSettings.NestingShowRegistrationTool)
                {
                    items.Add("DentalHelperLib.Registration3DTool.Title", null, (sender, args) => ShowRegistration3DToolEvent(this));
                    useSep = true;
                }
                if (Config.ApplicationSettings.NestingShowAddRemoveMesh)
                {
                    items.Add("AddRemoveMeshOrImage.MenuEntry", null, (sender, args) => ShowAddRemoveMeshControl());
                    useSep = true;
                }
                if (Config.ApplicationSettings.NestingShowLoadImage2DTool)
                {
                    items.Add("DentalProcessors.Load2DImageProcessor.MenuEntry", null, (sender, args) => ShowLoad2DImageControl());
                    useSep = true;
                }
                if (Nesting.NestingRenderEffectsSupported)
                {
                    // The render effect entry shows when CustomerID is 0 or when a non-empty
                    // ShowDentalRenderEffectControlKey is configured, and only if the nesting
                    // supports render effects.
                    if (ApplicationSettingsProviderCAD.CustomerID == 0 || !string.IsNullOrEmpty(Config.ApplicationSettings.ShowDentalRenderEffectControlKey))
                    {
                        items.Add("DentalRenderEffectControl", null, (sender, args) => ShowDentalRenderEffectControl());
                    }
                }
                if (Config.ApplicationSettings.ShowViewerBackgroundSettingsControl)
                {
                    items.Add("SceneBackgroundSettingsControl", null, (sender, args) => ShowSceneBackgroundControl());
                }
                // Only the first five tool entries set useSep. If the render effect or background
                // entries are the only optional ones present, no separator is added before
                // Settings and About.
                if (useSep)
                {
                    items.Add(new System.Windows.Forms.ToolStripSeparator());
                }
                items.Add("SettingsBox", null, (sender, args) => dw.ShowSettingsBox(this, null));
                items.Add("AboutBox", null, (sender, args) => dw.About());
            }
            return rectream;
        }

        /// <summary>
        /// If a window hosting Load2DImageProcessorControl already exists, it is just shown and
        /// activated. Otherwise the type is registered before creation, then a
        /// NestingLoad2DImageProcessor is created and initialised with the scene, and its control
        /// is built. The method returns silently if the processor or the control cannot be made.
        /// </summary>
        private void ShowLoad2DImageControl()
        {
            DentalToolWindow dtw = (DentalToolWindow)((object)DentalGUIHelper.UIHelper.FindWindowForControl(typeof(Load2DImageProcessorControl), ContainerWindow));
            if (dtw == null)
            {
                RegisterToolWindow(typeof(Load2DImageProcessorControl));
                ProcessorFactory factory = new ProcessorFactory(ContainerWindow);
                IProcessor p = factory.CreateProcessor(typeof(NestingLoad2DImageProcessor));
                if (p == null)
                {
                    return;
                }
                (p as NestingLoad2DImageProcessor).Init(this.Scene);
                Load2DImageProcessorControl cntrl = factory.CreateControlForExistingProcessor(p, null) as Load2DImageProcessorControl;
                if (cntrl == null)
                {
                    return;
                }
                cntrl.Nesting = this.Nesting;
                // The control is wrapped in a ControlHostDialog, so CloseToolWindow and
                // dtw_Closing match this window through ControlHostDialog.Control rather than
                // through the window content type.
                dtw = new DentalToolWindow(ContainerWindow, Scene, new ControlHostDialog(cntrl, true), ConfigBase.Translation["DentalProcessors.Load2DImageProcessor.MenuEntry"], "Load2DImageControl");
                dtw.Closing += dtw_Closing;
                // The scene is handed to the processor only after the window exists.
                p.SetScene(Scene);
            }
            // Show and Activate run for both a found and a new window, so a repeated menu click
            // brings the existing window forward instead of opening a second one.
            dtw.Show();
            dtw.Activate();
        }

        /// <summary>
        /// Follows the same find-or-create pattern as ShowLoad2DImageControl. It also turns off the
        /// nesting's scene mouse down, move and up handling while the window is open, and lets the
        /// control request the registration tool.
        /// </summary>
        private void ShowAddRemoveMeshControl()
        {
            DentalToolWindow dtw = (DentalToolWindow)((object)DentalGUIHelper.UIHelper.FindWindowForControl(typeof(AddRemoveMeshProcessorControl), ContainerWindow));
            if (dtw == null)
            {
                RegisterToolWindow(typeof(AddRemoveMeshProcessorControl));
                ProcessorFactory factory = new ProcessorFactory(ContainerWindow);
                IProcessor p = factory.CreateProcessor(typeof(NestingAddRemoveMeshProcessor));
                if (p == null)
                {
                    return;
                }
                (p as NestingAddRemoveMeshProcessor).Init(this.Scene);
                AddRemoveMeshProcessorControl cntrl = factory.CreateControlForExistingProcessor(p) as AddRemoveMeshProcessorControl;
                if (cntrl == null)
                {
                    return;
                }
                // The control's sender is passed on unchanged. ShowRegistration3DToolEvent enables
                // moving all visible objects only when that sender is this GUI.
                cntrl.OnShowRegisrationTool += new OnShowRegisrationToolEventHandler(ShowRegistration3DToolEvent);
                if (Nesting != null)
                {
                    // dtw_Closing sets this flag back to false when any tool window closes.
                    Nesting.TemporaryDisableSceneMouseDownMoveAndUpEvents = true;
                }
                dtw = new DentalToolWindow(ContainerWindow, Scene, new ControlHostDialog(cntrl, true), ConfigBase.Translation["AddRemoveMeshOrImage.MenuEntry"], "AddRemoveMeshOrImage");
                dtw.Closing += dtw_Closing;
                p.SetScene(Scene);
            }
            dtw.Show();
            dtw.Activate();
        }

        /// <summary>
        /// The registration tool is hosted directly as window content, without a ControlHostDialog,
        /// so closing matches on Registration3DToolNesting itself.
        /// </summary>
        private void ShowRegistration3DToolEvent(object sender)
        {
            DentalToolWindow dtw = (DentalToolWindow)((object)DentalGUIHelper.UIHelper.FindWindowForControl(typeof(Registration3DToolNesting), ContainerWindow));
            if (dtw == null)
            {
                RegisterToolWindow(typeof(Registration3DToolNesting));
                var cntrl = new Registration3DToolNesting(this.Scene);
                // The context menu entry passes this, so a tool opened from the menu may move all
                // visible objects. One opened from the add/remove mesh control gets this only if
                // that control sends this GUI as the sender.
                if (sender == this)
                {
                    cntrl.Registration3DAllowToMoveAllVisibleObjects = true;
                }
                // Objects are frozen and clicks on all visible objects are allowed. The object
                // check callback below still receives that flag and filters by it.
                cntrl.FreezeObjects = true;
                cntrl.AllowClicksOnAllVisibleObjects = true;
                if (Nesting != null)
                {
                    // The nesting's pre-registration, registration and async-running handlers are
                    // attached only when a nesting exists. Without one, the tool runs without
                    // notifying it.
                    cntrl.PreRegistrationEvent += Nesting.Nesting_PreRegistrationEvent;
                }
                if (Nesting != null)
                {
                    cntrl.OnRegistrationEvent += Nesting.Nesting_OnRegistrationEvent;
                }
                if (Nesting != null)
                {
                    cntrl.OnAsyncIsRunningEvent += Nesting.OnAsyncIsRunningChangedEvent;
                }
                if (Nesting != null)
                {
                    Nesting.TemporaryDisableSceneMouseDownMoveAndUpEvents = true;
                }
                // cntrl_OnRegistrationObjectCheckEvent decides which clicked objects the tool may
                // use.
                cntrl.SetOnRegistrationObjectCheckEvent(cntrl_OnRegistrationObjectCheckEvent);
                dtw = new DentalToolWindow(ContainerWindow, Scene, cntrl, ConfigBase.Translation["Nesting.Registration3DTool.Title"], "NestingRegistration3DTool");
                dtw.Closing += dtw_Closing;
            }
            dtw.Show();
            dtw.Activate();
        }

        /// <summary>
        /// Returns when the sender is not a DentalToolWindow or has no content. Otherwise it
        /// re-enables scene mouse handling for any closing tool window, not only those that turned
        /// it off. It then unregisters both the content type and the hosted control type, because
        /// ShowLoad2DImageControl and ShowAddRemoveMeshControl registered the control type, not
        /// ControlHostDialog.
        /// </summary>
        void dtw_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var dtw = sender as DentalToolWindow;
            if (dtw == null || dtw.Content == null)
            {
                return;
            }
            if (Nesting != null)
            {
                Nesting.TemporaryDisableSceneMouseDownMoveAndUpEvents = false;
            }
            UnregisterToolWindow(dtw.Content.GetType());
            if (dtw.Content is ControlHostDialog && (dtw.Content as ControlHostDialog).Control != null)
            {
                UnregisterToolWindow((dtw.Content as ControlHostDialog).Control.GetType());
            }
            // The hosted control is read through dtw.Control here, while the unregister step above
            // uses dtw.Content. A control implementing IAcceptedOrRejected that was not accepted
            // gets Reject() when its window closes.
            if (dtw.Control is ControlHostDialog)
            {
                var cntrl1 = (dtw.Control as ControlHostDialog).HostedControl;
                if (cntrl1 != null)
                {
                    var cntrl2 = cntrl1 as IAcceptedOrRejected;
                    if (cntrl2 != null && !cntrl2.IsAccepted)
                    {
                        cntrl1.Reject();
                    }
                }
            }
        }

        /// <summary>
        /// A type is added only once, so opening the same tool again does not create a duplicate
        /// entry.
        /// </summary>
        private void RegisterToolWindow(Type t)
        {
            if (!toolWindows.Contains(t))
            {
                toolWindows.Add(t);
            }
        }

        private void UnregisterToolWindow(Type t)
        {
            toolWindows.Remove(t);
        }

        /// <summary>
        /// A null answer from TryCloseRunningCNCCalculations counts as success. False stops the
        /// whole close before any tool window is touched. When the container is not a
        /// DentalCADWindow, the method reports success without closing anything.
        /// </summary>
        private bool CloseToolWindows(bool askUser)
        {
            if (!TryCloseRunningCNCCalculations(askUser).GetValueOrDefault(true))
            {
                return false;
            }
            if (!(ContainerWindow is DentalCADWindow))
            {
                return true;
            }
            // The loop walks a copy because closing a window runs dtw_Closing, which removes its
            // type from toolWindows during the iteration.
            List<Type> ts = new List<Type>(toolWindows);
            bool result = true;
            // Every registered type is tried even after a failure, and a single failed close makes
            // the overall result false.
            foreach (Type t in ts)
            {
                if (!CloseToolWindow(t))
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Only the first owned DentalToolWindow whose content type, or hosted control type, equals
        /// the given type is handled. A window already running its closing event counts as closed,
        /// so Close is not entered again. An exception from Close is swallowed and reported as
        /// false, and false is also returned when no window matches.
        /// </summary>
        public bool CloseToolWindow(Type type)
        {
            foreach (Window window in ContainerWindow.OwnedWindows)
            {
                if (window is DentalToolWindow)
                {
                    if (window.Content.GetType() == type || (window.Content is ControlHostDialog && (window.Content as ControlHostDialog).Control != null && (window.Content as ControlHostDialog).Control.GetType() == type))
                    {
                        DentalToolWindow dtw = window as DentalToolWindow;
                        if (dtw != null && dtw.IsClosingEventRunning)
                        {
                            return true;
                        }
                        try
                        {
                            window.Close();
                            return true;
                        }
                        catch (Exception)
                        {
                        }
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Null objects and ArrowObject are always rejected. When allowClicksOnAllVisibleObjects is
        /// true, every other object is accepted. When it is false, the method rejects material
        /// blocks, supports while arrange mode is on, and reconstructions in support mode, fixed in
        /// position, or while preform placement is used.
        /// </summary>
        private bool cntrl_OnRegistrationObjectCheckEvent(ViewerObject vo, bool allowClicksOnAllVisibleObjects)
        {
            if (vo == null)
            {
                return false;
            }
            if (vo is ArrowObject)
            {
                return false;
            }
            if (!allowClicksOnAllVisibleObjects && vo is MaterialBlock)
            {
                return false;
            }
            // A null IsChecked on the arrange button counts as checked, so supports are rejected
            // in that state.
            if (!allowClicksOnAllVisibleObjects && (buttonArrangeObjects.IsChecked ?? true) && vo is Support)
            {
                return false;
            }
            // A null IsChecked on the support button counts as unchecked. The exact type test lets
            // subclasses of Reconstruction pass this check, unlike the `is` tests below.
            if (!allowClicksOnAllVisibleObjects && (buttonSupportMode.IsChecked ?? false) && vo.GetType() == typeof(Reconstruction))
            {
                return false;
            }
            if (!allowClicksOnAllVisibleObjects && vo is Reconstruction && (vo as Reconstruction).IsPositionFixed)
            {
                return false;
            }
            if (!allowClicksOnAllVisibleObjects && vo is Reconstruction && Nesting.PreformPlacementUsed)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Toggles if the material block is visible
        /// </summary>
        public void ToggleMaterialBlockLibrary()
        {
            if (IsMaterialLibraryVisible)
            {
                HideMaterialBlockLibrary();
            }
            else
            {
                ShowMaterialBlockLibrary();
            }
        }

        /// <summary>
        /// Show material block library
        /// </summary>
        public void ShowMaterialBlockLibrary()
        {
            // When the block library is not in use, both library buttons are disabled and
            // visibility is left unchanged, so Toggle can never show it.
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
        /// <summary>
        /// hides the material library
        /// </summary>
        public void HideMaterialBlockLibrary()
        {
            // With the lock count at zero, the closing checks run and a declined prompt keeps the
            // library visible. With a positive count, the library is hidden without asking.
            if (_NestingMaterialBlockLibraryViewWindow_Closing_NeverAskLockCount == 0 && !CanHideMaterialBlockLibrary())
            {
                return;
            }
            IsMaterialLibraryVisible = false;
        }

        private bool CanHideMaterialBlockLibrary()
        {
            // Reuses the window closing handler with a fresh CancelEventArgs and a null sender, so
            // both paths share the same prompts.
            var e = new System.ComponentModel.CancelEventArgs();
            _NestingMaterialBlockLibraryViewWindow_Closing(null, e);
            return !e.Cancel;
        }
        public void Close(bool cancelButton, bool dontSaveData)
        {
            this.NestingGUIClosed(cancelButton, dontSaveData);
        }

        /// <summary>
        /// Only when multiple CAM windows are not allowed and a RunCNCControl is found is the
        /// change refused. If that control's window is visible, it is activated and focused, and
        /// the message is shown when requested. False is returned whether or not the window is
        /// visible. An exception while reaching the window is swallowed, and the method falls
        /// through to true.
        /// </summary>
        public bool CheckMaterialBlockChangeAllowed(bool showErrorMessage)
        {
            if (!Config.ApplicationSettings.NestingAllowMultipleCAMWindows)
            {
                // Inside this branch the third argument is always true.
                RunCNCControl cntrl = FindRunCNCControl(null, true, !Config.ApplicationSettings.NestingAllowMultipleCAMWindows);
                if (cntrl != null)
                {
                    try
                    {
                        Window w = cntrl.Window;
                        if (w != null && w.Visibility == Visibility.Visible)
                        {
                            if (!w.IsActive)
                            {
                                w.Activate();
                            }
                            if (!w.IsFocused)
                            {
                                w.Focus();
                            }
                            if (showErrorMessage)
                            {
                                SolverenMessageBox.Show(ConfigBase.Translation["Nesting.RunCNCControlClosingButCalculationStillRunning"]);
                            }
                        }

                        return false;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Nothing is checked when there is no nesting, its scene is missing or disposed, or the
        /// lock count is positive. A missing block or one with zero triangles, and a block whose ID
        /// or descriptor is null or whitespace, each lead to an OK/Cancel prompt. Any answer other
        /// than OK cancels the close, and in every other case the close goes ahead.
        /// </summary>
        private void _NestingMaterialBlockLibraryViewWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Nesting == null || Nesting.Scene == null || Nesting.Scene.IsDisposed)
            {
                return;
            }
            if (_NestingMaterialBlockLibraryViewWindow_Closing_NeverAskLockCount > 0)
            {
                return;
            }
            if (Nesting.MaterialBlock == null || Nesting.MaterialBlock.TriangleCount == 0)
            {
                if (MessageBoxResult.OK != SolverenMessageBox.Show(ConfigBase.Translation["Nesting.ClosingLibraryWithoutMaterialBlock"], ConfigBase.Translation["Nesting"], MessageBoxButton.OKCancel))
                {
                    if (e != null)
                        e.Cancel = true;
                }
                return;
            }
            if (Nesting.MaterialBlock.MaterialBlockID == null || Nesting.MaterialBlock.MaterialBlockID.Trim() == "" || Nesting.MaterialBlock.MaterialDescriptor == null || Nesting.MaterialBlock.MaterialDescriptor.Trim() == "")
            {
                if (MessageBoxResult.OK != SolverenMessageBox.Show(ConfigBase.Translation["Nesting.ClosingLibraryWithoutBlockIDorMaterialDescriptor"], ConfigBase.Translation["Nesting"], MessageBoxButton.OKCancel))
                {
                    if (e != null)
                        e.Cancel = true;
                }
                return;
            }

        }

        /// <summary>
        /// Runs twice around the library's mark-as-current action. When isEventBeforeAction is true
        /// and the entry is the loaded block, the library action is always cancelled and this
        /// handler acts instead. If writing is not allowed, it shows a message. If the paths are
        /// equal, it removes reconstructions from the block. If the paths differ, it only shows a
        /// message.
        /// </summary>
        private void _NestingMaterialBlockLibraryView_OnMarkAsCurrent(MaterialBlockLibraryEntry e, bool isEventBeforeAction, ref bool cancel)
        {
            if (cancel)
            {
                return;
            }
            if (e == null)
            {
                return;
            }

            if (isEventBeforeAction)
            {
                if (Nesting != null && Nesting.MaterialBlock != null && Nesting.MaterialBlock.MaterialBlockID == e.MaterialBlockID && Nesting.MaterialBlock.MaterialDescriptor == e.MaterialDescriptor)
                {
                    cancel = true;
                    if (!CheckWriteNestingAllowed(false))
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["Nesting.SetCurrentNotPossibleWithCurrentLoadedBlock"], ConfigBase.Translation["Nesting"], MessageBoxButton.OK);
                        cancel = true;
                        return;
                    }
                    if (Nesting.ArePathsEqual(Nesting.MaterialBlock.FileName, e.FullPath))
                    {
                        using (new DentalBaseDotNet.HourGlassHolder())
                        {
                            // IsInCNCFile is nullable, and null counts as false. When no
                            // reconstruction is in the CNC file, those that were part of the last
                            // written nesting file are used instead.
                            var sel_recs = Nesting.Reconstructions.Where(rec => rec != null)
                                .Where(rec => rec.IsInCNCFile ?? false).ToList();
                            if (sel_recs.Count == 0)
                            {
                                sel_recs = Nesting.Reconstructions.Where(rec => rec != null).Where(rec => rec.IsPartOfLastWrittenNestingFile).ToList();
                            }
                            if (sel_recs.Count == 0)
                            {
                                SolverenMessageBox.Show(ConfigBase.Translation["Nesting.SetCurrentNotPossibleWithCurrentLoadedBlock"], ConfigBase.Translation["Nesting"], MessageBoxButton.OK);
                                return;
                            }
                            // The removal is irreversible and runs under an hourglass cursor.
                            Nesting.RemoveReconstructionFromBlockUnrevertable(sel_recs, true);
                        }
                    }
                    else
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["Nesting.SetCurrentNotPossibleWithCurrentLoadedBlock"], ConfigBase.Translation["Nesting"], MessageBoxButton.OK);
                    }
                }
            }
            else
            {
                // Queue entries for the entry are removed first. The returned value is discarded,
                // so this step cannot stop the reload below.
                RemoveQueueEntries(e, true, true).GetValueOrDefault(true);
                if (Nesting != null && Nesting.MaterialBlock != null && Nesting.MaterialBlock.MaterialBlockID == e.MaterialBlockID && Nesting.MaterialBlock.MaterialDescriptor == e.MaterialDescriptor)
                {
                    // When the entry is the loaded block and a CNC window blocks the change, the
                    // library action is cancelled.
                    if (!CheckMaterialBlockChangeAllowed(true))
                    {
                        cancel = true;
                        return;
                    }
                }

                if (Nesting != null && Nesting.MaterialBlock != null && Nesting.MaterialBlock.MaterialBlockID == e.MaterialBlockID && Nesting.MaterialBlock.MaterialDescriptor == e.MaterialDescriptor)
                {
                    // The current block is removed before the new one is built from e.FullPath. If
                    // the MaterialBlock constructor or SetMaterialBlock throws, the exception is
                    // swallowed and the nesting may be left without a block.
                    Nesting.RemoveMaterialBlock();
                    try
                    {
                        Nesting.SetMaterialBlock(new MaterialBlock(Nesting, e.FullPath, true, false), true, null);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Cancels when a CNC window blocks the change. When the entry is the loaded block (ID,
        /// descriptor and path all match), the user is asked: Cancel aborts, and any other answer
        /// marks the block for removal.
        /// </summary>
        void _NestingMaterialBlockLibraryView_OnDestroyButton(MaterialBlockLibraryEntry e, bool isDeleteAll, ref bool cancel)
        {
            if (cancel)
            {
                return;
            }
            if (!CheckMaterialBlockChangeAllowed(true))
            {
                cancel = true;
                return;
            }

            bool remove_material_block = false;
            if (Nesting != null && Nesting.MaterialBlock != null && Nesting.MaterialBlock.MaterialBlockID == e.MaterialBlockID && Nesting.MaterialBlock.MaterialDescriptor == e.MaterialDescriptor && Nesting.ArePathsEqual(Nesting.MaterialBlock.FileName, e.FullPath))
            {
                if (MessageBoxResult.Cancel != SolverenMessageBox.Show(ConfigBase.Translation["Nesting.MaterialBlockDestroyInUse"], ConfigBase.Translation["Nesting"] + " " + e.DisplayBlockNameShort + " " + e.MaterialBlockID, MessageBoxButton.OKCancel))
                {
                    remove_material_block = true;
                }
                else
                {
                    cancel = true;
                    return;
                }
            }

            // A null result counts as success. A false result cancels, and the loaded block is
            // then kept.
            if (!RemoveQueueEntries(e, true, false).GetValueOrDefault(true))
            {
                cancel = true;
                return;
            }

            // The block is removed only after the queue entries were removed, so an aborted
            // destroy never leaves the nesting without a block.
            if (remove_material_block)
            {
                Nesting.RemoveMaterialBlock();
            }

        }

        /// <summary>
        /// A positive _OnRevertHistoryBlockLoading count makes the handler ignore the event
        /// completely. When is_before_revert_otherwise_after is false, the user is only asked to
        /// confirm, and Cancel sets the flag. When it is true and the entry is the loaded block,
        /// the latest library entry with the same ID is loaded. If there is none, the block is
        /// removed.
        /// </summary>
        void _NestingMaterialBlockLibraryView_OnRevertHistory(MaterialBlockLibraryEntry e, ref bool cancel, bool is_before_revert_otherwise_after)
        {
            if (cancel)
            {
                return;
            }

            if (_OnRevertHistoryBlockLoading > 0)
            {
                return;
            }

            if (!CheckMaterialBlockChangeAllowed(true))
            {
                cancel = true;
                return;
            }

            if (!is_before_revert_otherwise_after)
            {
                if (MessageBoxResult.Cancel == SolverenMessageBox.Show(ConfigBase.Translation["Nesting.MaterialBlockRevertToPreviousStateQuestion"], e.DisplayBlockNameShort + " " + e.MaterialBlockID + ": " + ConfigBase.Translation["Nesting.RollBack"], MessageBoxButton.OKCancel))
                {
                    cancel = true;
                    return;
                }
                return;
            }

            if (Nesting != null && Nesting.MaterialBlock != null && Nesting.MaterialBlock.MaterialBlockID == e.MaterialBlockID && Nesting.MaterialBlock.MaterialDescriptor == e.MaterialDescriptor && Nesting.ArePathsEqual(Nesting.MaterialBlock.FileName, e.FullPath) && MaterialBlockLibrary != null)
            {
                MaterialBlockLibraryEntry e2 = MaterialBlockLibrary.GetLatestBlockByMaterialBlockID(e.MaterialBlockID);
                if (e2 != null)
                {
                    bool cancel2 = false;
                    // The four-argument load overload is called with a null machine descriptor, a
                    // fresh cancel flag and false. Its cancel result is ignored, and unlike the
                    // three-argument handler this path does not draw collision markers.
                    _NestingMaterialBlockLibraryView_NestingMaterialBlockLibraryViewOnLoadEvent(e2, null, ref cancel2, false);
                }
                else
                {
                    Nesting.RemoveMaterialBlock();
                }
            }
        }

        /// <summary>
        /// Delegates to the four-argument overload with true. It then draws collision markers if a
        /// block is loaded afterwards, regardless of whether the load set cancel.
        /// </summary>
        void _NestingMaterialBlockLibraryView_NestingMaterialBlockLibraryViewOnLoadEvent(MaterialBlockLibraryEntry e, MachineDescriptor userSelectedMachineDescriptor, ref bool cancel)
        {
            _NestingMaterialBlockLibraryView_NestingMaterialBlockLibraryViewOnLoadEvent(e, userSelectedMachineDescriptor, ref cancel, true);
            if (Nesting != null && Nesting.MaterialBlock != null)
            {
                Nesting.VisualizeCollisionMarkers();
            }
        }


    }
}
