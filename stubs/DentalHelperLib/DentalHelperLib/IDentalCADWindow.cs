// Stand-in for the CAD host's main window contract (DentalHelperLib.IDentalCADWindow) that processor controls reach their window through.
namespace DentalHelperLib
{
    public interface IDentalCADWindow
    {
        // The open align-meshes tool, null when it is not open.
        IRegistration3DTool IsAlignMeshesToolOpened();

        IRegistration3DTool ShowAlignMeshesTool();

        bool CloseAlignMeshesTool();

        bool IsEnabled { get; set; }

        void ShowScreenshotImageEditor(object sender, EventArgs e);

        Task<KeyValuePair<SaveSceneResult, string>> SaveSceneToProjectDirAsync(bool askUserIfHeWantsToSave = false, bool askUserToContinueWithoutSavingIfProblemsOccur = true,
            string useThisPostfixForFileName = null, SaveSceneFlags flags = SaveSceneFlags.None, bool useAwait = true, int? automaticallyOverwriteSceneMode = null);

        // The open tool window of the control type (activated when asked), null when none is open.
        object IsToolWindowOpen(Type type, bool activateIfAvailableAndOpen, int maxVisualTreeDepth) => null;

        public struct ColorScanButtonEventArgs
        {
        }

        public delegate void OnColorScanButtonChangedEventHandler(object sender, ColorScanButtonEventArgs e);
    }
}
