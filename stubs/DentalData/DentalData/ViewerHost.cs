// Stand-in for the CAD host's DentalData.ViewerHost: the host of a secondary scene viewer (no renderer here, so it has no
// scene container until one is set).
namespace DentalData
{
    public class ViewerHost : IDisposable
    {
        public ViewerHost()
        {
        }

        public ViewerHost(bool useD3D)
        {
            IsUsingD3D = useD3D;
        }

        public DentalBaseDotNet.Viewer Scene { get; set; }
        public System.Windows.FrameworkElement SceneContainer { get; set; }
        public bool IsUsingD3D { get; set; }

        // Shows another scene (a null scene only when checkForNullViewer is off).
        public void ChangeScene(DentalBaseDotNet.Viewer scene, bool checkForNullViewer)
        {
            if (checkForNullViewer && scene == null)
                throw new ArgumentNullException(nameof(scene));
            Scene = scene;
        }

        // The renderer's set-up on the window handle is the host's.
        public void InitializeWPFScene(IntPtr windowHandle) { }

        public void Dispose()
        {
            Scene?.Dispose();
            Scene = null;
        }
    }
}
