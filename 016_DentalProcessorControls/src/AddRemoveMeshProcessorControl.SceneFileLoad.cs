/*
 * Handles files dropped onto the control and starts the face placement processor. Dropped scene
 * files (".dentalcad" or ".implantplanningscene") go to the single-file Load overload. Any other
 * dropped files are grouped by the tooth part type they should load as, loaded into the current
 * scene, and passed group by group to that same overload. A scene file can also be deserialized,
 * with or without a wait hourglass. Starting the face placement processor backs up the freeform
 * settings, shows a blocking overlay and hooks the hosting window's Closed and ContentRendered
 * handlers.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using DentalNesting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using WPFToothSelectionControlv2;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaktionslogik für AddRemoveMeshProcessorControl.xaml
    /// </summary>
    public partial class AddRemoveMeshProcessorControl : IProcessorControl, ICanDropFilesToMainWindow, IAcceptedOrRejected
    {
        /// <summary>
        /// With useAwait set, deserialization runs through AsyncAwaitHelper behind an hourglass;
        /// otherwise it runs synchronously on the calling thread.
        /// </summary>
        private async Task TryToLoadSceneViewingInitialMeshData(string filename, bool useAwait)
        {
            SceneFile sceneFileLoaded = null;

            try
            {
                if (useAwait)
                {
                    AsyncAwaitHelper.ShowHourGlass(Window.GetWindow(this), true,
                        "@" + ConfigBase.Translation["PleaseWaitInfoLoadingScene"], false,
                        true);

                    try
                    {
                        sceneFileLoaded = await AsyncAwaitHelper.callFuncAsync(() => 
                        SceneFile.Deserialize(filename));
                    }
                    finally
                    {
                        // This runs even if Deserialize throws, so the hourglass is hidden on
                        // every path.
                        AsyncAwaitHelper.HideHourGlass();
                    }
                }
                else
                {
                    sceneFileLoaded = SceneFile.Deserialize(filename);
                }

                // A null result or a scene without a jaw is turned into an exception here, so
                // these cases take the same catch path as a read failure.
                if (sceneFileLoaded == null)
                {
                    throw new System.Exception(ConfigBase.Translation["CouldNotLoad"] + filename);
                }

                if (sceneFileLoaded._jaw == null)
                    throw new System.Exception("NoJaw");

                throw new System.NotImplementedException("Loading scene file is not yet merged to review");
            }
            catch (Exception exc)
            {
                // The exception is reported and shown in a translated message box with the file
                // name, and it is not rethrown, so callers never see a fault from this method.
                DentalConfig.ErrorReporting.HandleException(exc);
                SolverenMessageBox.Show(ConfigBase.Translation["CouldNotLoadScene"] + filename +
                                   "\n" + Environment.NewLine + " exc=" + exc);
            }
        }

        /// <summary>
        /// Being async void, this overload cannot be awaited by the drop caller, and any exception
        /// thrown after an await is not returned to it.
        /// </summary>
        public async void Load(IList<DragDropInfo> dragDropInfos)
        {
            // Extensions are lowercased before comparison, so ".DentalCAD" matches as well. The
            // query is deferred, so Count() and each First() run the filter again.
            var fileinfos = dragDropInfos
                .Where(ddInfo => ddInfo.FileInfo.Extension.ToLowerInvariant() == ".dentalcad" ||
                ddInfo.FileInfo.Extension.ToLowerInvariant() == ".implantplanningscene");

            // When at least one scene file is present, only the first is loaded and every other
            // dropped file, scene or not, is ignored.
            if(fileinfos.Count() > 0)
            {
                var fileinfo = fileinfos.First();
                // A part type of None leaves the current SelectedPartType unchanged.
                if (fileinfo.LoadAsPartType != ToothPartType.None)
                {
                    // set ToothPartType of selection from copy/paste to ToothPartType since we overwrite any existing dentalcad
                    this.SelectedPartType = fileinfos.First().LoadAsPartType;
                }
                await Load(fileinfos.First().FileInfo.FullName, null);
            }
            else
            {
                var scene = this.GetScene();

                // For example, two files marked as one part type and a third marked as another
                // form two groups, and each group is loaded and passed to Load on its own.
                var groups = dragDropInfos
                    .GroupBy(ddInfos => ddInfos.LoadAsPartType);

                foreach (var group in groups)
                {
                    var pathnames = group
                        .Select(ddInfo => ddInfo.FileInfo.FullName);

                    // All items in a group share the grouping key, so the first item gives the
                    // type for the whole group.
                    var selType = group.First().LoadAsPartType;

                    // to have correct processorcontrol selected
                    this.SelectedPartType = selType;

                    string progressText = ConfigBase.Translation.StringFormat("AddRemoveMeshLoadMesh", ConfigBase.Translation[selType.ToString()]);
                    // The files of one group load in parallel, but awaiting here means the next
                    // group starts only after this one has been handed to Load.
                    var loadedParts = await scene.LoadToothPartsByFileNamesAsync(
                        progressText, selType, pathnames.ToArray(), useParallelFor: true, awaitHelperToUse: AsyncAwaitHelper);

                    await Load(null, loadedParts);
                }
            }
        }

        private async void LaunchFaceCorrectPlacementProcessor()
        {
            if (this.DentalCADWindow is DentalCADWindow dCADWindow)
            {
                var dentalCADlauncherEventArgs = await dCADWindow.LaunchProcessor(
                    this, new ProcessorArgs(typeof(FaceCorrectPlacementProcessor), GetJaw().Teeth)
                    { IgnoreProcessorLaunchCheckPossibility = true });

                if (dentalCADlauncherEventArgs?.HostingWindow is Window hostingWindow)
                {
                    // The settings backup and the overlay are set only when the launch returned a
                    // hosting window.
                    this._actualFreeformSettingsBackup = this.GetScene().FreeformSettings;

                    overlayRectangle.ShowingMessage = ConfigBase.Translation.StringFormat(
                                "UIBlockingOverlayShowingMessageText",
                                ConfigBase.Translation[$"DentalProcessors.FaceCorrectPlacementProcessor.Title"]);
                    overlayRectangle.Visibility = Visibility.Visible;

                    // Removing each handler before adding it keeps it from being attached twice if
                    // the same window is returned again.
                    hostingWindow.Closed -= this.HostingWindow_Closed;
                    hostingWindow.Closed += this.HostingWindow_Closed;

                    hostingWindow.ContentRendered -= this.HostingWindow_ContentRendered;
                    hostingWindow.ContentRendered += this.HostingWindow_ContentRendered;
                }
            }
        }
    }
}
