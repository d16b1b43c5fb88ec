/*
 * Runs the attachment library panel of the bar editor. It lists library folders for the selected
 * mode (attachment, retention, rider or bolt) in attachmentComboBox1 and the mesh files of the
 * chosen folder in attachmentComboBox2. It loads the chosen file into a single-object preview
 * scene, where the user sets a dock point by clicking or dragging. The loaded part, held in
 * CurrentLibraryAttachment, is handed to each BarEditInterface as its insert copy object and can
 * also replace the last placed attachment. A bold first entry in the folder list switches to the
 * profile designer instead, and the last library and file chosen per mode and per folder are
 * remembered for the next fill.
 */
using System;
using System.Linq;
using DentalProcessors;

namespace DentalProcessorControls
{
    public partial class BarProcessorControl
    {
        /// <summary>
        /// Returns early while profile updates are suppressed, before initialization, or without a
        /// processor. Otherwise it passes -1 as the second argument to ResetControlPointPositions
        /// when "apply to last" is checked, and int.MaxValue when it is not.
        /// </summary>
        public void AutoLevelToGingiva(object sender, System.Windows.RoutedEventArgs e)
        {
            if (IgnoreNextProfileUpdateEvent || !m_Initialized || m_processor == null)
                return;
            // Both toggle buttons must exist, because the checked state of the "last" button alone
            // chooses which range is passed below.
            if (buttonProfileApplyToAll == null || buttonProfileApplyToLast == null)
                return;
            if (buttonProfileApplyToLast.IsChecked == true)
            {
                ResetControlPointPositions(1, -1);
                return;
            }
            ResetControlPointPositions(1, int.MaxValue);
        }

        public void checkBoxAutoLevel_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Takes a suppress-draw lock from the scene while the drop-down is open and keeps it until
        /// DropDownClosed. The null check keeps a second open from overwriting a lock that is still
        /// held, which would leave the first one undisposed.
        /// </summary>
        void attachmentComboBox_DropDownOpened(object sender, System.EventArgs e)
        {
            DentalData.Scene sc = GetScene();
            if (sc != null && m_SuppressDrawLock == null)
                m_SuppressDrawLock = sc.GetSuppressDrawLock();
        }

        void attachmentComboBox_DropDownClosed(object sender, System.EventArgs e)
        {
            // Disposing ends the suppression. Clearing the field lets the next DropDownOpened take
            // a fresh lock.
            if (m_SuppressDrawLock != null)
            {
                m_SuppressDrawLock.Dispose();
                m_SuppressDrawLock = null;
            }
        }

        /// <summary>
        /// Maps the current mode to its subfolder of LibDir, with riders stored under
        /// "visualizers". Every result ends in a backslash, which
        /// attachmentComboBox2_SelectionChanged relies on when it appends the folder name without a
        /// separator.
        /// </summary>
        string LibraryDir
        {
            get
            {
                if (CurrentLibraryAttachmentType == DentalData.ToothPartType.libRider)
                    return DentalData.Config.ApplicationSettings.LibDir + "\\visualizers\\";
                if (CurrentLibraryAttachmentType == DentalData.ToothPartType.libRetention)
                    return DentalData.Config.ApplicationSettings.LibDir + "\\retentions\\";
                if (CurrentLibraryAttachmentType == DentalData.ToothPartType.libBolt)
                    return DentalData.Config.ApplicationSettings.LibDir + "\\bolts\\";
                return DentalData.Config.ApplicationSettings.LibDir + "\\attachments\\";
            }
        }

