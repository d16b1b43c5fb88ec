/*
 * Runs a batch self-test of the articulator tool over a list of scene files and writes the results
 * to the token's writer. SelfTestRunManager loads each applicable scene, shows only the
 * processor's possible parts, sets the articulator settings and calls
 * RunToCreateTexturesAndToCheckForCorrectness. That method opens the articulator tool window
 * twice: the first pass removes intersections, brushes textures through the tooth selection window
 * and accepts; the second pass checks each part's texture backup. When the scene holds waxup, situ
 * or model-builder parts, it is reloaded and tested again with those scans ignored. The token
 * carries ScenePath, CreateTextureOnly and RespectWaxupSituOrModelBuilderResult between these
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using DentalData.Config;

namespace DentalProcessorControls
{
    public partial class ArticulatorProcessorControl : IProcessorControl, ISelfTest, IAcceptedOrRejected
    {
        /// <summary>
        /// The token must be a SelfTestDataTokenArticulatorControl, since the null result of a
        /// failed cast is dereferenced at once. Only the BrushTexture plan does any work; any other
        /// plan returns true straight away.
        /// </summary>
        public async Task<object> SelfTestRunScenario(SelfTestDataToken selfTestDataToken)
        {
            var selfTestData = selfTestDataToken as SelfTestDataTokenArticulatorControl;
            if (selfTestData.TestPlan == SelfTestDataTokenArticulatorControl.TestPlanEnum.BrushTexture)
            {
                // Texture-creation pass: opens the advanced tooth selection, lets its own
                // self-test mark every PossibleParts entry, then updates the articulator from that
                // selection and runs the processor.
                if (selfTestData.CreateTextureOnly)
                {
                    AdvancedButton_Click(null, null);

                    // The selection window is looked up after AdvancedButton_Click; if it is not
                    // found with ArticulatorToothSelection content, nothing else happens in this
                    // pass.
                    var window = (base.DentalCADWindow as DentalCADWindow).IsToolWindowOpen(typeof(ArticulatorToothSelection), true, int.MaxValue, false) as DentalToolWindow;
                    var articulatorToothSelectionControl = window?.ControlContent as ArticulatorToothSelection;
                    if (articulatorToothSelectionControl != null)
                    {
                        await (articulatorToothSelectionControl as ISelfTest).SelfTestRunScenario(new ArticulatorToothSelection.SelfTestDataTokenArticulatorToothSelection() { PartsToModify = m_processor.PossibleParts });
                        // An empty dispatcher call at ContextIdle returns only after queued UI
                        // work of higher priority has run, so the selection is applied and the
                        // scene redrawn before the articulator update reads it.
                        Application.Current.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                        (Application.Current.MainWindow as DentalCADWindow).CurrentScene.EnforceDrawNow();
                        await UpdateArticulatorFromSelection(this);
                        Application.Current.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ContextIdle);

                        // Run is awaited only after the update, so the processor works on the new
                        // selection.
                        await Run();
                        Application.Current.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                    }
                }
                else
                {
                    // Checking pass: each failing part writes its own Failed line, and one failure
                    // is enough to suppress the success line.
                    bool isSuccessful = true;
                    foreach (var toothPart in m_processor.PossibleParts)
                    {
                        // Waxup, situ and model-builder parts are judged against the respect flag;
                        // every other part must simply have a backup.
                        bool isThereWaxupSituOrModelBuilderResult =
                            toothPart.PartType == ToothPartType.WaxupToothPart ||
                            toothPart.PartType == ToothPartType.SituToothPart ||
                            ToothPartTypeCollection.ModelBuilderResults.Contains(toothPart.PartType);

                        var texture = toothPart.GetTexture(ArticulatorToothSelection.ArticulatorToothSelectionWithBrushSelectedPartsOnlyTextureChannel);
                        // A backup counts only when the selected-parts channel texture exists, is
                        // not flagged IsNull, and ArticulatorToothSelectionWithBrush reports a
                        // backup for the part.
                        var backupExist = texture != null && !texture.IsNull && ArticulatorToothSelectionWithBrush.IsBackupExists(toothPart);
                        if (isThereWaxupSituOrModelBuilderResult == false)
                        {
                            if (backupExist == false)
                            {
                                selfTestData.Writer.WriteLine("Failed;  ToothPart = " + toothPart);
                                isSuccessful = false;
                            }
                            continue;
                        }

                        // Example: with RespectWaxupSituOrModelBuilderResult true, a waxup part
                        // passes only when a backup exists; with it false, it passes only when
                        // there is none.
                        if (selfTestData.RespectWaxupSituOrModelBuilderResult == backupExist)
                        {
                            continue;
                        }

                        selfTestData.Writer.WriteLine("Failed;  ToothPart = " + toothPart);
                        isSuccessful = false;
                    }

                    if (isSuccessful)
                    {
                        selfTestData.Writer.WriteLine("Successful ; RespectWaxupSituOrModelBuilderResult = " + selfTestData.RespectWaxupSituOrModelBuilderResult + " ; There are no errors found");
                    }
                }
            }

            return Task.FromResult<object>(true);
        }
        /// <summary>
        /// Settings changed here are not restored on return.
        /// </summary>
        public static async Task<object> SelfTestRunManager(SelfTestDataTokenArticulatorControl s)
        {
            ApplicationSettings.AllowArticulatorPlanesTool = false;
            ApplicationSettings.ArticulatorShowHelperPlanesCheckbox = false;
            ApplicationSettings.ArticulatorAllowMarkTeethBySituWaxupScans = true;

            try
            {
                using (s.CreateStreamWriter(true))
                {
                    s.Writer.WriteLine("Time start: " + DateTime.Now);
                    s.Writer.WriteLine("Number of scenes to test: " + s.ScenesToTest.Count);
                    // The applicability list is optional: when the file is missing, the empty list
                    // makes LookupForSceneTypes accept every scene.
                    var scenePaths = File.Exists(s.SceneApplicableProcessorsPath) ? File.ReadAllLines(s.SceneApplicableProcessorsPath).ToList() : new List<string>();
                    int scenesCounter = 0;

                    foreach (var path in s.ScenesToTest)
                    {
                        s.ScenePath = path;
                        // The interrupt flag is reset per scene, so a flag left by the previous
                        // scene does not carry over.
                        s.SceneExceptionExceptionInterrupt = false;
                        s.Writer.WriteLine("Scene number = " + (++scenesCounter) + ";  Path = " + path);
                        if (LookupForSceneTypes(scenePaths, path, "articulatorprocessor") == false)
                        {
                            s.Writer.WriteLine("Scene is not applicable");
                            continue;
                        }
                        {
                            (Application.Current.MainWindow as DentalCADWindow).LoadScene(path);
                            (Application.Current.MainWindow as DentalCADWindow).CurrentJaw.ClearArticulatorResults();
                            GC.Collect();
                            // This processor only probes applicability and part types; it is
                            // disposed before the real runs, which build their own processors.
                            var processor = new ArticulatorProcessor();
                            (processor as IProcessor).Teeth = s.Teeth();
                            bool isProcessorApplicable = (processor as IProcessor).ApplicableTeeth.Count > 0;

                            bool isThereWaxupSituOrModelBuilderResult = false;
                            if (isProcessorApplicable)
                            {
                                // Hides every part of the first applicable tooth's jaw, then shows
                                // the possible parts again, so drawing and texturing see just
                                // those.
                                foreach (var part in (processor as IProcessor).ApplicableTeeth[0].Jaw.AllParts)
                                {
                                    part.Visible = false;
                                }
                                foreach (var part in processor.PossibleParts)
                                {
                                    part.Visible = true;
                                }

                                // Recorded before disposal; it decides whether the second,
                                // ignoring run is needed.
                                isThereWaxupSituOrModelBuilderResult = processor.PossibleParts.FirstOrDefault(tp => tp.PartType == ToothPartType.WaxupToothPart || tp.PartType == ToothPartType.SituToothPart || ToothPartTypeCollection.ModelBuilderResults.Contains(tp.PartType)) != null;
                                (processor as IProcessor).Dispose();
                            }
                            else
                            {
                                (processor as IProcessor).Dispose();
                                s.Writer.WriteLine("Scene is not applicable");
                                continue;
                            }
                            Application.Current.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                            (Application.Current.MainWindow as DentalCADWindow).CurrentScene.EnforceDrawNow();

                            // First run: situ and waxup scans are counted and model parts used as
                            // scan data, so those parts are expected to get textures.
                            ApplicationSettings.ArticulatorIgnoreSituScans = false;
                            ApplicationSettings.ArticulatorIgnoreWaxupScans = false;
                            ApplicationSettings.ArticulatorUseModelPartsAsScanData = true;
                            (Application.Current.MainWindow as DentalCADWindow).CurrentJaw.ArticulatorUseModelPartsAsScanData = ApplicationSettings.ArticulatorUseModelPartsAsScanData;
                            s.RespectWaxupSituOrModelBuilderResult = true;
                            await RunToCreateTexturesAndToCheckForCorrectness(s);

                            if (isThereWaxupSituOrModelBuilderResult)
                            {
                                // Second run: those scans are ignored; the scene is reloaded so
                                // the first run's results are cleared, and the setting is copied
                                // onto the reloaded jaw.
                                ApplicationSettings.ArticulatorIgnoreSituScans = true;
                                ApplicationSettings.ArticulatorIgnoreWaxupScans = true;
                                ApplicationSettings.ArticulatorUseModelPartsAsScanData = false;

                                (Application.Current.MainWindow as DentalCADWindow).LoadScene(path);
                                (Application.Current.MainWindow as DentalCADWindow).CurrentJaw.ClearArticulatorResults();
                                (Application.Current.MainWindow as DentalCADWindow).CurrentJaw.ArticulatorUseModelPartsAsScanData = ApplicationSettings.ArticulatorUseModelPartsAsScanData;

                                s.RespectWaxupSituOrModelBuilderResult = false;
                                await RunToCreateTexturesAndToCheckForCorrectness(s);
                            }

                            // When set, the loop stops after the first scene that reached testing,
                            // and the software is closed below.
                            if (ApplicationSettings.SelfTestRestartAfterEachSuccessfulTestedScene)
                            {
                                break;
                            }
                        }
                    }

                    s.Writer.WriteLine("Time end: " + DateTime.Now);
                }
            }
            catch (Exception exc)
            {
                using (s.CreateStreamWriter(true))
                {
                    s.Writer.WriteLine("An exception happened: " + exc);
                    s.Writer.WriteLine("Time of exception: " + DateTime.Now);
                    GC.Collect();
                }
            }

            if (ApplicationSettings.SelfTestRestartAfterEachSuccessfulTestedScene && s.ScenesToTest.Count > 0)
            {
                // The message box handler is replaced with one returning 1, so any prompt raised
                // while closing is answered without user input.
                MultiMessageBox.CustomShowHandlerForUnitTests = delegate (string title, string description, Window owner, List<string> selection) { return 1; };
                (Application.Current.MainWindow as DentalCADWindow).CloseSoftware(false);
            }

            return Task.FromResult<object>(true);
        }

        /// <summary>
        /// Runs two passes over the loaded scene: i = 0 creates textures and accepts, i = 1 only
        /// checks them.
        /// </summary>
        private static async Task<object> RunToCreateTexturesAndToCheckForCorrectness(SelfTestDataTokenArticulatorControl s)
        {
            for (int i = 0; i < 2; i++)
            {
                ShowArticulatorProcessor(s);
                Application.Current.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                // If the tool window is not found as a DentalToolWindow, that pass is skipped
                // without a log line.
                var window = (Application.Current.MainWindow as DentalCADWindow).IsToolWindowOpen(typeof(ArticulatorProcessorControl), false, 10, false);
                if (window is DentalToolWindow cntrl)
                {

                    if (i == 0)
                    {
                        // Intersections are removed only before texture creation, not before the
                        // check.
                        await (cntrl.ControlContent as ArticulatorProcessorControl).RemoveIntersectionsFromJaws();
                    }

                    // The flag selects the branch in SelfTestRunScenario: true brushes textures,
                    // false compares backups.
                    s.CreateTextureOnly = i == 0;
                    await (cntrl.ControlContent as ISelfTest).SelfTestRunScenario(s);
                    Application.Current.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ContextIdle);

                    if (i == 0)
                    {
                        // Only the first pass is accepted; the second pass reopens the tool
                        // through ShowArticulatorProcessor and runs the check on a fresh control.
                        await (cntrl.Control as ControlHostDialog).Accept(true, false);
                        Application.Current.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                    }
                }
            }
            return Task.FromResult<object>(true);
        }

        /// <summary>
        /// Case-insensitive. Returns true when a line contains the scene path and, with the path
        /// removed, still contains str; false when lines name the scene but none has str; true when
        /// no line names it. Example: line "x.scene;ArticulatorProcessor", scene "X.scene" gives
        /// ";articulatorprocessor" after removal, so true.
        /// </summary>
        private static bool LookupForSceneTypes(List<string> scenes, string scene, string str)
        {
            bool isApplicableToAllProcessors = true;
            string lowerCaseScene = scene.ToLowerInvariant();
            foreach (var s in scenes)
            {
                string x = s.ToLowerInvariant();
                if (x.Contains(lowerCaseScene))
                {
                    isApplicableToAllProcessors = false;
                    // Removing the path first keeps a match inside the path itself from counting
                    // as the processor name.
                    if (x.Replace(lowerCaseScene, string.Empty).ToLowerInvariant().Contains(str))
                    {
                        return true;
                    }
                }
            }
            return isApplicableToAllProcessors;
        }

        /// <summary>
        /// Opens the articulator tool for the token's teeth and returns whether a window with a
        /// view was shown; callers here ignore the result.
        /// </summary>
        private static bool ShowArticulatorProcessor(SelfTestDataTokenArticulatorControl s)
        {
            // No teeth means no processor is created and no window is opened.
            if (s.Teeth() == null || s.Teeth().Count == 0)
            {
                return false;
            }

            var isSuccessful = false;
            using (new HourGlassHolder())
            {
                var processor = new ArticulatorProcessor();
                (processor as IProcessor).Teeth = s.Teeth();
                // The processor is disposed on every path where no window is shown; otherwise it
                // stays alive with the opened control.
                if ((processor as IProcessor).ApplicableTeeth.Count > 0)
                {
                    ControlHostDialog chd = new ControlHostDialog(s.CreateControlForExistingProcessor(processor, null, false), true, null);
                    var window = s.OpenToolWindow(chd);
                    if (window != null && chd.View != null)
                    {
                        // The window title is the translation of the view's title key.
                        window.Title = ConfigBase.Translation[chd.View.Title];
                        isSuccessful = true;
                    }
                    else
                    {
                        (processor as IProcessor).Dispose();
                    }
                }
                else
                {
                    (processor as IProcessor).Dispose();
                }
            }
            return isSuccessful;
        }
    }
}
