/*
 * Builds and manages the run panel of a CNC control. It turns the selected strategy descriptor
 * into one combo box per parameter selection and writes each combo choice back into the
 * constructions' own parameter selections. It also blocks window closing while a run is active and
 * shows, disables or collapses the machine selector according to the application settings. Finally
 * it places clickable circle markers on a material-block thumbnail, one for each construction. The
 * selected item of cbRecoSelector is the shared state: it decides which constructions feed
 * parameter filtering, which ones receive write-back and how the markers are colored. Markers are
 * kept in _image_markers, so UpdateImageMarkers(true) must run before UpdateImageMarker has
 * anything to recolor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalHelperLib;
using DentalNesting;
using Microsoft.Win32;
using Application = System.Windows.Application;
using ComboBox = System.Windows.Controls.ComboBox;
using Cursors = System.Windows.Input.Cursors;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using Panel = System.Windows.Controls.Panel;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using DentalBaseDotNet;
using DentalGUIHelper;
using static DentalConfig.ConfigBase;
using ApplicationSettings = DentalData.Config.ApplicationSettings;

namespace DentalProcessorControls.NestingControls
{
    public partial class RunCNCControl : UserControl, IDisposable, INotifyPropertyChanged
    {
        #region CNC-Strategy
        /// <summary>
        /// Rebuilds the strategy parameter combos only when panelStrategyParameters.Tag differs
        /// from the current descriptor. When the Tag already matches, the existing combos and their
        /// selections are kept and the box is simply shown. Every path ends by refreshing the water
        /// cooling status.
        /// </summary>
        void UpdateStrategyParameterBox()
        {
            if (comboboxStrategySelector != null)
            {
                CNCStrategyDescriptor description = CurrentStrategySelection;
                // The "none" descriptor is mapped to null so that it falls through to the branch
                // that collapses the box.
                if (description == CNCStrategyDescriptorNone)
                    description = null;
                // The panel Tag works as a cache key for the descriptor whose combos are currently
                // built.
                if (panelStrategyParameters != null && description != null && panelStrategyParameters.Tag == description)
                {
                    boxStragegyParameters.Visibility = Visibility.Visible;
                }
                else
                {
                    //also clear combos when strategy not found
                    if (panelStrategyParameters != null)
                        panelStrategyParameters.Tag = null;

                    // This is either a one-item list for a single chosen construction or the whole
                    // construction list when nothing or the "all" entry is selected.
                    List<RunCNCConstruction> currentlyRelvantReconstructions = RunCNCConstructionsCurrentlySelected;
                    int cntOptionsVisible = 0;

                    if ((description != null) && (description.StrategyParameterSelections != null)
                        && (description.StrategyParameterSelections.Count > 0))
                    {
                        // The panels are cleared at most once, and only when a selection reaches
                        // the build step. If no selection qualifies, the old children remain, but
                        // the box is collapsed below.
                        bool clearStrategyParameterPanel = false;

                        foreach (CNCStrategyParameterSelection cselin in description.StrategyParameterSelections)
                        {
                            // With no current machine, no selection is skipped on collet grounds.
                            if ((CurrentMachine != null) && (!cselin.IsCNCStrategyParameterColletTypeValidForMachine(CurrentMachine)))
                                continue;
                            if ((cselin.StrategyParameters != null) && (cselin.StrategyParameters.Count > 0))
                            {
                                // The nullable result counts only when it is true. A selection
                                // that is invalid for several constructions is dropped only if it
                                // already has a value. Without one it is still shown, so the user
                                // can make the required choice.
                                if ((IsStrategyParameterSelectionInvalidInCase(cselin) == true) && (cselin.LastSelection != null))
                                {
                                    //don't want to select single parameters
                                    continue;//don't add to UI!
                                }

                                if (clearStrategyParameterPanel == false)
                                {
                                    // Both the normal and the expert panel are cleared together
                                    // and tagged with the same descriptor.
                                    panelStrategyParameters.Children.Clear();
                                    panelExpertStrategyParameters.Children.Clear();
                                    panelStrategyParameters.Tag = description;
                                    panelExpertStrategyParameters.Tag = description;
                                    clearStrategyParameterPanel = true;
                                }

                                ComboBox cb = new ComboBox();
                                // The choices are filtered by descriptor, machine, material block
                                // type and the constructions in scope, so this list can be shorter
                                // than cselin.StrategyParameters.
                                List<CNCStrategyParameter> strategyParameters = RunCNCProcess.FindPossibleStrategyParameters(description, cselin, CurrentMachine, MaterialBlockTypeDescriptor, currentlyRelvantReconstructions);
                                // The first filtered choice is remembered so it can be
                                // auto-selected when it is the only option.
                                CNCStrategyParameter StrategyParameterFirst = null;

                                foreach (CNCStrategyParameter csp in strategyParameters)
                                {
                                    if (StrategyParameterFirst == null)
                                    {
                                        StrategyParameterFirst = csp;
                                    }
                                    cb.Items.Add(csp);
                                }
                                cb.Tag = cselin;

                                // A default is filled in unless the "all" entry is selected while
                                // more than one construction exists. In that case each
                                // construction keeps its own selection.
                                if (RunCNCConstructionCurrentlySelected == null || RunCNCConstructionCurrentlySelected != RunCNCConstructionAll || RunCNCConstructions.Count <= 1)
                                {
                                    if (cselin.LastSelection == null)
                                    {
                                        cselin.LastSelection = cselin.GetDefault(currentlyRelvantReconstructions, CurrentMachine);
                                        // Marking the value as default-only lets a later
                                        // invalidation fall back to auto-picking a single
                                        // remaining choice.
                                        cselin.LastSelectionIsDefaultOnly = true;
                                    }
                                }

                                if (cselin.LastSelection != null)
                                {
                                    // A selection that is no longer in the filtered list, for
                                    // example after a machine change, is discarded.
                                    if (!(strategyParameters.Contains(cselin.LastSelection)))
                                    {
                                        //this is no longer possible!
                                        cselin.LastSelection = null;
                                    }
                                }

                                if (cselin.LastSelection == null)
                                {
                                    // Auto-pick happens only when the flag is true or unset.
                                    // Example: the filtered list holds just X, LastSelection is
                                    // null and the flag is null, so X becomes the selection.
                                    if (cselin.LastSelectionIsDefaultOnly ?? true)
                                    {
                                        if ((cb.Items.Count == 1) && (StrategyParameterFirst != null))
                                        {
                                            cselin.LastSelection = StrategyParameterFirst;
                                        }
                                    }
                                }
                                // This can be null, which leaves the combo without a selection
                                // until the placeholder logic below runs.
                                cb.SelectedItem = cselin.LastSelection;
                                cb.IsEditable = false;

                                bool showThisOption = true;

                                // If resolving the feature dependency throws, the failure is
                                // traced and showThisOption stays true, so the option remains
                                // visible.
                                try
                                {
                                    showThisOption = FeatureDependentOptionValidator.ShowThisOption(cselin.FeatureDependency, cselin.FeatureDependencyAlternative);
                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLine("FeatureDependencyResolutionFailed:" + ex.Message + ";" + cselin.FeatureDependency + " " + cselin.FeatureDependencyAlternative);
                                }

                                // A combo with nothing selected is shown even when it is hidden or
                                // feature-disabled, so a missing required choice stays visible.
                                // The expert check below still applies to it.
                                if ((showThisOption && !cselin.IsHidden) || cb.SelectedItem == null)
                                {
                                    if (cselin.IsExpertFeature)
                                    {
                                        // An expert option is neither added nor counted when
                                        // expert mode is off, even if it has no selection.
                                        if (!ApplicationSettings.NestingCNCControlExpertModeEnabled)
                                        {
                                            continue;
                                        }
                                    }

                                    if (cb.SelectedItem == null)
                                    {
                                        bool CSPRequiredFlagded = true;

                                        // When every strategy and every construction are in scope,
                                        // each construction's same-named selection is checked.
                                        // Example: with three constructions, if the second has no
                                        // LastSelection and no default, selectionMissing becomes
                                        // true and the placeholder is added.
                                        if (CNCStrategyDescriptorAll == description && RunCNCConstructionCurrentlySelected != null && RunCNCConstructionCurrentlySelected == RunCNCConstructionAll)
                                        {
                                            bool selectionMissing = false;

                                            foreach (RunCNCConstruction runcncconstructionX in RunCNCConstructions)
                                            {
                                                if (runcncconstructionX.CNCStrategyDescriptorCurrentlySelectedForCAM?.StrategyParameterSelections != null)
                                                {
                                                    // The match is made by name with an ordinal
                                                    // comparison, because each construction holds its
                                                    // own selection objects.
                                                    var sel = runcncconstructionX.CNCStrategyDescriptorCurrentlySelectedForCAM.StrategyParameterSelections.FirstOrDefault(p => string.Equals(p.Name, cselin.Name));

                                                    if (sel != null)
                                                    {
                                                        if (sel.LastSelection == null && sel.GetDefault(runcncconstructionX, CurrentMachine) == null)
                                                        {
                                                            //still basic selections not possible go for default and seting on warning
                                                            selectionMissing = true;
                                                            break;
                                                        }

                                                        if (sel.LastSelection != null)
                                                        {
                                                            // A stored choice that is no longer possible for
                                                            // that construction on the current machine also
                                                            // counts as missing.
                                                            if (sel.IsCNCStrategyParameterPossibleForRunCNCConstructions(sel.LastSelection, runcncconstructionX, CurrentMachine) == false)
                                                            {
                                                                //selection is no longer possible
                                                                selectionMissing = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            if (!selectionMissing)
                                            {
                                                // Every construction already has a usable choice, so
                                                // the empty combo is left without a placeholder.
                                                CSPRequiredFlagded = false;//don't need to set strategies
                                            }
                                        }

                                        if (CSPRequiredFlagded)
                                        {
                                            // The placeholder marks a choice that still has to be
                                            // made. Selecting it later clears LastSelection in
                                            // cb_SelectionChanged.
                                            CNCStrategyParameterSelectionRequired CNCStrategyParameterDefaultText = new CNCStrategyParameterSelectionRequired(cselin);
                                            cb.Items.Add(CNCStrategyParameterDefaultText);
                                            cb.SelectedItem = CNCStrategyParameterDefaultText;
                                        }
                                    }

                                    // The translated name is shown as the combo's frame label
                                    // through an attached property.
                                    cb.SetValue(TextboxHelper.FrameLabelProperty, cselin.NameTranslated);

                                    if (cselin.IsExpertFeature == true)
                                    {
                                        panelExpertStrategyParameters.Children.Add(cb);
                                        // The expert expander toggle is revealed when the first
                                        // expert combo is added. Nothing here collapses it again.
                                        if (CNCExpertModeExpanderToggle.Visibility == Visibility.Collapsed)
                                        {
                                            CNCExpertModeExpanderToggle.Visibility = Visibility.Visible;
                                        }
                                    }
                                    else
                                    {
                                        panelStrategyParameters.Children.Add(cb);
                                    }
                                    // The handler is attached only after SelectedItem has been
                                    // set, so setting it up programmatically does not trigger
                                    // write-back.
                                    cb.SelectionChanged += new SelectionChangedEventHandler(cb_SelectionChanged);
                                    cntOptionsVisible++;
                                }
                            }
                        }
                        // The box is visible only if the panels were rebuilt and at least one
                        // combo was actually added. Rebuilding with every option skipped still
                        // collapses it.
                        if (clearStrategyParameterPanel == true && cntOptionsVisible > 0)
                        {
                            boxStragegyParameters.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            boxStragegyParameters.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        boxStragegyParameters.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
            else
            {
                boxStragegyParameters.Visibility = System.Windows.Visibility.Collapsed;
            }
            cbWaterCoolingUpdateStatusDependingOnStrategy(false);
        }

        /// <summary>
        /// Returns null when the selection has no parameters, and true when it must not be offered
        /// with more than one construction in scope. Example: IsHidden with exactly one parameter
        /// and two constructions in scope gives true. The same one-parameter case with a single
        /// construction gives false.
        /// </summary>
        private bool? IsStrategyParameterSelectionInvalidInCase(CNCStrategyParameterSelection cselin)
        {
            if (cselin.StrategyParameters == null || cselin.StrategyParameters.Count == 0)
            {
                return null;
            }
            bool bMultRecos = RunCNCConstructionsCurrentlySelected != null && RunCNCConstructionsCurrentlySelected.Count > 1;

            if ((cselin.IsSingleReconstructionParameter && bMultRecos) || ((cselin.IsHidden && cselin.StrategyParameters.Count == 1) && bMultRecos) || (cselin.IsHiddenWithMultipleReconstructions && bMultRecos))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes a combo choice back to the selections and re-applies the strategy. The combo's
        /// Tag carries the CNCStrategyParameterSelection it was built for.
        /// </summary>
        void cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (sender as ComboBox);
            if (cb == null)
            {
                return;
            }

            CNCStrategyParameterSelection csps = (cb.Tag as CNCStrategyParameterSelection);

            if (csps == null)
            {
                return;
            }


            // Picking the placeholder leaves the selection empty instead of storing the
            // placeholder object.
            if ((cb.SelectedItem as CNCStrategyParameterSelectionRequired) != null)
            {
                csps.LastSelection = null;
            }
            else
            {
                // The as-cast yields null for any item that is not a CNCStrategyParameter.
                csps.LastSelection = cb.SelectedItem as CNCStrategyParameter;
            }

            if (RunCNCConstructionCurrentlySelected != null)
            {
                if (RunCNCConstructionCurrentlySelected.CNCStrategyDescriptorCurrentlySelectedForCAM != null
                     && RunCNCConstructionCurrentlySelected.CNCStrategyDescriptorCurrentlySelectedForCAM.StrategyParameterSelections != null)
                {
                    // The selected construction's descriptor holds its own selection objects, so
                    // the choice is copied across by matching names.
                    foreach (var par in RunCNCConstructionCurrentlySelected.CNCStrategyDescriptorCurrentlySelectedForCAM.StrategyParameterSelections)
                    {
                        if (par.Name == csps.Name)
                        {
                            par.SelectCNCStrategyParameterSelectionByReferenceOrName(csps.LastSelection);
                        }
                    }
                }

                // With the "all" entry selected, the same choice is pushed into every
                // construction's same-named selection.
                if (RunCNCConstructionCurrentlySelected == RunCNCConstructionAll)
                {
                    foreach (var runcncconstructionX in RunCNCConstructions)
                    {
                        if (runcncconstructionX.CNCStrategyDescriptorCurrentlySelectedForCAM != null
                             && runcncconstructionX.CNCStrategyDescriptorCurrentlySelectedForCAM.StrategyParameterSelections != null)
                        {
                            foreach (var par in runcncconstructionX.CNCStrategyDescriptorCurrentlySelectedForCAM.StrategyParameterSelections)
                            {
                                if (par.Name == csps.Name)
                                {
                                    par.SelectCNCStrategyParameterSelectionByReferenceOrName(csps.LastSelection);
                                }
                            }
                        }
                    }
                }
            }



            // The construction is updated first and then the buttons, so the button state reflects
            // the new selection.
            ApplyStrategyToRunCNCConstructionCurrentlySelected();

            UpdateButtons();
        }
        #endregion

        /// <summary>
        /// Window closing guard. A close that is already cancelled or that was triggered by the
        /// outside cancel flag passes unchanged. While a calculation runs, the user is told, the
        /// close is cancelled and the window is brought forward.
        /// </summary>
        public void w_Closing(object sender, CancelEventArgs e)
        {
            if (e.Cancel)
                return;

            if (cancelAndCloseRunningFromOutside)
                return;

            // check if running - security
            if (IsRunning)
            {
                SolverenMessageBox.Show(Translation["Nesting.RunCNCControlClosingButCalculationStillRunning"] + ": " + Environment.NewLine + FileName);
                e.Cancel = true;
                // The flag is cleared so it does not stay set after the cancelled close.
                if (_ClosingTriggeredByThisTool == true)
                {
                    _ClosingTriggeredByThisTool = false;
                }
                // A failure to focus or scroll the window is ignored, because the cancel has
                // already been applied.
                try
                {
                    Window w = sender as Window;
                    if (w != null)
                    {
                        w.Focus();
                        w.BringIntoView();
                    }

                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// There are three cases. With no machines the selector is collapsed. With the selector
        /// turned off in settings, or locked because a machine is already chosen and changing it is
        /// not allowed, it is either disabled or collapsed. Otherwise it is visible. The
        /// machine-dependent display is refreshed after every case.
        /// </summary>
        public void UpdateMachines(bool hasSelectedMachine)
        {
            if (RunCNCProcess.MachineDescriptors == null || RunCNCProcess.MachineDescriptors.Count == 0)
            {
                cncSelectorContainer.Visibility = System.Windows.Visibility.Collapsed;
                cncMachineSelector.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if
              ((!ApplicationSettings.NestingShowMachineSelector) || (hasSelectedMachine == true && !ApplicationSettings.NestingAllowChangeMachineInCAMWindow))
            {
                // Showing the selector disabled instead of collapsed applies only to the full,
                // non-embedded control when the setting asks for it.
                if ((CompactMode == false) && (!RunCNCIsEmbeddedInMainWindow) && (ApplicationSettings.NestingRunCNCControlMachineSelectorDisabledInsteadOfCollapsed))
                {
                    cncSelectorContainer.Visibility = System.Windows.Visibility.Visible;
                    cncMachineSelector.Visibility = System.Windows.Visibility.Visible;
                    cncSelectorContainer.IsEnabled = false;
                    cncMachineSelector.IsEnabled = false;
                }
                else
                {
                    cncSelectorContainer.Visibility = System.Windows.Visibility.Collapsed;
                    cncMachineSelector.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                // Compact and embedded layouts never show the selector, even when changing the
                // machine is allowed.
                if ((CompactMode) || (RunCNCIsEmbeddedInMainWindow))
                {
                    cncSelectorContainer.Visibility = System.Windows.Visibility.Collapsed;
                    cncMachineSelector.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    cncSelectorContainer.Visibility = System.Windows.Visibility.Visible;
                    cncMachineSelector.Visibility = System.Windows.Visibility.Visible;
                }
            }
            UpdateMachineDependendDisplay();
        }

        #region 3D-Window

        /// <summary>
        /// Returns null when the selector is missing, has no ItemsSource, has nothing selected, or
        /// holds an item that is not a RunCNCConstruction. RunCNCConstructionAll is a regular entry
        /// of the list, so it can be returned here.
        /// </summary>
        private RunCNCConstruction RunCNCConstructionCurrentlySelected
        {
            get
            {
                if (cbRecoSelector == null)
                {
                    return null;
                }
                if (cbRecoSelector.ItemsSource == null)
                {
                    return null;
                }
                if (cbRecoSelector.SelectedItem == null)
                {
                    return null;
                }
                return (cbRecoSelector.SelectedItem as RunCNCConstruction);
            }
        }

        /// <summary>
        /// Both "nothing selected" and the "all" entry return the RunCNCConstructions list itself,
        /// so callers must not modify it. A single selection is wrapped in a new one-item list.
        /// </summary>
        private List<RunCNCConstruction> RunCNCConstructionsCurrentlySelected
        {
            get
            {
                RunCNCConstruction rccCurrentlySelected = RunCNCConstructionCurrentlySelected;

                if (rccCurrentlySelected == null || rccCurrentlySelected == RunCNCConstructionAll)
                {
                    return RunCNCConstructions;
                }
                return new List<RunCNCConstruction>() { rccCurrentlySelected };
            }
        }
        #endregion

        #region Markers_Drawing
        /// <summary>
        /// Detaches every marker from markersGrid before the map is emptied, so no marker stays on
        /// screen without an entry.
        /// </summary>
        private void ClearImageMarkers()
        {
            if (_image_markers != null && markersGrid != null)
            {
                foreach (RunCNCConstructionMarker d in _image_markers.Values)
                {
                    markersGrid.Children.Remove(d);
                }
            }
            _image_markers.Clear();
        }

        /// <summary>
        /// With recreate set, all markers are removed and placed again from the current
        /// constructions. Otherwise only the colors of the existing markers are refreshed.
        /// </summary>
        private void UpdateImageMarkers(bool recreate)
        {
            if (recreate)
            {
                ClearImageMarkers();

                if (cncSourceImage != null && cncSourceImage.Source != null && RunCNCConstructions != null && MaterialBlockMetaData != null)
                {
                    // Marker positions are computed relative to the block center. The mesh
                    // bounding box is used when the block has vertices. Otherwise the first
                    // "NestingMaterialBlock" sub-object box in the metadata is used. If neither
                    // gives a box, the center stays at zero.
                    Vec3 centerOfMaterialBlock = Vec3.Zero;
                    if (MaterialBlock != null && MaterialBlock.VertexCount > 0)
                    {
                        centerOfMaterialBlock = MaterialBlock.BoundingBox.Center;
                    }
                    else
                    {
                        // A missing count is treated as zero, so the loop is skipped and the
                        // center remains zero.
                        int count = MaterialBlockMetaData.GetMeshData_Int("SubObject_Count") ?? 0;
                        for (int i = 0; i < count; i++)
                        {
                            string type = MaterialBlockMetaData.GetMeshData_String("SubObject_TypeString_" + i);
                            if (type != null)
                            {
                                if (type == "NestingMaterialBlock")
                                {
                                    ABox3? rootBoxVER1 = MaterialBlockMetaData.GetMeshData_ABox3("SubObject_ABox_" + i);
                                    // A missing or empty box ends the search at once, and later
                                    // sub-objects are not examined.
                                    if (!rootBoxVER1.HasValue)
                                    {
                                        //should never happen!
                                        break;
                                    }
                                    if (rootBoxVER1.Value.IsEmpty)
                                    {
                                        //should/could never happen!
                                        break;
                                    }
                                    centerOfMaterialBlock = rootBoxVER1.Value.Center;
                                    break;
                                }
                            }
                        }
                    }

                    // Constructions with a NaN or infinite location, or whose estimated thumbnail
                    // point is NaN, get no marker, so the map can hold fewer entries than there
                    // are constructions.
                    foreach (var rcs in RunCNCConstructions)
                    {
                        if (rcs.Location.isNaN_Or_Infinity == false)
                        {
                            Point p = MaterialBlockLibraryEntry.EstimatePositionInMaterialBlockThumbNail(false,
                             MaterialDescriptor, MaterialBlockSlotID,
                             rcs.Location,
                             centerOfMaterialBlock,
                             (int)canvasImageWithoutMachineRotation.Width, (int)canvasImageWithoutMachineRotation.Height);
                            if (!Double.IsNaN(p.X) && !Double.IsNaN(p.Y))
                            {
                                RunCNCConstructionMarker m = new RunCNCConstructionMarker(rcs);
                                markersGrid.Children.Add(m);
                                // The margin centers the marker on the point. Example: p = (100,
                                // 60) with a 20 by 20 marker gives a left margin of 90 and a top
                                // margin of 50.
                                m.Margin = new Thickness(p.X - m.Width / 2.0, p.Y - m.Height / 2.0, 0, 0);
                                m.HorizontalAlignment = HorizontalAlignment.Left;
                                m.VerticalAlignment = VerticalAlignment.Top;
                                // The map is created on first use when it does not exist yet.
                                if (_image_markers == null)
                                {
                                    _image_markers = new Dictionary<RunCNCConstruction, RunCNCConstructionMarker>();
                                }
                                _image_markers[rcs] = m;
                                m.OnRunCNCConstructionMouseDown += new MouseButtonEventHandler(m_OnRunCNCConstructionMouseDown);
                                // The 0.8 opacity set here is copied onto the fill and stroke
                                // brushes in UpdateImageMarker.
                                m.circ.Opacity = 0.8;
                                m.Opacity = 0.8;
                                UpdateImageMarker(rcs);
                            }
                        }
                    }
                }
            }
            else
            {
                if (_image_markers != null && RunCNCConstructions != null)
                {
                    foreach (var rcs in RunCNCConstructions)
                    {
                        UpdateImageMarker(rcs);
                    }
                }
            }
        }

        /// <summary>
        /// Left-click handler for markers. It ignores markers whose construction is not in the
        /// current list and any event that is not a press. Shift-click switches the construction
        /// between included and ignored. A plain click changes which construction is selected.
        /// </summary>
        private void m_OnRunCNCConstructionMouseDown(object sender, MouseButtonEventArgs e)
        {
            RunCNCConstructionMarker marker = sender as RunCNCConstructionMarker;
            if (marker == null) return;
            if (marker.RunCNCConstruction == null) return;
            if (RunCNCConstructions == null) return;
            if (RunCNCConstructions.Contains(marker.RunCNCConstruction) == false) return;
            if (RunCNCConstructions.Count == 0) return;
            var rcs = marker.RunCNCConstruction;
            if (e.ButtonState != MouseButtonState.Pressed) return;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if ((System.Windows.Forms.Control.ModifierKeys & Keys.Shift) == Keys.Shift)
                {
                    // With a single construction, shift-click can only include it again and never
                    // excludes it.
                    if (RunCNCConstructions.Count == 1)
                    {
                        rcs.IgnoreDuringCalculation = false;
                    }
                    else
                    {
                        if (RunCNCConstructionCurrentlySelected != null && RunCNCConstructionCurrentlySelected == rcs && cbRecoEnabled != null)
                        {
                            // For the selected construction the toggle goes through the checkbox,
                            // which receives the current ignore value. This keeps the checkbox and
                            // the construction in step instead of flipping the flag directly.
                            cbRecoEnabled.IsChecked = rcs.IgnoreDuringCalculation;
                        }
                        else
                        {
                            // Other constructions are flipped directly, and only their own marker
                            // is recolored.
                            rcs.IgnoreDuringCalculation = !rcs.IgnoreDuringCalculation;
                            UpdateImageMarker(rcs);
                        }
                    }
                }
                else
                {
                    if (RunCNCConstructions.Count == 1)
                    {
                        cbRecoSelector.SelectedItem = rcs;
                    }
                    else
                    {
                        // Clicking the construction that is already selected switches back to the
                        // "all" entry, so a second click deselects it.
                        if (RunCNCConstructionCurrentlySelected != null && rcs == RunCNCConstructionCurrentlySelected)
                        {
                            cbRecoSelector.SelectedItem = RunCNCConstructionAll;
                        }
                        else
                            cbRecoSelector.SelectedItem = rcs;
                    }
                }
                // The buttons are refreshed after every left click, shifted or not.
                UpdateButtons();
            }
        }

        /// <summary>
        /// Recolors one marker. When all constructions are in scope, ignored markers are red and
        /// included ones green. With one construction selected, that one is orange-red or light
        /// green. The others are red when ignored, otherwise yellow if only the selected
        /// construction starts and green if not.
        /// </summary>
        private void UpdateImageMarker(RunCNCConstruction rcs)
        {
            if (rcs == null || _image_markers == null) return;

            RunCNCConstructionMarker marker;
            if (_image_markers.TryGetValue(rcs, out marker) == false) return;
            if (marker == null) return;
            if (cncSourceImage == null) return;

            System.Windows.Media.Color fillColor;
            RunCNCConstruction rccCurrentlySelected = RunCNCConstructionCurrentlySelected;

            if (rccCurrentlySelected == null || rccCurrentlySelected == RunCNCConstructionAll)
            {
                fillColor = rcs.IgnoreDuringCalculation == true ? System.Windows.Media.Colors.Red : System.Windows.Media.Colors.Green;
            }
            else
            {
                if (rcs == rccCurrentlySelected)
                {
                    //selected
                    fillColor = rcs.IgnoreDuringCalculation == true ? System.Windows.Media.Colors.OrangeRed : System.Windows.Media.Colors.LightGreen;
                }
                else
                {
                    //not selected
                    fillColor = rcs.IgnoreDuringCalculation == true ? System.Windows.Media.Colors.Red :
                      (
                      ApplicationSettings.NestingCNCControlOnlyStartsSelectedReco == true ? System.Windows.Media.Colors.Yellow : System.Windows.Media.Colors.Green
                      );
                }
            }

            // A new brush is created on each call, and its opacity is taken from the circle so
            // that fill and stroke match the marker.
            marker.circ.Fill = new System.Windows.Media.SolidColorBrush(fillColor);
            marker.circ.Fill.Opacity = marker.circ.Opacity;

            // Invalid supports or an import warning give the marker a thick red outline. Otherwise
            // it gets a thin black one.
            if (rcs.InvalidSupportCount > 0 || !String.IsNullOrEmpty(rcs.NestingDataImportWarningString))
            {
                marker.circ.Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                marker.circ.Stroke.Opacity = marker.circ.Opacity;
                marker.circ.StrokeThickness = 4;
            }
            else
            {
                marker.circ.Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                marker.circ.Stroke.Opacity = marker.circ.Opacity;
                marker.circ.StrokeThickness = 1;
            }
        }
        #endregion
    }
}