        /// <summary>
        /// Refills the file list from the folder named by the selected library entry. It adds only
        /// files whose lowercased extension is in SupportedExtensions. It reselects the file
        /// remembered for that library in _SelectedAttachmentSubtypeForLibrary, or the first file
        /// if none matches. Directory errors go to error reporting, and the list keeps whatever was
        /// added before the failure.
        /// </summary>
        void PopulateAttachmentComboBox()
        {
            attachmentComboBox2.Items.Clear();
            if (attachmentComboBox1.SelectedItem == null) return;

            string lastLibAttachment = null;
            // The key is the library folder name. TryGetValue leaves lastLibAttachment null when
            // nothing was remembered, so the first file is selected below.
            _SelectedAttachmentSubtypeForLibrary.TryGetValue(((System.Windows.Controls.ComboBoxItem)attachmentComboBox1.SelectedItem).Content.ToString(), out lastLibAttachment);

            try
            {
                var dirInfo = new System.IO.DirectoryInfo(LibraryDir + "\\" + (string)((System.Windows.Controls.ComboBoxItem)attachmentComboBox1.SelectedItem).Content);
                foreach (var f in dirInfo.GetFiles())
                {
                    var cbi = new System.Windows.Controls.ComboBoxItem();
                    // An item is created for every file, but only files with supported extensions
                    // are added to the list.
                    if (LoadAttachmentProcessorControl.SupportedExtensions.Contains(f.Extension.ToLowerInvariant()))
                    {
                        cbi.Content = f.Name;
                        attachmentComboBox2.Items.Add(cbi);
                        if (lastLibAttachment != null && f.Name == lastLibAttachment)
                            attachmentComboBox2.SelectedItem = cbi;
                    }
                }
                // Runs after the loop, so a remembered file always wins over the first entry, even
                // when it comes later in the listing.
                if (attachmentComboBox2.SelectedItem == null && attachmentComboBox2.Items.Count > 0)
                    attachmentComboBox2.SelectedItem = attachmentComboBox2.Items[0];
            }
            catch (Exception e)
            {
                DentalConfig.ErrorReporting.HandleException(e);
            }
        }

        /// <summary>
        /// Keeps a separate last-used library name per mode, using the same mapping as LibraryDir.
        /// Switching between attachment, retention, rider and bolt therefore restores each mode's
        /// own folder.
        /// </summary>
        string LastLibrary
        {
            get
            {
                if (CurrentLibraryAttachmentType == DentalData.ToothPartType.libRider)
                    return LastVisualizerLibrary;
                if (CurrentLibraryAttachmentType == DentalData.ToothPartType.libRetention)
                    return LastRetentionLibrary;
                if (CurrentLibraryAttachmentType == DentalData.ToothPartType.libBolt)
                    return LastBoltLibrary;
                return LastAttachmentLibrary;
            }
            set
            {
                if (CurrentLibraryAttachmentType == DentalData.ToothPartType.libRider)
                    LastVisualizerLibrary = value;
                else if (CurrentLibraryAttachmentType == DentalData.ToothPartType.libRetention)
                    LastRetentionLibrary = value;
                else if (CurrentLibraryAttachmentType == DentalData.ToothPartType.libBolt)
                    LastBoltLibrary = value;
                else LastAttachmentLibrary = value;
            }
        }

        /// <summary>
        /// Rebuilds both lists for the current mode. It adds one entry per subfolder of LibraryDir,
        /// then inserts the profile-designer entry at the top. Clearing attachmentComboBox2 here
        /// keeps stale files from the previous mode out of the file list until a folder is selected
        /// again.
        /// </summary>
        void attachmentPopulateLibComboBox()
        {
            var cmb = attachmentComboBox1;
            var cmb2 = attachmentComboBox2;
            try
            {
                cmb.Items.Clear();
                cmb2.Items.Clear();
                var dirInfo = new System.IO.DirectoryInfo(LibraryDir);
                foreach (var dir in dirInfo.GetDirectories())
                {
                    var cbi = new System.Windows.Controls.ComboBoxItem();
                    cbi.Content = dir.Name;
                    cmb.Items.Add(cbi);
                    if (LastLibrary != null && cbi.Content.ToString() == LastLibrary)
                        cmb.SelectedItem = cbi;
                }
                {
                    // The translated designer entry is tagged with tabAttachments.
                    // attachmentComboBox1_SelectionChanged tests this tag to tell the designer
                    // apart from real folders.
                    var cbi = new System.Windows.Controls.ComboBoxItem();
                    cbi.Content = DentalConfig.ConfigBase.Translation["AttachmentProfileDesigner"];
                    cbi.Tag = tabAttachments;
                    // Inserted at index 0 after the folder loop, so the fallback selection below
                    // picks the designer when no stored library matches.
                    cmb.Items.Insert(0, cbi);
                    cbi.FontWeight = System.Windows.FontWeights.Bold;
                    if (LastLibrary != null && cbi.Content.ToString() == LastLibrary)
                        cmb.SelectedItem = cbi;
                    if (cmb.SelectedItem == null && cmb.Items.Count > 0)
                        cmb.SelectedItem = cmb.Items[0];
                }
            }
            catch (Exception e)
            {
                DentalConfig.ErrorReporting.HandleException(e);
            }
        }

