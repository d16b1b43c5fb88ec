// Stand-in for the CAD host's DentalBaseDotNet.ViewerCamera: its view mode.
namespace DentalBaseDotNet
{
    public class ViewerCamera
    {
        public enum ViewMode
        {
            Buccal,
            Orthographic,
            Default,
            Free,
            Perspective,
            perspectiveImageViewer,
            // The same mode under the spelling other callers use.
            PerspectiveImageViewer = perspectiveImageViewer
        }

        // The direction the camera looks from (the host moves the camera; nothing is rendered here).
        public ViewMode? CurrentViewMode { get; private set; }

        public void SetViewMode(ViewMode viewMode) => CurrentViewMode = viewMode;

        public ViewMode GetViewMode() => CurrentViewMode ?? ViewMode.Default;

        // The plane the camera looks at (set by the host's renderer from the camera's axes).
        public CPlane PrincipalPlane { get; set; }

        public CPlane GetPrincipalPlane() => PrincipalPlane;
    }
}
