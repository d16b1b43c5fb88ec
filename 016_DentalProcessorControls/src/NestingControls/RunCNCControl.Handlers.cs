/*
 * Event handlers and helpers for the CNC run control. When the material filter checkbox toggles,
 * it re-checks each construction's selected CNC strategy against the filtered candidates. Other
 * handlers open the source file in Explorer, show or hide the simulation precision slider, and
 * forward wheel scrolling from the tool box. Outside nesting-queue notifications that touch the
 * loaded library entry make the control wait for a running job, delete the CNC and cancel; these
 * handlers return true to stop listening and null otherwise. A nested Canvas class draws a red
 * marker per construction and re-raises clicks on it.
 */
using DentalConfig.Utils;
using DentalConfig.Utils.FileUtils;
using DentalNesting;
using DentalGUIHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// Interaction logic for RunCNCControl.xaml
    /// </summary>
    public partial class RunCNCControl : UserControl, IDisposable, INotifyPropertyChanged
    {

        #region cbFilterStrategyMaterials

        /// <summary>
        /// For each construction, asks RunCNCProcess for strategies fitting the machine, block type
        /// and filter flag. A selection whose name is still offered is kept, one that is no longer
        /// offered is replaced by a clone of the first candidate, and it is cleared when nothing
        /// remains. An empty selection gets the first candidate. Views are refreshed only if some
        /// selection changed.
        /// </summary>
        private void cbFilterStrategyMaterials_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // A null MaterialBlockMetaData means the checkbox fired before setup finished, so
            // nothing is reconciled yet.
            if (MaterialBlockMetaData == null)
            {
                return; // we have not been fully initalized.
            }

            bool FilterMaterials = cbFilterStrategyMaterials.IsChecked.GetValueOrDefault(false);
            

            if (RunCNCConstructions != null && RunCNCConstructions.Count > 0)
            {
                bool UpdateViews = false;
                foreach (RunCNCConstruction rcs in RunCNCConstructions)
                {
                    // The query runs for one construction at a time, so each construction is
                    // checked against its own candidate list.
                    List<CNCStrategyDescriptor> possibleStrategies = RunCNCProcess.FindPossibleStrategies(CurrentMachine,
                                                                     MaterialBlockTypeDescriptor, FilterMaterials, new List<RunCNCConstruction>() { rcs });

                    if (rcs.CNCStrategyDescriptorCurrentlySelectedForCAM != null)
                    {
                        if (possibleStrategies != null && possibleStrategies.Count > 0)
                        {
                            // Matching is by StrategyName rather than reference because selections
                            // are clones made by CloneStrategy.
                            if (possibleStrategies.FirstOrDefault(s => s.StrategyName == rcs.CNCStrategyDescriptorCurrentlySelectedForCAM.StrategyName) == null)
                            {
                                UpdateViews = true;
                                // The clone carries over the old parameter selections, the machine
                                // and the construction's production hint.
                                rcs.CNCStrategyDescriptorCurrentlySelectedForCAM = possibleStrategies[0].CloneStrategy(rcs.CNCStrategyDescriptorCurrentlySelectedForCAM?.StrategyParameterSelections, CurrentMachine, rcs.ProductionStrategyHint);
                            }
                        }
                        else
                        {
                            UpdateViews = true;
                            rcs.CNCStrategyDescriptorCurrentlySelectedForCAM = null;
                        }
                    }
                    else
                    {
                        if (possibleStrategies != null && possibleStrategies.Count > 0)
                        {
                            UpdateViews = true;
                            // The current selection is null in this branch, so the ?. passes null
                            // parameter selections to the clone.
                            rcs.CNCStrategyDescriptorCurrentlySelectedForCAM = possibleStrategies[0].CloneStrategy(rcs.CNCStrategyDescriptorCurrentlySelectedForCAM?.StrategyParameterSelections, CurrentMachine, rcs.ProductionStrategyHint);
                        }
                    }
                }

                if (UpdateViews)
                {
                    UpdateCNCStrategyDescriptorAll(false);
                }
            }

            if (RunCNCConstructions != null && RunCNCConstructions.Count > 0)
            {
                // Calling the selection handler with null sender and args reruns the reco
                // selection logic as if the user had picked again.
                cbRecoSelector_SelectionChanged(null, null);
            }
            else
            {
                PopulateStrategies();
            }
        
            UpdateButtons();

        }



        private void cbFilterStrategyMaterials_Click(object sender, RoutedEventArgs e)
        {
            // This flag is set only by a real click. Programmatic IsChecked changes still raise
            // CheckedChanged without passing through here.
            this.cbFilterStrategyMaterialsClicked = true;
        }

        #endregion

        #region buttonSourceFile_Click
        
        private void buttonSourceFile_Click(object sender, RoutedEventArgs e)
        {
            string FilePath = this.FileName;
            // With no file name or a missing file, the material block library folder is opened
            // instead, with a single empty-string selection item.
            if (string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath))
            {
                FileUtil.OpenFolderInExplorerAndSelectItems(DentalData.Config.ApplicationSettings.MaterialBlockLibraryDir,
                                                            new List<string>() { String.Empty});
            }
            else
            {
                FileUtil.OpenInExplorer(FilePath);
            }

        }

        #endregion

        #region checkBoxCalculateSimulationfFile

        private void checkBoxCalculateSimulationfFile_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // The slider is shown only when the box is checked and the slider is enabled.
            // Otherwise it is Collapsed, so it takes no layout space.
            sliderCalculationSimulationFilePrecision.Visibility = (checkBoxCalculateSimulationfFile.IsChecked.GetValueOrDefault(false) &&
                                                                   sliderCalculationSimulationFilePrecision.IsEnabled) ?
                                                                   Visibility.Visible : Visibility.Collapsed;


        }
        #endregion

    #region Public Utility Methods


    /// <summary>
    /// Returns at once when nothing runs. Otherwise, under an hourglass cursor, it invokes the OK
    /// handler if that button is visible and enabled, then polls IsRunning every 500 ms. The
    /// calling thread sleeps, so IsRunning must be cleared by work that does not depend on this
    /// thread, or the loop never ends.
    /// </summary>
    public void WaitForRunCNCFinished(bool cancel)
        {
            if (!IsRunning)
            {
                return;
            }

            using (new HourGlassHolder())
            {
                if (IsRunning && buttonOk != null && buttonOk.Visibility == Visibility.Visible && buttonOk.IsEnabled)
                {
                    buttonOk_Click(null, null);
                }

                while (IsRunning)
                {
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Returns null for a null entry or an entry outside the loaded library entry. Returns true
        /// when no library entry is loaded, and also when the entry belongs to it; in that case the
        /// control first waits for the run, deletes the CNC and cancels.
        /// </summary>
        public bool? HandleNestingQueueChangedEvent(NestingQueueEntry ne, bool ignoreGUIdsAndOnlyLookAtFileName)
        {
            if (ne == null)
            {
                return null;
            }

            if (_MaterialBlockLibraryEntry != null)
            {
                if (_MaterialBlockLibraryEntry.ContainsNestingEntry(ne, ignoreGUIdsAndOnlyLookAtFileName))
                {
                    this.cancelAndCloseRunningFromOutside = true;
                    WaitForRunCNCFinished(true);
                    this.deleteCNC(false);
                    buttonCancel_Click(null, null);

                    return true; // stop listening
                }
            }
            else
            {
                buttonCancel_Click(null, null);
                return true; // stop listening

            }

            return null;
        }

        /// <summary>
        /// With no library entry loaded, the control closes at once. Otherwise a match is looked
        /// for first through queue entries, comparing only file names, and then through saved file
        /// names. Example: a file whose queue entry is absent can still match through
        /// ContainsSaveFileName in the second pass.
        /// </summary>
        public bool? HandleNewNestingImportFiles(List<string> filesToLoad, NestingQueue nestingQueue)
        {
            if (_MaterialBlockLibraryEntry == null)
            {
                this.cancelAndCloseRunningFromOutside = true;
                WaitForRunCNCFinished(true);
                buttonCancel_Click(null, null);
                return true; // stop listening
            }



            if (filesToLoad != null && filesToLoad.Count > 0)
            {
                bool foundMatch = false;
                if (nestingQueue != null)
                {
                    foreach (string f in filesToLoad)
                    {
                        NestingQueueEntry ne = nestingQueue.FindEntry(f);
                        if (ne != null)
                        {
                            // Passing true makes the comparison ignore GUIDs and look only at the
                            // file name.
                            if (_MaterialBlockLibraryEntry.ContainsNestingEntry(ne, true))
                            {
                                foundMatch = true;
                                break;
                            }
                        }
                    }
                }


                if (!foundMatch)
                {
                    foreach (string f in filesToLoad)
                    {
                        if (f == null)
                        {
                            continue;
                        }

                        if (_MaterialBlockLibraryEntry.ContainsSaveFileName(f))
                        {
                            foundMatch = true;
                            break;
                        }
                    }
                }

                if (foundMatch)
                {
                    this.cancelAndCloseRunningFromOutside = true;
                    WaitForRunCNCFinished(true);

                    this.deleteCNC(false);
                    buttonCancel_Click(null, null);

                    return true; // stop listening
                }


            }




            return null;
        }

        #endregion

        #region boxTools_PreviewMouseWheel

        /// <summary>
        /// The original wheel event is marked handled and a copy is raised on blankScrollViewer.
        /// This makes wheeling over the tool box scroll the outer viewer.
        /// </summary>
        private void boxTools_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = MouseWheelEvent;
            blankScrollViewer.RaiseEvent(eventArg);
        }
        #endregion

        #region CNCMarkerRunCNCConstruction

        /// <summary>
        /// A 20 by 20 Canvas holding a red circle that keeps a reference to its construction. Its
        /// tooltip combines the construction's description with a translated hint.
        /// </summary>
        public class RunCNCConstructionMarker : Canvas
        {
            
            public Ellipse circ;
            public RunCNCConstruction RunCNCConstruction;


            public RunCNCConstructionMarker(RunCNCConstruction rcs)
            {
                circ = new Ellipse();
                RunCNCConstruction = rcs;
                this.Children.Add(circ);
                // The chained assignment gives the circle and the canvas the same size.
                circ.Width = this.Width = 20;
                circ.Height = this.Height = 20;
                circ.Fill = new SolidColorBrush(Colors.Red);
                circ.ToolTip = rcs.DescriptionString + System.Environment.NewLine + DentalConfig.ConfigBase.Translation["Nesting.CNCControlRecoToolTip"];

                circ.MouseDown += new System.Windows.Input.MouseButtonEventHandler(circ_MouseDown);

            }

            public event MouseButtonEventHandler OnRunCNCConstructionMouseDown;


            /// <summary>
            /// Clicks on the circle are re-raised with the marker as sender, so subscribers can
            /// read RunCNCConstruction from it.
            /// </summary>
            private void circ_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
            {
                // The event is null when no one has subscribed, and then the click is dropped.
                if (OnRunCNCConstructionMouseDown != null)
                {
                    OnRunCNCConstructionMouseDown(this, e);
                }
            }
        }

        #endregion
    }

}
