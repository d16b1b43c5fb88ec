/*
 * Bar processor control handlers: they react to clicks, checkbox changes and scene input by
 * changing the processor's bar edit interfaces, opening the occlusal plane tool window, filling
 * and opening the axis and plane dropdown menus, and running the split denture export. The split
 * denture design models live in a list held by this control. That list is built lazily from the
 * processor's bar edit interfaces and can be rebuilt. BarSplitDentureTabUpdateButtonStates then
 * works out the enabled and checked state of the add, modify and clear curve buttons from how many
 * models already have curve points. The Checked handlers and the scene double-click route back
 * into that same update.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalCore.DesignTools.ToothSelection;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.BarAttachment;
using DentalProcessors.Settings;
using DentalServices;
using DentalServices.Analysis;
using DentalServices.BarExport;
using DentalServices.BarSplitDenture;
using DentalServices.Projection.ContourProcessing;
using DentalServices.SplineCurves;
using GalaSoft.MvvmLight.Ioc;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using DentalProcessorControls.Resources.LocalizableStrings;
using Cursor = System.Windows.Forms.Cursor;
using Cursors = System.Windows.Forms.Cursors;

namespace DentalProcessorControls
{
    public partial class BarProcessorControl : IProcessorControl
    {
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void cbAxisFromPlane_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // The handler does nothing before the control is initialized, or while UI events are
            // being ignored during programmatic updates.
            if (m_processor == null || !m_Initialized || IgnoreUIEvents)
                return;
            // A three-state checkbox can report null, and that indeterminate state is left alone
            // instead of being written to the interfaces.
            if (cbAxisFromPlane.IsChecked == null ) return;
            using (new HourGlassHolder())
            {

                Backup_BarEditInterfaces();
                // The same flag goes to every bar edit interface, so one checkbox drives the
                // insertion axis mode of all bars at once.
                foreach (var bpi in m_processor.BarEditInterfaces)
                {
                    bpi.ForceInsertionAxisToOcclusalPlane = cbAxisFromPlane.IsChecked.Value;
                }
                Backup_BarEditInterfaces();
            }
        }
        private void buttonSetOcclusalNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the plane window is already open it is shown and focused again, so no second
                // tool window is created.
                if (m_SetPlaneWindow != null)
                {
                    m_SetPlaneWindow.Show();
                    m_SetPlaneWindow.BringIntoView();
                    m_SetPlaneWindow.Focus();
                    return;
                }
            }
            catch (Exception exc)
            {
                // If reusing the existing window throws, it is closed and the reference is
                // dropped, so execution falls through and builds a new window.
                try
                {
                    m_SetPlaneWindow.Close();
                    m_SetPlaneWindow = null;
                }
                catch (Exception ex)
                {
                }
            }
            // The tool starts from the occlusal plane information already stored on the processor,
            // so earlier settings show up again in the tool.
            var st = new SetPlaneInSpaceTool(GetScene(), m_processor.m_DefinePlaneInSpaceInformationOcclusal);
            st.OnApplyPlaneDelegate += spt_OnApplyPlaneDelegate;

            m_SetPlaneWindow = new DentalToolWindow(Window.GetWindow(this),
                GetScene(),
                st, "BarPlaneSettings", "BarPlaneSettings", true);

            m_SetPlaneWindow.Show();
            // The Closed handler clears m_SetPlaneWindow, which lets the next click create a new
            // window instead of reusing a closed one.
            m_SetPlaneWindow.Closed += m_SetPlaneWindow_Closed;

        }
        /// <summary>
        /// Returns false, and so rejects the plane, when there is no processor, the control is not
        /// initialized, or the tool window has already been closed.
        /// </summary>
        bool spt_OnApplyPlaneDelegate(SetPlaneInSpaceTool st, Vec3 normalVector, Vec3 centerPoint)
        {
            if (m_processor == null)
                return false;
            if (!m_Initialized)
                return false;
            if (m_SetPlaneWindow == null)
                return false;
            var retVal = SetOcclusalPlane(normalVector, centerPoint);
            if (retVal)
            {
                // Only after SetOcclusalPlane succeeds is the tool's plane definition stored on
                // the processor and copied to each bar edit interface; a failed apply leaves the
                // stored definition as it was.
                m_processor.m_DefinePlaneInSpaceInformationOcclusal = st.DefinePlaneInSpaceInformation;
                if (m_processor.m_DefinePlaneInSpaceInformationOcclusal != null)
                {
                    foreach (var bpi in BarEditInterfaces)
                    {
                        bpi.m_DefinePlaneInSpaceInformationOcclusal = m_processor.m_DefinePlaneInSpaceInformationOcclusal;
                    }
                }
            }
            return retVal;
        }
        void m_SetPlaneWindow_Closed(object sender, EventArgs e)
        {
            m_SetPlaneWindow = null;
        }

        private void buttonDropdownPlaneDefinition_Click(object sender, RoutedEventArgs e)
        {
            // Menu headers and tooltips are read from the translation table each time the menu
            // opens, so they always follow the current language.
            resetToDefault.Header = ConfigBase.Translation["ResetToDefault"];
            resetToDefault.ToolTip = ConfigBase.Translation["BarAxisDefault.ToolTip"];

            // The reset-to-insertion-axis entry appears only when at least one bar's insertion
            // axis differs from its occlusal axis beyond single-precision tolerance; if every pair
            // matches, the entry would have nothing to do.
            if (BarEditInterfaces.Any(bpi => bpi.AxisInsertion.isAlmostEqual_SinglePrecision(bpi.AxisOcclusal) == false))
            {
                resetOcclusalPlaneToEachInsertionAxis.Header = ConfigBase.Translation["BarOcclusalPlaneToInsertionDirection"];
                resetOcclusalPlaneToEachInsertionAxis.ToolTip = ConfigBase.Translation["BarOcclusalPlaneToInsertionDirection.ToolTip"];
                resetOcclusalPlaneToEachInsertionAxis.Visibility = Visibility.Visible;
            }
            else
                resetOcclusalPlaneToEachInsertionAxis.Visibility = Visibility.Collapsed;

            setPlaneToCurrentBarTopSurface.Header = ConfigBase.Translation["BarSetPlaneToCurrentBarTopSurface"];
            setPlaneToCurrentBarTopSurface.ToolTip = ConfigBase.Translation["BarSetPlaneToCurrentBarTopSurface.ToolTip"];

            snapAllPointsToCurrentAuxilayPlane.Header = ConfigBase.Translation["BarSnapAllPointsToPlane"];
            snapAllPointsToCurrentAuxilayPlane.ToolTip = ConfigBase.Translation["BarSnapAllPointsToPlane.ToolTip"];
            defineByThreePoints.Header = ConfigBase.Translation["DefineByThreePoints"];
            setFromViewPointOcclusal.Header = ConfigBase.Translation["BarViewpointToAxis"];
            setFromViewPointOcclusal.ToolTip = ConfigBase.Translation["BarViewpointToAxis.ToolTip"];
            // The telescope entry is hidden when there is no processor or when no applicable tooth
            // has a telescope part.
            if ( (m_processor == null) || m_processor.ApplicableTeeth.Any(t => t.GetPartByType(ToothPartTypeCollection.Telescopes) != null) == false)
                setFromTelescopesOcclusal.Visibility = Visibility.Collapsed;
            else
            {
                setFromTelescopesOcclusal.Visibility = Visibility.Visible;
                setFromTelescopesOcclusal.Header = ConfigBase.Translation["BarTelescopeToAxis"];
                setFromTelescopesOcclusal.ToolTip = ConfigBase.Translation["BarTelescopeToAxis.ToolTip"];
            }
            // Likewise, the implant entry is shown only if some applicable tooth has an implant
            // support part.
            if ((m_processor == null) || m_processor.ApplicableTeeth.Any(t => t.GetImplantSupportPart() != null) == false)
                setFromImplantsOcclusal.Visibility = Visibility.Collapsed;
            else
            {
                setFromImplantsOcclusal.Visibility = Visibility.Visible;
                setFromImplantsOcclusal.Header = ConfigBase.Translation["BarImplantsToAxis"];
                setFromImplantsOcclusal.ToolTip = ConfigBase.Translation["BarImplantsToAxis.ToolTip"];
            }
            setFromToothInsertionDirectionsOcclusal.Header = ConfigBase.Translation["BarToothInsertionToAxis"];
            setFromToothInsertionDirectionsOcclusal.ToolTip = ConfigBase.Translation["BarToothInsertionToAxis.ToolTip"];
            setFromToothOcclusalDirectionOcclusal.Header = ConfigBase.Translation["BarToothOcclusionToAxis"];
            setFromToothOcclusalDirectionOcclusal.ToolTip = ConfigBase.Translation["BarToothOcclusionToAxis.ToolTip"];

            dropdownPlaneDefinition.PlacementTarget = buttonDropdownPlaneDefinition;
            dropdownPlaneDefinition.Placement = PlacementMode.Bottom;
            dropdownPlaneDefinition.IsOpen = true;
        }
        private void buttonDropdownSetAxis_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as the plane menu: localized texts, and the telescope and implant
            // entries visible only when matching tooth parts exist.
            setFromViewPoint.Header = ConfigBase.Translation["BarViewpointToAxis"];
            setFromViewPoint.ToolTip = ConfigBase.Translation["BarViewpointToAxis.ToolTip"];
            if ((m_processor == null) || m_processor.ApplicableTeeth.Any(t => t.GetPartByType(ToothPartTypeCollection.Telescopes) != null) == false)
                setFromTelescopes.Visibility = Visibility.Collapsed;
            else
            {
                setFromTelescopes.Visibility = Visibility.Visible;
                setFromTelescopes.Header = ConfigBase.Translation["BarTelescopeToAxis"];
                setFromTelescopes.ToolTip = ConfigBase.Translation["BarTelescopeToAxis.ToolTip"];
            }
            if ((m_processor == null) || m_processor.ApplicableTeeth.Any(t => t.GetImplantSupportPart() != null) == false)
                setFromImplants.Visibility = Visibility.Collapsed;
            else
            {
                setFromImplants.Visibility = Visibility.Visible;
                setFromImplants.Header = ConfigBase.Translation["BarImplantsToAxis"];
                setFromImplants.ToolTip = ConfigBase.Translation["BarImplantsToAxis.ToolTip"];
            }
            setFromToothInsertionDirections.Header = ConfigBase.Translation["BarToothInsertionToAxis"];
            setFromToothInsertionDirections.ToolTip = ConfigBase.Translation["BarToothInsertionToAxis.ToolTip"];
            setFromToothOcclusalDirection.Header = ConfigBase.Translation["BarToothOcclusionToAxis"];
            setFromToothOcclusalDirection.ToolTip = ConfigBase.Translation["BarToothOcclusionToAxis.ToolTip"];
            setInsertionFromCurrentAuxPlane.Header = ConfigBase.Translation["BarSetInsertionFromAuxPlane"];
            setInsertionFromCurrentAuxPlane.ToolTip = ConfigBase.Translation["BarSetInsertionFromAuxPlane.ToolTip"];

            dropdownSetAxis.PlacementTarget = buttonDropdownSetAxis;
            dropdownSetAxis.Placement = PlacementMode.Bottom;
            dropdownSetAxis.IsOpen = true;
        }

        private void checkBoxPreview_Click(object sender, RoutedEventArgs e)
        {
            if (checkBoxPreview != null)
            {
                // Turning preview on is undone when the last recorded check time is a real value
                // (neither MinValue nor MaxValue) and lies more than half a second in the past.
                // For example, 2 s ago reverts the checkbox, clears results and selects the main
                // edit mode. 0.3 s ago leaves the preview on.
                if (checkBoxPreview.IsChecked.GetValueOrDefault(false))
                {
                    if (checkBoxPreview_CheckedLast != DateTime.MinValue
                        && checkBoxPreview_CheckedLast != DateTime.MaxValue
                        && DateTime.Now - checkBoxPreview_CheckedLast > TimeSpan.FromSeconds(0.5))
                    {
                        checkBoxPreview.IsChecked = false;
                        ClearResults();
                        checkBoxMainEditBoth.IsChecked = true;
                    }
                }
            }
        }

        private void TextBlock_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }
        private void AttachmentDockGroupBox_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (previewScene == null)
                return;
            if (CurrentLibraryAttachment == null)
                return;
            // The comparison needs exactly Ctrl+Shift+Alt held together; any other modifier
            // combination shows nothing.
            if (System.Windows.Forms.Control.ModifierKeys == (Keys.Control | Keys.Shift | Keys.Alt))
            {
                var pt = BarEditInterface.GetAttachmentDockPoint(CurrentLibraryAttachment);
                DentalConfig.SolverenMessageBox.Show("Current DockPoint:" + pt);
            }
        }
        void Scene_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (m_processor == null)
                return;
            // Double-clicking the scene during split denture interaction finishes the open curves,
            // closing the longer ones as well. It then refreshes the buttons with curve
            // modification allowed to continue, but does not start a new drawing.
            if(this.BarSplitDentureInteractionAllowed)
            {
                BarSplitDentureDesignModelCloseOrDestroyUnfinishedCurves( forceCloseLongerCurves: true );
                BarSplitDentureTabUpdateButtonStates(startDrawingRightAway: false, allowMarginRecoveryFromMetaData: false, allowContinueToModifyCurve: true);
            }
        }

        /// <summary>
        /// Hides the bar parts of each tooth when a generated bar exists for it, otherwise shows them.
        /// </summary>
        private void SetBarPartVisibilityAccordingToIfBarIsGenerated()
        {
            if (m_processor == null)
                return;
            foreach (var tooth in m_processor.ApplicableTeeth)
            {
                var barGeneratedPart = tooth[ToothPartType.IA_SlotBarGenerated];
                // The null-conditional makes a missing generated part compare as null > 0, which
                // is false, so such teeth keep their bar parts visible.
                bool barIsGenerated = barGeneratedPart?.TriangleCount > 0;
                // Every bar part type except the generated slot bar is toggled, so the generated
                // bar itself stays visible.
                foreach (var part in tooth.GetAllPartsByType(ToothPartTypeCollection.Bars.Minus( ToothPartType.IA_SlotBarGenerated)))
                {
                    part.Visible = !barIsGenerated;
                }
            }
        }
        private async void barControlSplitDentureApply_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_processor == null)
                return;

            ExportServiceRunOptions runOptions;
            // A non-zero validation result aborts before any model is built or any dialog is
            // shown; runOptions is only used after validation passes.
            int valRep = AKExport3MFFileBarSplitDenture.ValidateSplitDentureProcessor(m_processor, out runOptions);
            if (valRep != 0)
                return;

            {
                SolverenMessageBox.ShowWarning(ConfigBase.Translation["FTIPluginsCreateIBBModel"]);
                // The intaglio base is built on a worker thread after the warning is closed, so
                // the UI stays responsive. The rest of the handler runs once that task finishes.
                await Task.Run(() => m_processor.EnsureIntaglioBuitBase(runOptions));

            }

            string suggestedFileName = IProcessor.SearchForSuggestedFileName(this.Info, ToothPartTypeCollection.Bars) + "_Splitted";

            // Configure save file dialog box
            var fileDialog = new Microsoft.Win32.SaveFileDialog();
            // The default name comes from the Info file name plus "_internal", which requires Info
            // to be a FileInfo.
            fileDialog.FileName = ((FileInfo)Info).Name + "_internal";
            fileDialog.DefaultExt = ".3mf"; // Default file extension
            fileDialog.Filter = "3D Manufacturing Format (*.3mf)|*.3mf"; // Filter files by extension
            fileDialog.CheckPathExists = true;
            fileDialog.OverwritePrompt = true;
            fileDialog.AddExtension = true;

            // Show save file dialog box
            bool? result = fileDialog.ShowDialog();

            // Process save file dialog box results
            if (result != true)
            {
                return;
            }
            if (string.IsNullOrEmpty(fileDialog.FileName))
                return;
            FileInfo fi = new FileInfo(fileDialog.FileName);

            string fname = fi.Name;

			// The export target is a directory named after the chosen file with ".estudy"
			// appended. For example, case.3mf becomes case.3mf.estudy.
			string estudyOutDir = fileDialog.FileName + ".estudy";
			DirectoryInfo di = new DirectoryInfo(estudyOutDir);
			// An existing directory is replaced only after the user confirms. Otherwise the export
			// is abandoned.
			if(di.Exists)
			{
				if (SolverenMessageBox.Show(ConfigBase.Translation[LocalizableStringsHelper.File_or_directory_already_exists], ConfigBase.Translation[LocalizableStringsHelper.File_or_directory_already_exists_Question] + "\n" + di.FullName, SolverenMessageBox.YesNo) != DentalConfig.SolverenMessageBox.Yes)
					return;
				Cursor.Current = Cursors.WaitCursor;
				// Deletion is retried for as long as the user picks Retry; any other answer leaves
				// the handler without exporting.
				while (true)
					try
					{
						di.Delete(true);
						break;
					}
					catch(Exception exc)
					{ 
						Cursor.Current = Cursors.Arrow;
                        var exm = SolverenMessageBox.ShowException(ConfigBase.Translation[LocalizableStringsHelper.File_or_directory_already_exists], exc, SolverenMessageBox.RetryCancel);
						if (exm != DentalConfig.SolverenMessageBox.Retry)
							return;
                        Cursor.Current = Cursors.WaitCursor;
                    }
				di.Create();
			}
            // The export gets the processor and the malocclusion processor resolved from the
            // plugin registry. Any returned note text is shown to the user as a warning.
            string noteText = AKExport3MFFileBarSplitDenture.ExportToAKFileOutput("Split Denture", di.FullName, m_processor, DentalHelperLib.DentalPluginRegistry.ResolveSingle<MalocclusionModelProcessor>(), runOptions);
            Cursor.Current = Cursors.Arrow;
            if( !string.IsNullOrEmpty(noteText))
            {
                SolverenMessageBox.ShowWarning(noteText);
            }            
            Cursor.Current = Cursors.Arrow;

        }




        private void checkboxDrawSplitDentureMargin_Checked(object sender, RoutedEventArgs e)
        {
            // These handlers do nothing until the design model list exists, so a checkbox change
            // during setup does not create models.
            if (_BarSplitDentureDesignModels == null)
                return;

            BarSplitDentureTabUpdateButtonStates(startDrawingRightAway: true, allowMarginRecoveryFromMetaData: false);
        }
        private void checkboxDrawSplitDentureMargin_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_BarSplitDentureDesignModels == null)
                return;

            BarSplitDentureTabUpdateButtonStates(startDrawingRightAway: false, allowMarginRecoveryFromMetaData: false);
        }
        /// <summary>
        /// The click handler builds the design models first. If none of them has a closed spline
        /// curve, it switches to the split denture tab so the margin can be drawn there, and turns
        /// on no drawing here.
        /// </summary>
        private void checkboxDrawSplitDentureMargin_Click(object sender, RoutedEventArgs e)
        {
            using (new HourGlassHolder())
            {
                BarSplitDentureDesignModelForBarEditInterfacesCreate();
                if (this.BarSplitDentureDesignModels.Any(x => x.HasClosedSplineCurve) == false)
                {
                    tabSplitDenture.IsSelected = true;
                    return;
                }

                // Margin recovery from metadata is allowed only on this path, where the user
                // explicitly asked to draw the margin.
                BarSplitDentureTabUpdateButtonStates(startDrawingRightAway: true, allowMarginRecoveryFromMetaData: true);


                GetScene().EnforceDrawNow();
            }

        }
        /// <summary>
        /// Creates at most one design model per bar edit interface: interfaces that already have
        /// one are skipped, so repeated calls only add models for new interfaces. This method reads
        /// m_processor directly and expects it to be set.
        /// </summary>
        void BarSplitDentureDesignModelForBarEditInterfacesCreate()
        {
            if (_BarSplitDentureDesignModels == null)
                _BarSplitDentureDesignModels = new List<IBarSplitDentureDesignModel>();
            using (new HourGlassHolder())
            {
                foreach (var bei in m_processor.BarEditInterfaces)
                {
                    if (GetBarSplitDentureDesignModelForBarEditInterface(bei) != null)
                        continue;
                    // There are two checks: the service's check on the teeth comes before model
                    // creation, and the model's own check comes after it. A model that fails the
                    // second check is disposed instead of kept.
                    if (BarSplitDentureDesignService.DesignCouldBePossible(bei.Teeth) == false)
                        continue;
                    var sd = BarSplitDentureDesignService.CreateDesignModel(bei.Teeth);
                    if (sd.DesignCouldBePossible())
                    {
                        sd.BarEditInterface = bei;
                        _BarSplitDentureDesignModels.Add(sd);
                    }
                    else
                        sd.Dispose();
                }
            }
        }
        /// <summary>
        /// Setting the list to null makes the next create call rebuild all models from scratch.
        /// </summary>
        void BarSplitDentureDesignDisposeAll()
        {
            if (_BarSplitDentureDesignModels != null)
            {
                foreach (var x in _BarSplitDentureDesignModels)
                    x.Dispose();
                _BarSplitDentureDesignModels = null;
            }
            if (m_processor != null)
                foreach (var t in m_processor.ApplicableTeeth)
                {
                    // Gingival margin parts are also removed from and disposed on each applicable
                    // tooth, so no margin geometry from the discarded models stays in the scene.
                    var tp = t[ToothPartType.IB_GingivalMargin];
                    if (tp != null)
                    {
                        tp.RemovePart();
                        tp.Dispose();
                    }
                }
        }

        /// <summary>
        /// True only with a live processor, both application settings enabled, the attachments tab
        /// not selected, and either the split denture tab selected or the draw-margin checkbox
        /// checked.
        /// </summary>
        public bool BarSplitDentureInteractionAllowed
        {
            get
            {
                if (m_processor == null || this.BaseWasDisposed)
                    return false;
                if (DentalData.Config.ApplicationSettings.BarDesignShowSplitDentureTab == false
                    || DentalData.Config.ApplicationSettings.WaxupBottomAllowOnBarDesign == false)
                    return false;
                if (tabAttachments.IsSelected)
                    return false;
                if (tabSplitDenture.IsSelected == false && checkboxDrawSplitDentureMargin.IsChecked.GetValueOrDefault(false) == false)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Recomputes the split denture button states. Models are created and unfinished curves are
        /// closed first, so the curve point counts below reflect finished curves.
        /// </summary>
        void BarSplitDentureTabUpdateButtonStates(bool startDrawingRightAway, bool allowMarginRecoveryFromMetaData, bool allowContinueToModifyCurve = false)
        {
            if (m_processor == null || BaseWasDisposed)
                return;

            using (new HourGlassHolder())
            {
                this.BarSplitDentureDesignModelForBarEditInterfacesCreate();
                BarSplitDentureDesignModelCloseOrDestroyUnfinishedCurves( forceCloseLongerCurves: true );

                // Without interaction rights, all curves are hidden and deactivated, and both
                // drawing flags are cleared. That keeps the checks below from switching on a
                // drawing mode.
                if (!BarSplitDentureInteractionAllowed)
                {
                    foreach (var sd in BarSplitDentureDesignModels)
                    {
                        var mmc = sd.SplineCurve;
                        if (mmc != null)
                        {
                            mmc.HideControlPoints = true;
                            mmc.IsActive = false;
                        }
                    }
                    startDrawingRightAway = false;
                    allowContinueToModifyCurve = false;
                }
                else
                {
                    foreach (var sd in BarSplitDentureDesignModels)
                    {
                        // Splines are created or updated only when drawing should start right
                        // away; otherwise the existing curves are left as they are.
                        if (!startDrawingRightAway)
                            continue;
                        BarSplitDentureDesignService.CreateOrUpdateSpline(GetScene(), sd, true, true, allowMarginRecoveryFromMetaData );
                    }
                }
                // Counts models whose curve has at least one point; the enabled states below
                // depend on this count.
                var countCurvePointsGtZero = this.BarSplitDentureDesignModels.Count(x => x.SplineCurve != null && x.SplineCurve.PointCount > 0);

                barControlSplitDentureModifySplitCurve.IsEnabled = countCurvePointsGtZero > 0;
                if (barControlSplitDentureModifySplitCurve.IsEnabled == false)
                    barControlSplitDentureModifySplitCurve.IsChecked = false;


                barControlSplitDentureClearCurves.IsEnabled = countCurvePointsGtZero > 0;

                // Add stays enabled while some model still has no curve points. Example: 2 models
                // with 1 drawn gives enabled; 2 of 2 drawn gives disabled and unchecked.
                barControlSplitDentureAddSplitCurve.IsEnabled = countCurvePointsGtZero < this.BarSplitDentureDesignModels.Count;
                if (barControlSplitDentureAddSplitCurve.IsEnabled == false)
                    barControlSplitDentureAddSplitCurve.IsChecked = false;
                else if (countCurvePointsGtZero == 0 && startDrawingRightAway)
                    barControlSplitDentureAddSplitCurve.IsChecked = true;

                // When adding is no longer possible, or continuing to modify is requested, Modify
                // is checked if drawing should start or modification should continue, and
                // unchecked otherwise.
                if ((barControlSplitDentureAddSplitCurve.IsEnabled == false || allowContinueToModifyCurve) && barControlSplitDentureModifySplitCurve.IsEnabled)
                {
                    if (startDrawingRightAway || allowContinueToModifyCurve)
                    {
                        barControlSplitDentureModifySplitCurve.IsChecked = true;
                    }
                    else
                        barControlSplitDentureModifySplitCurve.IsChecked = false;
                }
                GetScene().EnforceDrawNow();
            }
        }
        /// <summary>
        /// Passes each model that has a spline curve to the service, which finishes, closes or
        /// destroys its unfinished curve. With forceCloseLongerCurves set, longer open curves are
        /// closed as well.
        /// </summary>
        void BarSplitDentureDesignModelCloseOrDestroyUnfinishedCurves( bool forceCloseLongerCurves )
        {
            if (this._BarSplitDentureDesignModels == null)
                return;
            foreach (var x in this._BarSplitDentureDesignModels)
            {
                if (x.SplineCurve != null)
                {
                    BarSplitDentureDesignService.SplineFinishAndCloseOrDestroyUnfinishedCurve(x, forceCloseLongerCurves, removeExtraPointWhenClosingNow: true);
                }
            }
        }


        /// <summary>
        /// Restores the drawing mode after something else has taken the scene. It acts only while
        /// the split denture tab is selected. Disabled buttons are unchecked first, so a stale
        /// checked state cannot restart a mode.
        /// </summary>
        void BarSplitDentureReactivateCurveDrawingDependingOnButtonStates(bool suggestDrawing)
        {
            if (m_processor == null || tabSplitDenture.IsSelected == false)
                return;
            if (barControlSplitDentureAddSplitCurve.IsEnabled == false)
                barControlSplitDentureAddSplitCurve.IsChecked = false;
            if (barControlSplitDentureModifySplitCurve.IsEnabled == false)
                barControlSplitDentureModifySplitCurve.IsChecked = false;

            // Add takes precedence over Modify; only one Checked handler is replayed, with null
            // sender and arguments.
            if (barControlSplitDentureAddSplitCurve.IsChecked.GetValueOrDefault(false) && barControlSplitDentureAddSplitCurve.IsEnabled)
                barControlSplitDentureAddSplitCurve_Checked(null, null);
            else if (barControlSplitDentureModifySplitCurve.IsChecked.GetValueOrDefault(false) && barControlSplitDentureModifySplitCurve.IsEnabled)
                barControlSplitDentureModifySplitCurve_Checked(null, null);
            // If drawing is suggested and neither mode ended up checked, a full button update
            // starts drawing.
            if (suggestDrawing)
            {
                if (barControlSplitDentureAddSplitCurve.IsChecked.GetValueOrDefault(false) == false)
                    if (barControlSplitDentureModifySplitCurve.IsChecked.GetValueOrDefault(false) == false)
                        BarSplitDentureTabUpdateButtonStates(startDrawingRightAway: true, allowMarginRecoveryFromMetaData: false, allowContinueToModifyCurve: true);
            }
        }
        /// <summary>
        /// Returns the first model bound to the given interface, or null when there is none or the
        /// list has not been created yet.
        /// </summary>
        public IBarSplitDentureDesignModel GetBarSplitDentureDesignModelForBarEditInterface(BarEditInterface bpi)
        {
            if (_BarSplitDentureDesignModels == null)
                return null;
            return _BarSplitDentureDesignModels.FirstOrDefault(x => x.BarEditInterface == bpi);
        }
        /// <summary>
        /// Exposes the model list as read-only. It is null until
        /// BarSplitDentureDesignModelForBarEditInterfacesCreate or
        /// BarSplitDentureTabUpdateButtonStates has run.
        /// </summary>
        IReadOnlyList<IBarSplitDentureDesignModel> BarSplitDentureDesignModels
        {
            get { return _BarSplitDentureDesignModels; }
        }
        private void barControlSplitDentureAddSplitCurve_Checked(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;
            if (!BarSplitDentureInteractionAllowed)
                return;
            using (new HourGlassHolder())
            {
                // The first open curve for which the service call returns true is reactivated with
                // its control points shown, and the method returns at once. Only one curve is
                // resumed per call.
                foreach (var sd in BarSplitDentureDesignModels)
                {
                    var cp = sd.SplineCurve;
                    if (cp != null && cp.ClosedSpline == false)
                        if (BarSplitDentureDesignService.SplineFinishAndCloseOrDestroyUnfinishedCurve(sd, forceCloseLongerCurves: false, removeExtraPointWhenClosingNow: true))
                        {
                            cp.HideControlPoints = false;
                            cp.IsActive = true;
                            BarSplitDentureSetPartVisibilityForDrawing();
                            return;
                        }
                }
                // When no open curve was resumed, a spline is created for each model that has none
                // yet.
                foreach (var sd in BarSplitDentureDesignModels)
                {
                    if (sd.SplineCurve == null)
                        BarSplitDentureDesignService.CreateOrUpdateSpline(GetScene(), sd, true, true, false);
                }
                BarSplitDentureSetPartVisibilityForDrawing();
                GetScene().EnforceDrawNow();
            }
        }

        private void barControlSplitDentureModifySplitCurve_Click(object sender, RoutedEventArgs e)
        {
            // A click that would uncheck Modify is reversed, so the button cannot be switched off
            // by clicking it. GetValueOrDefault(true) treats the indeterminate state as checked,
            // so that state goes on to the Checked handler.
            if (barControlSplitDentureModifySplitCurve.IsChecked.GetValueOrDefault(true) == false)
            {
                barControlSplitDentureModifySplitCurve.IsChecked = true;
                return;
            }
            barControlSplitDentureModifySplitCurve_Checked(sender, e);
        }
    }
}
