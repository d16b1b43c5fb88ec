using DentalData;
using DentalHelperLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for AddRemoveMeshProcessorControl.xaml
    /// </summary>
    public partial class AddRemoveMeshProcessorControl : IProcessorControl, ICanDropFilesToMainWindow, IAcceptedOrRejected
    {
        private void cbToothPartType2Load_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (Processor == null || !m_Initialized)
                return;
            closeRegistrationTool();

            var selectedPartType = SelectedPartType;
            var jawSelected = AllTeethExceptAntagonistInSameJaw();

            JawType? jawToShow = null;

            jawSelectionContainer.IsEnabled = true;
            buttonLoad.IsEnabled = true;
            buttonGenericVisualizationColorMarker.IsChecked = false;
            buttonGenericVisualizationColorMarker.IsEnabled = false;
            buttonSelectGenericVisualizationColor.IsEnabled = false;
            UpdateCorrection(false, 0);

            switch (selectedPartType)
            {
                case ToothPartType.MouthMaskToMove:
                    {
                        // Mouth masks may go on either jaw or both. When teeth are selected, the
                        // mask goes on the jaw opposite those teeth and the choice is locked.
                        AvailableJaws = new System.Collections.ObjectModel.ObservableCollection<JawType>(new[] { JawType.UPPER, JawType.LOWER, JawType.BOTH }.ToList());

                        if (jawSelected)
                        {
                            if (UpperJawsContainsTeethExceptAntagonist)
                                jawToShow = JawType.LOWER;
                            else
                                jawToShow = JawType.UPPER;
                            cbJawSelection.SelectedItem = jawToShow;
                            cbJawSelection.IsEnabled = false;
                            buttonCreatePlate.IsEnabled = true;
                            buttonLoad.IsEnabled = true;
                        }
                        else
                        {
                            AvailableJaws = new System.Collections.ObjectModel.ObservableCollection<JawType>(new[] { JawType.UPPER, JawType.LOWER }.ToList());
                            cbJawSelection.SelectedIndex = -1;
                            buttonCreatePlate.IsEnabled = false;
                            buttonLoad.IsEnabled = false;
                            cbJawSelection.IsEnabled = true;
                        }

                    }
                    break;
                case ToothPartType.HelpSurfaceCreateMarksMarker:
                case ToothPartType.TreatmentMarker:
                case ToothPartType.Spacer:
                case ToothPartType.SpacerUpperJaw:
                case ToothPartType.Pontic:
                case ToothPartType.MagiPlier2:
                case ToothPartType.SurfaceMesh:
                case ToothPartType.GenericVisualization:
                case ToothPartType.CementationLid:
                case ToothPartType.CementationLidUpperJaw:
                    {
                        //VIS-547
                        if (SpecialRestrictedTeethInOneJawMode && selectedPartType != ToothPartType.Pontic && JawTypeApplicableTeethRestriction != null)
                        {
                            AvailableJaws = new System.Collections.ObjectModel.ObservableCollection<JawType>(new[] { (JawType)JawTypeApplicableTeethRestriction }.ToList());
                            cbJawSelection.SelectedIndex = 0;
                            buttonLoad.IsEnabled = true;
                            cbJawSelection.IsEnabled = true;
                        }
                        else if (jawSelected)
                        {
                            AvailableJaws = new System.Collections.ObjectModel.ObservableCollection<JawType>(new[] { JawType.UPPER, JawType.LOWER }.ToList());
                            // Markers, spacers and similar parts go on the same jaw as the
                            // selected teeth, unlike mouth masks.
                            if (UpperJawsContainsTeethExceptAntagonist)
                                jawToShow = JawType.UPPER;
                            else
                                jawToShow = JawType.LOWER;
                            cbJawSelection.SelectedItem = jawToShow;
                            cbJawSelection.IsEnabled = false;
                            buttonLoad.IsEnabled = true;
                        }
                        else
                        {
                            AvailableJaws = new System.Collections.ObjectModel.ObservableCollection<JawType>(new[] { JawType.UPPER, JawType.LOWER }.ToList());
                            // Only pontics may be loaded onto both jaws when no teeth are
                            // selected.
                            if (selectedPartType == ToothPartType.Pontic)
                            {
                                AvailableJaws.Add(JawType.BOTH);
                            }
                            cbJawSelection.SelectedIndex = -1;
                            // Loading stays disabled until a jaw is chosen; see
                            // cbJawSelection_SelectionChanged.
                            buttonLoad.IsEnabled = false;
                            cbJawSelection.IsEnabled = true;
                        }

                        buttonCreatePlate.IsEnabled = false;

                        if (DentalData.Config.ApplicationSettings.ImplantPlanningMode)
                        {
                            var geometry_list = GetJaw().AllPartsOfType(selectedPartType);

                            // An empty list is valid; otherwise loading is blocked if none of the
                            // existing parts of this type pass the implant-planning filter.
                            var valid = geometry_list.Count == 0 || ImplantPlanningHelper.FilterOutToothPartsNotAllowedToBeMovedInImplantPlanningMode(geometry_list).Count > 0;
                            if (!valid)
                            {
                                //VIS-1705 preventing to load geometry if this geometry is not allowed to be moved in implant planning mode
                                buttonLoad.IsEnabled = false;
                                var text = DentalConfig.ConfigBase.Translation.StringFormat("AddRemoveMesh.PreventExchangeOfRegistrationMesh.Message", DentalConfig.ConfigBase.Translation[selectedPartType.ToString()].ToLower());
                                DentalGUIHelper.SolverenNotification.Show(text, DentalConfig.ConfigBase.Translation.StringFormat("AddRemoveMesh.PreventExchangeOfRegistrationMesh.Title", DentalConfig.ConfigBase.Translation[selectedPartType.ToString()]));
                            }
                        }
                    }
                    break;

                case ToothPartType.Core:
                    AvailableJaws = new System.Collections.ObjectModel.ObservableCollection<JawType>(new[] { JawType.UPPER, JawType.LOWER }.ToList());
                    cbJawSelection.SelectedIndex = 0;
                    buttonLoad.IsEnabled = true;
                    cbJawSelection.IsEnabled = true;
                    buttonCreatePlate.IsEnabled = false;
                    jawSelectionContainer.IsEnabled = true;
                    buttonGenericVisualizationColorMarker.IsEnabled = false;
                    break;

                case ToothPartType.HelpSurfaceCreateMarksMarkerMesh:
                    cbJawSelection.SelectedIndex = -1;
                    buttonLoad.IsEnabled = true;
                    cbJawSelection.IsEnabled = false;
                    buttonCreatePlate.IsEnabled = false;
                    jawSelectionContainer.IsEnabled = false;
                    buttonGenericVisualizationColorMarker.IsEnabled = false;
                    break;
                case ToothPartType.LegacyMissingOrDamagedSteg:
                    cbJawSelection.SelectedIndex = -1;
                    buttonLoad.IsEnabled = true;
                    cbJawSelection.IsEnabled = false;
                    buttonCreatePlate.IsEnabled = true;
                    jawSelectionContainer.IsEnabled = false;
                    buttonGenericVisualizationColorMarker.IsEnabled = true;
                    break;

                case ToothPartType.LowerAndUpperJaw:
                    AvailableJaws = new System.Collections.ObjectModel.ObservableCollection<JawType>(new[] { JawType.UPPER, JawType.LOWER, JawType.BOTH }.ToList());
                    // Index 2 selects BOTH, the third entry in the list just built.
                    cbJawSelection.SelectedIndex = 2;
                    buttonLoad.IsEnabled = true;
                    cbJawSelection.IsEnabled = true;
                    buttonCreatePlate.IsEnabled = false;
                    jawSelectionContainer.IsEnabled = true;
                    buttonGenericVisualizationColorMarker.IsEnabled = false;
                    break;
            }
            switch (selectedPartType)
            {

                case ToothPartType.CementationLid:
                case ToothPartType.CementationLidUpperJaw:
                case ToothPartType.LegacyMissingOrDamagedSteg:
                    // Only these part types are generated instead of loaded.
                    IsGenerateGeometryMode = true;
                    break;
                default:
                    IsGenerateGeometryMode = false;
                    break;
            }
            RaisePropertyChanged("ShowAdditionalToolsInGenerateGeometryMode");

            // When the jaw choice is locked in restricted mode, the combo box shows the applicable
            // tooth numbers instead.
            if (!cbJawSelection.IsEnabled && SpecialRestrictedTeethInOneJawMode)
            {
                cbJawSelection.Text = DentalData.ToothList.ToothNumbersForDisplay(m_processor.ApplicableTeeth, true);
            }

            buttonCorrectAntagonistOC.IsChecked = false;

            buttonCorrectAntagonistOC.IsChecked = false;
            buttonCorrectAntagonistFree.IsChecked = false;
            // The correction buttons are unchecked first so that tab_SelectionChanged can update
            // them before the default is chosen below.
            tab_SelectionChanged(null, null);

            if (buttonCorrectAntagonistOC.IsEnabled)
            {
                if (SelectedPartType == ToothPartType.MouthMaskToMove)
                {
                    //VIS-744, SAM-175
                    buttonCorrectAntagonistOC.IsChecked = true;
                }
            }
            if (buttonCorrectAntagonistFree.IsEnabled)
            {
                if (SelectedPartType != ToothPartType.MouthMaskToMove)
                {
                    //VIS-744, SAM-175
                    buttonCorrectAntagonistFree.IsChecked = true;
                }
            }

            // In implant-planning mode the jaw box is hidden and the jaw is set from the planning
            // jaw. This overrides whatever the switch chose: the mask goes on the opposite jaw,
            // and other parts go on the planning jaw.
            if (DentalData.Config.ApplicationSettings.ImplantPlanningMode)
            {
                cbJawSelection.Visibility = Visibility.Collapsed;
                cbJawSelectionLabel.Visibility = Visibility.Collapsed;
                cbJawSelection.IsEnabled = true;
                if (ImplantPlanningHelper.ImplantPlanningOnUpperJaw(GetJaw()))
                {
                    //VIS-1741
                    cbJawSelection.SelectedItem = (SelectedPartType == ToothPartType.MouthMaskToMove) ? JawType.LOWER : JawType.UPPER;
                }
                else
                {
                    cbJawSelection.SelectedItem = (SelectedPartType == ToothPartType.MouthMaskToMove) ? JawType.UPPER : JawType.LOWER;
                }
            }

            RaisePartsToModifyCurrentlySelectedEvents();

            // The property visualiser is rebuilt because the selected part type has changed.
            DeleteObjectPropertyVisualizer();
            DeleteCoordinateSystemVisualizer();
            InitObjectPropertyVisualizer();
            InitValueSliderState();
        }

        private void cbJawSelection_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // An empty selection blocks loading only while the user can still choose; a locked,
            // empty box, as with marker meshes, keeps Load available.
            if (cbJawSelection.SelectedIndex == -1 && cbJawSelection.IsEnabled)
            {
                buttonLoad.IsEnabled = false;
                buttonCreatePlate.IsEnabled = false;
            }
            else
            {
                buttonLoad.IsEnabled = true;
                buttonCreatePlate.IsEnabled = (SelectedPartType == ToothPartType.MouthMaskToMove);
            }
            RaisePartsToModifyCurrentlySelectedEvents();
        }

        private void buttonGenericVisualizationColorSelector_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            //VIS-447

            var colorForm = new System.Windows.Forms.ColorDialog();
            var dialogResult = colorForm.ShowDialog();
            if (dialogResult == System.Windows.Forms.DialogResult.OK)
            {
                var checkeddColor = new SolidColorBrush(DentalConfig.Utils.ColorUtil.ToWPFColor(colorForm.Color));
                genericVisualizationCurrentColorPresenter.Fill = checkeddColor;
                // A colour is applied only when exactly one part is selected; with several
                // selected, the user is asked to click a part instead.
                if (PartsToModifyCurrentlySelected.Count == 1)
                {
                    SetToothPartColor(PartsToModifyCurrentlySelected[0], DentalConfig.Utils.ColorUtil.ToWinformsColor(checkeddColor.Color));
                }
                else if (PartsToModifyCurrentlySelected.Count > 1)
                {
                    DentalGUIHelper.SolverenNotification.Show(DentalConfig.ConfigBase.Translation["AddRemoveMesh.PartClickInvitation"], Title);
                }
            }


        }

        private void buttonResetGenericVisualizationColor_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            genericVisualizationCurrentColorPresenter.Fill = null;
        }

        private void buttonGenericVisualizationColorMarker_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            labelColorHelp.Visibility = System.Windows.Visibility.Visible;
            UpdateCorrection(false, 0);
            buttonSelectGenericVisualizationColor.IsEnabled = true;
            RaisePropertyChanged("ShowAdditionalToolsInGenerateGeometryMode");
        }

        private void buttonGenericVisualizationColorMarker_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            labelColorHelp.Visibility = Visibility.Hidden;
            buttonSelectGenericVisualizationColor.IsEnabled = false;
            RaisePropertyChanged("ShowAdditionalToolsInGenerateGeometryMode");
        }

        private void buttonMoveUpDownBySlider_Click(object sender, RoutedEventArgs e)
        {
            if (IsGenerateGeometryMode)
            {
                if (PartToModifyCurrentlySelected == null) return;
                try
                {
                    // Mesh-changed notifications are detached during the edit; the finally block
                    // removes and re-adds the handler, so it is attached exactly once whatever
                    // happens.
                    PartToModifyCurrentlySelected.OnMeshChanged -= p_OnMeshChanged;
                    var zStepSize = vsPlacementZ.Value ?? 0;
                    if (rbMove.IsChecked ?? true)
                    {
                        if (sender == buttonMoveDownBySlider)
                        {
                            zStepSize = -zStepSize;
                        }

                        var moveVec = new DentalBaseDotNet.Vec3(0.0, 0.0, zStepSize);
                        if (rbAxisX.IsChecked ?? false)
                            moveVec = new DentalBaseDotNet.Vec3(zStepSize, 0.0, 0.0);
                        else if (rbAxisY.IsChecked ?? false)
                            moveVec = new DentalBaseDotNet.Vec3(0.0, zStepSize, 0.0);

                        // The part is registered for undo and backed up before it changes, so the
                        // step can be undone.
                        m_UndoRedoControlInformation.AddPart(PartToModifyCurrentlySelected);
                        PartToModifyCurrentlySelected.Backup_StoreData(true);
                        PartToModifyCurrentlySelected.Location = PartToModifyCurrentlySelected.Location + moveVec;
                    }
                    else
                    {
                        if (sender == buttonMoveDownBySlider)
                        {
                            // Scaling down uses the reciprocal of the slider value, so pressing
                            // down after up restores the size, e.g. 1.25 then 0.8. A slider value
                            // of zero gives an infinite factor here.
                            zStepSize = 1.0 / zStepSize;
                        }

                        var scaleVecVec = new DentalBaseDotNet.Vec3(1, 1, zStepSize);
                        if (rbAxisX.IsChecked ?? false)
                            scaleVecVec = new DentalBaseDotNet.Vec3(zStepSize, 1, 1);
                        else if (rbAxisY.IsChecked ?? false)
                            scaleVecVec = new DentalBaseDotNet.Vec3(1, zStepSize, 1);

                        // Scaling about the part's own centre keeps it in place while it grows or
                        // shrinks.
                        var matScale = DentalBaseDotNet.Matrix4.Scaling(scaleVecVec, PartToModifyCurrentlySelected.GetCenter());
                        m_UndoRedoControlInformation.AddPart(PartToModifyCurrentlySelected);
                        PartToModifyCurrentlySelected.Backup_StoreData(true);
                        PartToModifyCurrentlySelected.Transform(matScale);

                        //SOLID_MODELING_VIS_421
                        if (_RecreateGeometryTimer != null)
                        {
                            _RecreateGeometryTimer.Stop();
                            _RecreateGeometryTimer.Start();
                        }
                    }
                }
                finally
                {
                    PartToModifyCurrentlySelected.ProcessMeshChangedEvents(false);
                    PartToModifyCurrentlySelected.OnMeshChanged -= p_OnMeshChanged;
                    PartToModifyCurrentlySelected.OnMeshChanged += p_OnMeshChanged;
                }
            }
            else
            {
                var zStepSize = vsPlacementZ.Value ?? 0;
                if (sender == buttonMoveDownBySlider)
                {
                    zStepSize = -zStepSize;
                }
                //VIS-839 The buttons to move the marker now also move the marker correctly on both jaws.

                foreach (var l_part in PartsToModifyCurrentlySelected)
                {
                    m_UndoRedoControlInformation.AddPart(l_part);
                    l_part.Backup_StoreData(true);
                    // By default a positive slider step moves the part down in Z; the multiplier
                    // turns to +1 when the occlusal axis points down.
                    var searchBandOrientationMultipliers = -1;
                    //Determine scroll direction based on axis occlusal orientation
                    if (!l_part.AxisOcclusal.isNaN_Or_Infinity && l_part.AxisOcclusal.z < 0.0)
                    {
                        searchBandOrientationMultipliers *= -1;
                    }
                    else if (l_part.IsLower != null)
                    {
                        //Determine scroll from opposite jaw center
                        var antagonistANC = (l_part.IsLower == true) ? l_part.Jaw.UpperTeeth : l_part.Jaw.LowerTeeth;
                        if (antagonistANC != null && antagonistANC.Count > 0)
                        {
                            var antagonistCenter = antagonistANC[0].Center ?? DentalBaseDotNet.Vec3.NaN;
                            if (!antagonistCenter.isNaN)
                            {
                                var c = l_part.GetCenter();
                                if (!c.isNaN)
                                {
                                    // When there is no usable occlusal axis, the direction comes
                                    // from the antagonist: the sign of the Z component toward the
                                    // plane through the first antagonist tooth's centre. Since
                                    // that vector is normalised, its Z is +1 or -1.
                                    var planeToCenter = new DentalBaseDotNet.CPlane(DentalBaseDotNet.Vec3.AxisZ, antagonistCenter);
                                    var markerPosProjectionOntoPlane = planeToCenter.projectPoint(l_part.GetCenter());
                                    var markerToProjection = markerPosProjectionOntoPlane - l_part.GetCenter();
                                    var orientation = markerToProjection.GetNormalized();
                                    zStepSize = zStepSize * orientation.z;
                                }
                            }
                        }
                    }
                    var moveVec = new DentalBaseDotNet.Vec3(0.0, 0.0, zStepSize) * searchBandOrientationMultipliers;

                    //DentalProcessors.CorrectJawRelationProcessor uses the toothPart as normal so we need
                    //to move the cutting Band depending on their axisOcclusal as well, to keep the
                    //correct behaviour.
                    if (m_processor is DentalProcessors.CorrectJawRelationProcessor)
                    {
                        if (!l_part.AxisOcclusal.isNaN_Or_Infinity)
                        {
                            // For this processor the move follows the part's occlusal axis instead
                            // of world Z, because the processor uses the part as a normal; the
                            // multiplier is not applied on this path.
                            moveVec = -l_part.AxisOcclusal.GetNormalized() * zStepSize;
                            if (sender == buttonMoveDownBySlider)
                            {
                                moveVec = -l_part.AxisOcclusal.GetNormalized() * zStepSize;
                            }
                        }
                    }
                    // Only tooth parts are moved, even though every selected part was already
                    // added to undo and backed up.
                    if (l_part is DentalData.ToothPart)
                    {
                        ((DentalData.ToothPart)l_part).Location += moveVec;
                    }
                }
                var l_scene = GetScene();
                if (l_scene != null)
                {
                    // Forces a redraw so the moved parts show up at once.
                    l_scene.EnforceDrawNow();
                }
            }
        }

        private void closeRegistrationTool()
        {
            if (rToolWindow != null)
            {
                // Both dispose and close failures are ignored, so that closing always gets to
                // clear the reference.
                var registration3DTool = (rToolWindow.Control as Registration3DTool);
                if (registration3DTool != null)
                {
                    try
                    {
                        registration3DTool.Dispose();
                    }
                    catch (Exception) { }
                }
                try
                {
                    rToolWindow.Close();
                }
                catch (Exception) { }
                rToolWindow = null;
            }
        }

        private void HostingWindow_ContentRendered(object sender, EventArgs e)
        {
            var window = sender as DentalToolWindow;
            if (window == null || window.IsDisposed) return;
            // Puts the tool window at the bottom-right corner of the hosting window.
            window.Left = Window.GetWindow(this).Left + Window.GetWindow(this).Width - window.ActualWidth;
            window.Top = Window.GetWindow(this).Top + Window.GetWindow(this).Height - window.ActualHeight;
        }

        private void HostingWindow_Closed(object sender, EventArgs e)
        {
            if (GetScene() == null) return;
            // Restores the freeform settings that were saved before the tool opened.
            GetScene().FreeformSettings = _actualFreeformSettingsBackup;

            overlayRectangle.Visibility = Visibility.Collapsed;
            UpdateCorrection(true, 0);

        }

        protected virtual void buttonShowRegisrationTool_Click(object sender, RoutedEventArgs e)
        {
            if (GetScene() == null) return;

            //so freeforming can be done immediately
            var l_ffs = GetScene().FreeformSettings;
            l_ffs.type = DentalBaseDotNet.FreeformType.NORMAL;
            GetScene().FreeformSettings = l_ffs;

            var dcw = this.DentalCADWindow as DentalCADWindow;
            if (dcw != null)
            {
                // Any other open registration tool is closed first, so only one exists at a time.
                dcw.CloseToolWindow(typeof(Registration3DTool), false);
            }
            closeRegistrationTool();

            if (PartsToModifyCurrentlySelectedWithFreeforming == null || PartsToModifyCurrentlySelectedWithFreeforming.Count == 0) return;

            var reg_control = new Registration3DTool(GetScene()) { Margin = new Thickness(12, 8, 12, 8) };
            reg_control.DoNotAddRestrictFromClicksToThisPartsToMovedParts = !DentalData.Config.ApplicationSettings.AddRemoveMeshRegistrationMoveAllPartsTogether;

            var partsOfInterest = new List<DentalBaseDotNet.ViewerObject>();
            foreach (var part in PartsToModifyCurrentlySelectedWithFreeforming)
            {
                if (part.FreeformingAllowed)
                {
                    // Each part is backed up before freeforming so the change can be undone.
                    part.Backup_StoreData(false);
                    partsOfInterest.Add(part);
                    // Scaling is allowed in the tool only when a marker mesh is among the parts.
                    if (part.PartType == ToothPartType.HelpSurfaceCreateMarksMarkerMesh)
                        reg_control.AllowScaling = true;
                }
            }
            reg_control.RestrictFromClicksToThisParts = partsOfInterest;

            // If no selected part allows freeforming, the tool is dropped and the overlay never
            // appears.
            if (reg_control.RestrictFromClicksToThisParts.Count == 0)
            {
                reg_control.Dispose();
                return;
            }

            overlayRectangle.ShowingMessage = DentalConfig.ConfigBase.Translation.StringFormat("UIBlockingOverlayShowingMessageText",
                DentalConfig.ConfigBase.Translation["DentalHelperLib.Registration3DTool.Title"]);
            // The overlay blocks this panel while the tool window is open; the Closed handler
            // hides it again.
            overlayRectangle.Visibility = Visibility.Visible;

            // The title uses the type of the first selected part, even when several are selected.
            this.rToolWindow = new DentalHelperLib.DentalToolWindow(Window.GetWindow(this), GetScene(), reg_control, DentalConfig.ConfigBase.Translation["DentalHelperLib.Registration3DTool.Title"] + ": " + DentalConfig.ConfigBase.Translation[PartsToModifyCurrentlySelected[0].PartType.ToString()] + " ( " + this.Title + " ) ");
            rToolWindow.Closed += rToolWindow_Closed;
            rToolWindow.ContentRendered += new EventHandler(rToolWindow_ContentRendered);
            this.rToolWindow.Show();

        }

        private void rToolWindow_ContentRendered(object sender, EventArgs e)
        {
            var window = sender as DentalHelperLib.DentalToolWindow;
            if (window == null || window.IsDisposed) return;
            window.Left = Window.GetWindow(this).Left + Window.GetWindow(this).Width - window.ActualWidth;
            window.Top = Window.GetWindow(this).Top + Window.GetWindow(this).Height - window.ActualHeight;
        }


        private void rToolWindow_Closed(object sender, EventArgs e)
        {
            overlayRectangle.Visibility = Visibility.Collapsed;
            //e.g. OC correction tool is open, user selects antagonist and closes reg tool -> correction tool should be reopened.
            //do not reopen when Control is being unloaded -> causes crash in this special case
            this.rToolWindow = null;
            // The correction is not reopened while the control is being disposed.
            if (!this.disposed)
            {
                UpdateCorrection(true, 0);
            }
        }



        private void buttonExplode_Click(object sender, RoutedEventArgs e)
        {
            if (GetJaw() == null) return;

            var movers = m_processor.GetAllPartsToModify(false).Where(tp => tp.PartType == ToothPartType.Pontic).ToList();

            foreach (DentalData.ToothPart tp in movers)
            {
                var ivs = tp.GetMeshComponents(false);
                var num = ivs.Count;
                // A single component gives nothing to spread, so the part is left untouched.
                if (num > 1)
                {
                    // Lays the components out in a square-ish grid whose side is the rounded-up
                    // square root of the count, e.g. 5 components give edge_len 3, so rows of 3
                    // then 2.
                    var edge_len = (int)Math.Ceiling(Math.Sqrt(num));
                    var counter = edge_len;
                    var counter2 = true;
                    DentalBaseDotNet.ViewerObject last = ivs[0];
                    double oldlength = 0;
                    //first determine length                  
                    for (var i = 0; i < ivs.Count; i++)
                    {
                        for (var j = 0; j <= 1; j++)
                        {
                            var l = ivs[i].BoundingBox.GetAxis(j).Length;
                            if (l > oldlength)
                            {
                                oldlength = l;
                            }
                        }
                    }

                    // Component 0 stays where it is and each later one is placed relative to the
                    // one placed just before it, walking the grid in a snake pattern.
                    for (var i = 1; i < ivs.Count; i++)
                    {
                        counter--;
                        // On the last step of a row (counter 0) the next component steps along the
                        // second box axis to start a new row; otherwise it steps along the first
                        // axis.
                        var vec_last = last.BoundingBox.GetAxis(counter == 0 ? 1 : 0);
                        // The row direction flips every row, so rows alternate forward and back
                        // rather than jumping back to the row start.
                        var vec_last_dir = counter2 ? vec_last.GetNormalized() : -vec_last.GetNormalized();

                        // Centres are spaced three times the largest extent apart, e.g. an extent
                        // of 2 gives a spacing of 6.
                        var new_center = last.BoundingBox.Center + ((counter == 0 ? vec_last.GetNormalized() : vec_last_dir) * oldlength * 3);
                        var trans = DentalBaseDotNet.Matrix4.Translation(new_center - ivs[i].BoundingBox.Center);

                        ivs[i].MatrixToWorld = trans;
                        ivs[i].ApplyTransformationToMesh();

                        last = ivs[i];
                        if (counter == 0)
                        {
                            counter = edge_len;
                            counter2 = !counter2;
                        }
                    }
                    // The mesh is rebuilt from the moved components, which are disposed once their
                    // geometry has been copied in.
                    tp.ClearMesh();
                    foreach (var elem in ivs)
                    {
                        tp.CopyIntoMesh(elem);
                        elem.Dispose();
                    }
                }

            }
        }
    }
}