        public DentalData.ToothPartType CurrentLibraryAttachmentType
        {
            // When attachmentModeAttachment is null, the mode controls are treated as not yet
            // available and plain attachment is assumed. Otherwise the selectors are tested in the
            // order retention, rider, bolt.
            get
            {
                if (attachmentModeAttachment == null)
                    return DentalData.ToothPartType.libAttachment;
                if (attachmentModeRetention.IsSelected)
                    return DentalData.ToothPartType.libRetention;
                if (attachmentModeRider.IsSelected)
                    return DentalData.ToothPartType.libRider;
                if (attachmentModeBolt.IsSelected)
                    return DentalData.ToothPartType.libBolt;
                return DentalData.ToothPartType.libAttachment;
            }
        }

        public DentalData.BarProfileType CurrentLibraryAttachmentBarProfileType
        {
            // Uses the same selector order as CurrentLibraryAttachmentType, mapping rider to
            // visualizer and every other case to parametric. The two properties must stay in step
            // when modes change.
            get
            {
                if (attachmentModeAttachment == null)
                    return DentalData.BarProfileType.parametric;
                if (attachmentModeRetention.IsSelected)
                    return DentalData.BarProfileType.retention;
                if (attachmentModeRider.IsSelected)
                    return DentalData.BarProfileType.visualizer;
                if (attachmentModeBolt.IsSelected)
                    return DentalData.BarProfileType.bolt;
                return DentalData.BarProfileType.parametric;
            }
        }

        /// <summary>
        /// Brings the held part in line with the current mode and pushes it, even when null, to
        /// every edit interface. A part whose type differs from the mode is retyped, recoloured,
        /// redrawn and set to flat shading. The rotation selector is also reset, to axis rotation
        /// for plain attachments and to free rotation for others.
        /// </summary>
        void UpdateCurrentLibraryAttachment()
        {
            if (CurrentLibraryAttachment != null)
            {
                // update color of the attachment
                if (CurrentLibraryAttachment.PartType != CurrentLibraryAttachmentType)
                {
                    CurrentLibraryAttachment.PartType = CurrentLibraryAttachmentType;
                    CurrentLibraryAttachment.SetColorAndOpacityByType();
                    CurrentLibraryAttachment.Viewer.EnforceDrawNow();
                    CurrentLibraryAttachment.FlatShadingOnly = true;
                    if (CurrentLibraryAttachmentType == DentalData.ToothPartType.libAttachment)
                        checkBoxAttachmentRotationAxis.IsSelected = true;
                    else checkBoxAttachmentRotationFree.IsSelected = true;
                }
                // Applied on every call and after SetColorAndOpacityByType, so the preview always
                // ends at 0.8 opacity whatever the type's own value is.
                CurrentLibraryAttachment.Opacity = 0.8;
            }
            previewSceneRefreshDockMarker();
            if (BarEditInterfaces != null)
            {
                foreach (BarEditInterface bei in BarEditInterfaces)
                    bei.CurrentAttachmentInsertCopyObject = CurrentLibraryAttachment;
                // Every interface has already received the part at this point, so the helper only
                // has to update the last placed attachment.
                UpdateCurrentLibraryAttachmentToLastIfNeeded();
            }
        }

