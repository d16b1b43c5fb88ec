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

        public struct ColorScanButtonEventArgs
        {
        }

        public delegate void OnColorScanButtonChangedEventHandler(object sender, ColorScanButtonEventArgs e);
    }
}
