/*
 * A partial WPF ruler control combines a static self-test runner with the handler and visibility
 * rule for a nearest-point-pair button. The runner loads each scene into the main window and waits
 * for the dispatcher to go idle. It then opens the ruler tool window through a handler supplied in
 * the token and passes the token to that window content's own scenario method, logging progress
 * through the token's writer. For the visual test plan, a helper reads a list file of scenes and
 * tooth part types and skips scenes that add no new type. The button handler calls
 * findNearestPoint between the objects of StartInfo and EndInfo, replaces both, and calls
 * UpdateAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;

namespace DentalProcessorControls
{
    /// <summary>
    /// The control of space ruler toolwindow.
    /// It allows user to measures a line from point a to point b.
    /// </summary>
    public partial class SpaceRuler : SpaceRulerBase, IUserControlRegistrationObserver, ISelfTest
    {
        /// <summary>
        /// Self Test manager.
        /// </summary>
        /// <param name="s">SelfTestDataToken</param>
        /// <returns>The task that handles self-test.</returns>
        public static async Task<bool> SelfTestRunManager(SelfTestDataTokenSpaceRuler s)
        {
            // Any exception ends the whole run and is logged through a newly created writer; the
            // method returns true in both paths.
            try
            {
                using (s.CreateStreamWriter())
                {
                    s.Writer.WriteLine("Time start: " + System.DateTime.Now.ToString());
                    s.Writer.WriteLine("Number of scenes to test: " + s.ScenesToTest.Count);
                    int scenesCounter = 0;
                    var handledTypes = new HashSet<ToothPartType>();
                    // Without this file the list is empty, so NeedToProcessToothPartType returns
                    // true with an empty type set for every scene.
                    var scenePaths = System.IO.File.Exists(s.ScenePartTypesPath) ? System.IO.File.ReadAllLines(s.ScenePartTypesPath).ToList() : new List<string>();
                    // handledTypes lives across the loop, so a type covered by an earlier scene no
                    // longer makes a later scene applicable.
                    foreach (var scene in s.ScenesToTest)
                    {
                        scenesCounter++;
                        s.ScenePath = scene;
                        // The per-scene interrupt flag is cleared so a previous scene's state does
                        // not carry over.
                        s.SceneExceptionExceptionInterrupt = false;
                        s.Writer.WriteLine("scene number = " + scenesCounter + "  path = " + scene + "  TestScenarioID = " + s.TestScenarioID);
                        if (s.TestPlan == SelfTestDataTokenSpaceRuler.TestPlanEnum.VisualTestOfEveryPossibleToothPart)
                        {
                            if (!NeedToProcessToothPartType(handledTypes, scenePaths, scene, out var newToothPartType))
                            {
                                s.Writer.WriteLine("Scene is not applicable");
                                continue;
                            }
                            s.ToothPartTypesToTest = newToothPartType;
                        }


                        (System.Windows.Application.Current.MainWindow as DentalCADWindow).LoadScene(scene);
                        // Invoking an empty action at ContextIdle blocks until the dispatcher has
                        // handled queued work of higher priority, so the loaded scene is settled
                        // before the ruler window is opened.
                        Application.Current.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                        s.ShowSpaceRulerControl.Invoke(null, null);
                        Application.Current.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                        // If no ruler window is found, the scene is skipped without a result line.
                        var w = (System.Windows.Application.Current.MainWindow as DentalCADWindow).IsToolWindowOpen(typeof(SpaceRuler));
                        if (w != null)
                        {
                            if (await (((DentalToolWindow)w).ControlContent as ISelfTest).SelfTestRunScenario(s))
                            {
                                s.Writer.WriteLine("Test successful");
                            }
                            else
                            {
                                s.Writer.WriteLine("Test failed");
                            }
                        }
                    }

                    s.Writer.WriteLine("Time end: " + System.DateTime.Now.ToString());
                }
            }
            catch (Exception e)
            {
                using (s.CreateStreamWriter())
                {
                    s.Writer.WriteLine("An exception happened: " + e);
                    s.Writer.WriteLine("Time of exception: " + System.DateTime.Now.ToString());
                    GC.Collect();
                }
            }
            return true;
        }

        /// <summary>
        /// Matches lines that contain the scene path, ignoring case. The method returns true when a
        /// matching line adds an unseen type, with newToothPartTypes holding that line's new types.
        /// It returns false when the scene is listed but adds nothing new, and true with an empty
        /// set when the scene is not listed. Matching lines after the first one that adds a type
        /// are not read.
        /// </summary>
        private static bool NeedToProcessToothPartType(HashSet<ToothPartType> handledTypes, List<string> scenes, string scene, out HashSet<ToothPartType> newToothPartTypes)
        {
            newToothPartTypes = new();
            var needToProcessScene = true;
            var sceneLower = scene.ToLowerInvariant();
            foreach (var line in scenes)
            {
                var lineLower = line.ToLowerInvariant();
                if (lineLower.Contains(sceneLower))
                {
                    needToProcessScene = false;
                    var isNew = false;
                    // Example: the line "C:\a.scn|Crown|Bridge" for scene "C:\a.scn" leaves
                    // "|crown|bridge"; the leading empty piece fails to parse, and crown and
                    // bridge are parsed case-insensitively.
                    foreach (var type in lineLower.Replace(sceneLower, string.Empty).Split('|'))
                    {
                        if (Enum.TryParse<ToothPartType>(type, true, out var tooth) && handledTypes.Contains(tooth) == false)
                        {
                            handledTypes.Add(tooth);
                            newToothPartTypes.Add(tooth);
                            isNew = true;
                        }
                    }
                    if (isNew)
                    {
                        return isNew;
                    }
                }
            }
            return needToProcessScene;
        }

        #region Methods

        private void btnNearestPointPair_Click(object sender, RoutedEventArgs e)
        {
            // The hourglass stays until the holder is disposed at method exit.
            using var _ = new HourGlassHolder();

            // Nothing happens without a start object, or when both ends lie on the same object.
            if (StartInfo?.ViewerObject == null || StartInfo?.ViewerObject == EndInfo?.ViewerObject)
            {
                return;
            }

            // The first call passes no hint; each later call passes the previous result as a hint,
            // refining the pair back and forth.
            var newEnd = StartInfo.ViewerObject.findNearestPoint(EndInfo.ViewerObject, null);
            if (newEnd == null)
            {
                return;
            }

            var newStart = EndInfo.ViewerObject.findNearestPoint(StartInfo.ViewerObject, newEnd);
            if (newStart == null)
            {
                return;
            }
            // If this refinement returns null, the first newEnd is kept.
            var nearestEnd = StartInfo.ViewerObject.findNearestPoint(EndInfo.ViewerObject, newStart);
            if (nearestEnd != null)
            {
                newEnd = nearestEnd;
            }

            // The point from the start object's calls becomes StartInfo and the point from the end
            // object's call becomes EndInfo.
            StartInfo = newEnd;
            EndInfo = newStart;
            UpdateAll();
        }

        private void btnNearestPointPair_UpdateVisibility()
        {
            // The button is shown only for the NearestPoint option.
            if (SelectedSpaceRulerOption != SpaceRulerOption.NearestPoint)
            {
                btnNearestPointPair.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            // The button is also hidden when the setting is off, when either endpoint is NaN or
            // infinite, or when the same guard as the click handler fails.
            if (DentalData.Config.ApplicationSettings.SpaceRulerNearestPointPairButton == false ||
                Start.isNaN_Or_Infinity ||
                End.isNaN_Or_Infinity||
                StartInfo?.ViewerObject == null ||
                StartInfo?.ViewerObject == EndInfo?.ViewerObject)
            {
                btnNearestPointPair.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            btnNearestPointPair.Visibility = System.Windows.Visibility.Visible;
        }
        #endregion
    }
}