        /// <summary>
        /// Acts only when "update last" is checked, attachment initialization is not running, and
        /// the attachments tab is selected. It walks the interfaces until it reaches
        /// BarEditInterfaceCurrentOrFirst, replaces that interface's last attachment, and redraws
        /// its scene. Interfaces after that one in the list are not reassigned here.
        /// </summary>
        void UpdateCurrentLibraryAttachmentToLastIfNeeded()
        {
            if (m_processor == null)
                return;
            if (attachmentUpdateLast == null || attachmentUpdateLast.IsChecked != true || isAttachmentInitializing || tabAttachments == null || !tabAttachments.IsSelected)
                return;
            if (BarEditInterfaces != null)
            {
                foreach (BarEditInterface bei in BarEditInterfaces)
                {
                    bei.CurrentAttachmentInsertCopyObject = CurrentLibraryAttachment;
                    if (m_processor.BarEditInterfaceCurrentOrFirst == bei)
                    {
                        bei.CurrentAttachmentInsertCopyObject_UpdateLastAttachment();
                        ((DentalData.Scene)bei.Scene).EnforceDrawNow();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The property owns the part it holds, so replacing it disposes the previous one.
        /// Assigning the same instance, including null over null, skips disposal and only reruns
        /// UpdateCurrentLibraryAttachment as a refresh.
        /// </summary>
        public DentalData.ToothPart CurrentLibraryAttachment
        {
            get { return _CurrentLibraryAttachment; }
            set
            {
                if (_CurrentLibraryAttachment == value)
                {
                    UpdateCurrentLibraryAttachment();
                    return;
                }
                if (_CurrentLibraryAttachment != null)
                {
                    _CurrentLibraryAttachment.Dispose();
                    _CurrentLibraryAttachment = null;
                }
                // A value with zero triangles is not stored, so the property ends up null and the
                // dock button below is disabled.
                if (value != null && value.TriangleCount > 0)
                {
                    _CurrentLibraryAttachment = value;
                    // The view setup runs only for parts that belong to the preview scene. It
                    // shows the part, colours it by the current mode, zooms to it, and centres
                    // rotation on its location.
                    if (previewScene != null && _CurrentLibraryAttachment.Viewer == previewScene)
                    {
                        _CurrentLibraryAttachment.IsAddedToViewer = true;
                        _CurrentLibraryAttachment.Visible = true;
                        _CurrentLibraryAttachment.PartType = CurrentLibraryAttachmentType;
                        _CurrentLibraryAttachment.SetColorAndOpacityByType();
                        _CurrentLibraryAttachment.ZoomToObject();
                        previewScene.SetRotationCenter(_CurrentLibraryAttachment.Location, false);
                    }
                }
                if (previewScene != null)
                    previewScene.EnforceDrawNow();
                UpdateCurrentLibraryAttachment();
                if (attachmentPanelDockClick != null)
                    attachmentPanelDockClick.IsEnabled = (CurrentLibraryAttachment != null);
            }
        }

        /// <summary>
        /// Switches between designer mode and file mode. Picking the tagged designer entry clears
        /// the loaded part once when entering that mode and stores the designer as LastLibrary. It
        /// then recomputes the profile and hides the file list. Picking a folder reverses this,
        /// clearing a designer-made part on the way out and refilling the file list.
        /// </summary>
        void attachmentComboBox1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Marking the event handled keeps this SelectionChanged from bubbling to enclosing
            // selectors.
            if (e != null) e.Handled = true;
            // A supplier-info popup from the previously loaded entry is closed before anything
            // else changes.
            if (_lastUsedAttachmentLibraryEntry != null)
            {
                _lastUsedAttachmentLibraryEntry.ForceCloseToolTip();
                _lastUsedAttachmentLibraryEntry = null;
            }
            groupBoxAttachment.ToolTip = null;
            // Without attachmentComboBox2 none of the visibility changes below can be applied, so
            // the handler stops here.
            if (attachmentComboBox2 == null) return;
            if (attachmentComboBox1.SelectedItem != null && attachmentComboBox1.SelectedItem is System.Windows.Controls.ComboBoxItem
                && (attachmentComboBox1.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag == tabAttachments)
            {
                if (!IsAttachmentProfileActive)
                {
                    IsAttachmentProfileActive = true;
                    CurrentLibraryAttachment = null;
                }
                LastLibrary = ((System.Windows.Controls.ComboBoxItem)attachmentComboBox1.SelectedItem).Content.ToString();
                attachmentComboBox2.Items.Clear();
                attachmentbarProfileConfigControl_OnBarProfileParameterChanged(null, null, null);
                labelHelpProfileDesign.Visibility = System.Windows.Visibility.Visible;
                label3.Visibility = System.Windows.Visibility.Hidden;
                attachmentComboBox2.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                labelHelpProfileDesign.Visibility = System.Windows.Visibility.Hidden;
                label3.Visibility = System.Windows.Visibility.Visible;
                attachmentComboBox2.Visibility = System.Windows.Visibility.Visible;
                if (IsAttachmentProfileActive)
                {
                    CurrentLibraryAttachment = null;
                    IsAttachmentProfileActive = false;
                }
                PopulateAttachmentComboBox();
            }
        }

        /// <summary>
        /// Adapts LoadAttachmentProcessor to the loader delegate that BarLibrary.GetAttachment
        /// takes. It passes false and the current processor along with the caller's arguments.
        /// </summary>
        DentalData.ToothPart LoadAttachmentMeshFromFile(DentalData.ToothPartType tpt, DentalData.Scene scene, string fname)
        {
            return LoadAttachmentProcessor.LoadAttachmentMeshFromFile(tpt, scene, fname, false, m_processor);
        }

        /// <summary>
        /// In designer mode any file change only recomputes the profile. Otherwise a missing
        /// selection in either list drops the loaded part, and a valid pair loads that file into
        /// the preview.
        /// </summary>
        void attachmentComboBox2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e != null) e.Handled = true;
            if (IsAttachmentProfileActive)
            {
                attachmentbarProfileConfigControl_OnBarProfileParameterChanged(null, null, null);
                return;
            }
            if (attachmentComboBox2.SelectedItem == null || attachmentComboBox1.SelectedItem == null)
            {
                if (CurrentLibraryAttachment != null)
                    CurrentLibraryAttachment = null;
                return;
            }

            // LibraryDir already ends in a backslash. For example, a LibDir of "L" in bolt mode
            // with folder "A" and file "f" gives "L\bolts\A\f".
            string dir = LibraryDir + (string)((System.Windows.Controls.ComboBoxItem)attachmentComboBox1.SelectedItem).Content + "\\" + (string)((System.Windows.Controls.ComboBoxItem)attachmentComboBox2.SelectedItem).Content;
            using (new DentalGUIHelper.HourGlassHolder())
            {
                // A path that does not exist leaves the current part unchanged.
                if (System.IO.File.Exists(dir))
                {
                    // The preview scene must exist before loading, because the part is created
                    // inside it. If previewScene stays null, newAttachment stays null and the
                    // assignment after the try clears the property.
                    InitializeSceneControl();

                    DentalData.ToothPart newAttachment = null;
                    try
                    {
                        if (previewScene != null)
                        {
                            // Starts as NaN so a dock point is applied further down only when
                            // GetAttachment supplies a finite one.
                            DentalBaseDotNet.Vec3 defaultDockingPoint = DentalBaseDotNet.Vec3.NaN;
                            BarProfileFileXML.AttachmentLibraryEntry ale = null;
                            newAttachment = DentalData.BarLibrary.GetAttachment(previewScene, dir, CurrentLibraryAttachmentType, LoadAttachmentMeshFromFile, ref defaultDockingPoint, ref ale);
                            if (newAttachment == null)
                                throw new Exception("UnableToLoadAttachmentMesh");
                            // Stores the library name and the library-relative file path in the
                            // mesh data, next to the absolute path in FileName.
                            newAttachment.SetMeshData_String("BarAttachmentLibrary", (string)((System.Windows.Controls.ComboBoxItem)attachmentComboBox1.SelectedItem).Content);
                            newAttachment.SetMeshData_String("BarAttachmentLibraryFile", (string)((System.Windows.Controls.ComboBoxItem)attachmentComboBox1.SelectedItem).Content + "\\" + (string)((System.Windows.Controls.ComboBoxItem)attachmentComboBox2.SelectedItem).Content);
                            newAttachment.FileName = dir;
                            if (ale != null)
                            {
                                // Supplier info is shown only while the control is loaded, the
                                // attachments tab is selected and the setting allows it. If a
                                // popup opens, the group box tooltip stays empty until the popup
                                // closes and then takes the entry's tooltip. Otherwise the tooltip
                                // is set at once.
                                if (IsLoaded && tabAttachments.IsSelected && DentalData.Config.ApplicationSettings.ShowSupplierInfoInfo)
                                {
                                    if (_lastUsedAttachmentLibraryEntry != null)
                                        _lastUsedAttachmentLibraryEntry.ForceCloseToolTip();
                                    if (ale.ShowToolTipIfRequired(System.Windows.Window.GetWindow(this), DentalData.Config.ApplicationSettings.SupplierInfoVisibilityDuration, DentalData.Config.ApplicationSettings.AllowUserCloseSupplierInfo))
                                    {
                                        groupBoxAttachment.ToolTip = null;
                                        ale.SetOnToolTipWindowClosed((o, arg) => { groupBoxAttachment.ToolTip = ale.GetToolTip(); });
                                    }
                                    else groupBoxAttachment.ToolTip = ale.GetToolTip();
                                    // Kept so the next library or file change can force this
                                    // entry's popup closed.
                                    _lastUsedAttachmentLibraryEntry = ale;
                                }
                            }
                            else groupBoxAttachment.ToolTip = null;
                            // Stores -1 when there is no library entry, 1 when the entry is signed
                            // and 0 when it is not.
                            newAttachment.SetMeshData_Int("BarAttachmentLibrarySigned", ale == null ? -1 : (ale.IsSigned ? 1 : 0));
                            if (newAttachment.IsConfidential)
                            {
                                bool LCV = (ale != null && ale.IsSigned);
                                // With the AttachmentLfCrSgn setting on, a confidential part needs
                                // a signed entry. Otherwise it is removed and disposed here, and
                                // the exception falls into the general catch, which shows the
                                // broken-file message and clears the attachment.
                                if (!LCV && DentalData.Config.ApplicationSettings.AttachmentLfCrSgn)
                                {
                                    newAttachment.RemovePart();
                                    newAttachment.Dispose();
                                    throw new Exception("Encrypted signature check failed failed");
                                }
                            }
                            newAttachment.SetColorAndOpacityByType();

                            if (!defaultDockingPoint.isNaN_Or_Infinity)
                                BarEditInterface.SetAttachmentDockPoint(newAttachment, defaultDockingPoint);

                            LoadAttachmentProcessor.AttachmentInitCurrentLoadedLibraryAttachmentMetaData(newAttachment, m_processor);
                            newAttachment.FlatShadingOnly = true;
                            // Remembers this file for its library so PopulateAttachmentComboBox
                            // can reselect it. Null item content is stored as an empty string.
                            _SelectedAttachmentSubtypeForLibrary[((System.Windows.Controls.ComboBoxItem)attachmentComboBox1.SelectedItem).Content.ToString()] = ((System.Windows.Controls.ComboBoxItem)attachmentComboBox2.SelectedItem).Content?.ToString() ?? "";
                            LastLibrary = ((System.Windows.Controls.ComboBoxItem)attachmentComboBox1.SelectedItem).Content.ToString();
                        }
                    }
                    catch (DentalBaseDotNet.UserBreakException)
                    {
                        CurrentLibraryAttachment = null;
                        return;
                    }
                    catch (Exception ex)
                    {
                        DentalConfig.SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["AttachmentFileBroken"] + ": " + dir + System.Environment.NewLine + System.Environment.NewLine + "(" + DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex) + ")");
                        CurrentLibraryAttachment = null;
                        return;
                    }
                    // Assigned only after the try succeeds, so the setter takes ownership of a
                    // fully prepared part and disposes the one it replaces.
                    CurrentLibraryAttachment = newAttachment;
                }
            }
        }

        /// <summary>
        /// Does nothing when the preview scene is already initialized. A scene that exists but is
        /// not initialized is disposed and replaced by the host's scene. With the software path the
        /// scene is initialized and its view reset immediately. With D3D both wait for the
        /// container's Loaded event.
        /// </summary>
        void InitializeSceneControl()
        {
            if (previewScene != null && previewScene.IsInitialized)
                return;
            if (previewScene != null)
                previewScene.Dispose();
            if (viewerHost == null || viewerHost.SceneContainer == null)
                return;
            previewScene = viewerHost.Scene as DentalData.Scene;
            {
                var sc = previewScene;
                // Turns off 3D mouse input and hides the border, makes the scene a single-object
                // viewer, and takes a context-menu-disabled lock that is kept in m_lockPrevieww.
                sc.Input3DMouseEnabled = 0;
                sc.BorderStyle = System.Windows.Forms.BorderStyle.None;
                if (!viewerHost.IsUsingD3D)
                {
                    sc.Initialize();
                }
                else
                {
                    // D3D setup needs the window handle, which InitializeWPFSceneControl reads
                    // once the container is loaded.
                    viewerHost.SceneContainer.Loaded += InitializeWPFSceneControl;
                }
                sc.IsSingleObjectModeViewer = true;
                sc.BackColor = DentalData.Config.ColorParams.GetColor("DialogBackground");
                m_lockPrevieww = sc.GetContextMenusDisabledLock();
                previewScene.MouseEnter += previewScene_MouseEnter;
                previewScene.OnMouseDownObject += previewScene_OnMouseDownObject;
                previewScene.OnMouseMoveOverObject += previewScene_OnMouseMoveOverObject;
                if (!viewerHost.IsUsingD3D)
                    previewSceneResetViewDirection();
                sc.Refresh();
            }
        }

        /// <summary>
        /// Looks up the handle of the window that hosts this control, initializes the WPF scene
        /// with it, and then applies the default view that the D3D path skipped earlier.
        /// </summary>
        void InitializeWPFSceneControl(object sender, System.EventArgs e)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(System.Windows.Window.GetWindow(this));
            viewerHost.InitializeWPFScene(helper.Handle, null);
            previewSceneResetViewDirection();
        }

        /// <summary>
        /// Zooms back to the part when it has drifted out of the visible draw area, so the user can
        /// find it again on entering the preview.
        /// </summary>
        void previewScene_MouseEnter(object sender, System.EventArgs e)
        {
            if (previewScene != null && CurrentLibraryAttachment != null && !CurrentLibraryAttachment.Visible_InDrawArea)
                CurrentLibraryAttachment.ZoomToObject();
        }

        /// <summary>
        /// Removes the previous dock marker and places a blue sphere of size 0.02 at the part's
        /// dock point. With no part, or a NaN or infinite dock point, no marker is placed and the
        /// scene is only redrawn.
        /// </summary>
        void previewSceneRefreshDockMarker()
        {
            if (previewScene == null)
                return;
            if (m_previewSceneDockMarker != null)
            {
                m_previewSceneDockMarker.Dispose();
                m_previewSceneDockMarker = null;
            }

            DentalBaseDotNet.Vec3 dockPoint = DentalBaseDotNet.Vec3.NaN;
            if (CurrentLibraryAttachment != null)
                dockPoint = DentalProcessors.BarEditInterface.GetAttachmentDockPoint(CurrentLibraryAttachment);
            if (dockPoint.isNaN_Or_Infinity)
            {
                previewScene.EnforceDrawNow();
                return;
            }
            m_previewSceneDockMarker = previewScene.AddSphereMarker(dockPoint, 0.02, System.Drawing.Color.Blue, true);
            previewScene.EnforceDrawNow();
        }

        /// <summary>
        /// A left-button drag over the previewed part moves its dock point to the hit location.
        /// This is skipped while mouse view navigation is active, when there is no valid hit, or
        /// when the part is not in this preview scene or is disposed. Afterwards the marker is
        /// refreshed and the last attachment may be updated.
        /// </summary>
        void previewScene_OnMouseMoveOverObject(DentalBaseDotNet.ViewerMouseEventArgs argsMayBeNull)
        {
            if (argsMayBeNull == null || argsMayBeNull.Button != System.Windows.Forms.MouseButtons.Left || previewScene == null || !previewScene.IsInitialized
                || previewScene.IsMouseViewIsActivated || argsMayBeNull.ObjectPartInfo == null || argsMayBeNull.ObjectPartInfo.LocationGlobal.isNaN_Or_Infinity)
                return;
            if (CurrentLibraryAttachment == null || CurrentLibraryAttachment.Viewer != previewScene || CurrentLibraryAttachment.IsDisposedViewerObject)
                return;
            DentalProcessors.BarEditInterface.SetAttachmentDockPoint(CurrentLibraryAttachment, argsMayBeNull.ObjectPartInfo.LocationGlobal);
            previewSceneRefreshDockMarker();
            UpdateCurrentLibraryAttachmentToLastIfNeeded();
        }

        /// <summary>
        /// Reusing the move handler lets a single left click set the dock point as well.
        /// </summary>
        void previewScene_OnMouseDownObject(DentalBaseDotNet.ViewerMouseEventArgs argsMayBeNull)
        {
            previewScene_OnMouseMoveOverObject(argsMayBeNull);
        }

        /// <summary>
        /// Sets the view axes to X, Z and Y, then looks along (-0.2, 1, -0.2) in x, y, z, a mostly
        /// +Y direction tilted slightly toward -X and -Z.
        /// </summary>
        void previewSceneResetViewDirection()
        {
            if (previewScene == null)
                return;
            previewScene.SetViewAxes(DentalBaseDotNet.Vec3.AxisX, DentalBaseDotNet.Vec3.AxisZ, DentalBaseDotNet.Vec3.AxisY);
            previewScene.ViewDirection = (-DentalBaseDotNet.Vec3.AxisX * 0.2 - DentalBaseDotNet.Vec3.AxisZ * 0.2 + DentalBaseDotNet.Vec3.AxisY);
            previewScene.EnforceDrawNow();
        }

        /// <summary>
        /// Shared handler for the reset buttons, which tells them apart by sender. A part without a
        /// finite dock point always goes to the origin. Otherwise the Z, X and Y buttons zero one
        /// coordinate, so (1, 2, 3) with the Z button becomes (1, 2, 0). The centre button uses the
        /// bounding-box centre, and any other sender resets to the origin.
        /// </summary>
        void attachmentButtonResetClick_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (previewScene == null)
                return;
            if (CurrentLibraryAttachment == null)
                return;
            DentalBaseDotNet.Vec3 newPoint = DentalProcessors.BarEditInterface.GetAttachmentDockPoint(CurrentLibraryAttachment);
            if (newPoint.isNaN_Or_Infinity)
                newPoint = DentalBaseDotNet.Vec3.Zero;
            else if ((object)sender == attachmentButtonResetClickZeroZ)
                newPoint.z = 0;
            else if ((object)sender == attachmentButtonResetClickZeroX)
                newPoint.x = 0;
            else if ((object)sender == attachmentButtonResetClickZeroY)
                newPoint.y = 0;
            else if ((object)sender == attachmentButtonResetClickCenter)
                newPoint = CurrentLibraryAttachment.BoundingBox.Center;
            else newPoint = DentalBaseDotNet.Vec3.Zero;
            DentalProcessors.BarEditInterface.SetAttachmentDockPoint(CurrentLibraryAttachment, newPoint);
            previewSceneRefreshDockMarker();
            UpdateCurrentLibraryAttachmentToLastIfNeeded();
        }

        /// <summary>
        /// Passes NaN when the distance checkbox is checked or indeterminate, because IsChecked !=
        /// false includes null, and passes double.MaxValue only when it is unchecked. It applies to
        /// each interface in BarEditInterfaceCurrentOrAll.
        /// </summary>
        void attachmentButtonUpdateGingiva_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (m_processor == null || m_processor.GetScene() == null)
                return;
            foreach (BarEditInterface bei in m_processor.BarEditInterfaceCurrentOrAll)
                bei.AdaptAttachmentsToGingiva(distanceToGingivaCheckBox.IsChecked != false ? double.NaN : double.MaxValue);
            m_processor.GetScene().EnforceDrawNow();
        }

        /// <summary>
        /// Refreshes each interface's insert visualization before UpdateCurrentLibraryAttachment
        /// hands the current part back to every interface.
        /// </summary>
        void attachmentCreateNew_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (m_processor == null || m_processor.GetScene() == null)
                return;
            foreach (BarEditInterface bei in m_processor.BarEditInterfaceCurrentOrAll)
                bei.UpdateCurrentAttachmentInsertVisualization(true);
            UpdateCurrentLibraryAttachment();
            m_processor.GetScene().EnforceDrawNow();
        }

        /// <summary>
        /// UpdateCurrentLibraryAttachment reaches UpdateCurrentLibraryAttachmentToLastIfNeeded, so
        /// checking this box applies the current part to the last attachment right away when the
        /// other conditions hold.
        /// </summary>
        void attachmentUpdateLast_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (m_processor == null || m_processor.GetScene() == null)
                return;
            UpdateCurrentLibraryAttachment();
            m_processor.GetScene().EnforceDrawNow();
        }

        void checkBoxAttachmentRotation_CheckedChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            if (m_processor == null || m_processor.GetScene() == null)
                return;
            // Rotation mode codes: 1 for axis rotation, 5 for view rotation, and 0 for any other
            // selection, such as free rotation.
            int state = 0;
            if (checkBoxAttachmentRotationAxis.IsSelected)
                state = 1;
            else if (checkBoxAttachmentRotationView.IsSelected)
                state = 5; // View
            // The mode is set on every interface in BarEditInterfaces, not only on the current one
            // as in the gingiva and create-new handlers.
            foreach (BarEditInterface bei in m_processor.BarEditInterfaces)
            {
                bei.AttachmentRotationMode = state;
            }
            m_processor.GetScene().EnforceDrawNow();
        }
    }
}
