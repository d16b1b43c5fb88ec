// Stand-in for the CAD host's DentalBaseDotNet.ViewerCamera: its view mode.
namespace DentalBaseDotNet
{
    public class ViewerCamera
    {
        public enum ViewMode
        {
            Buccal,
            Orthographic
        }

        // The direction the camera looks from (the host moves the camera; nothing is rendered here).
        public ViewMode? CurrentViewMode { get; private set; }

        public void SetViewMode(ViewMode viewMode) => CurrentViewMode = viewMode;

        public ViewMode? GetViewMode() => CurrentViewMode;

        // The plane facing the camera; the host sets it as the camera moves.
        public CPlane PrincipalPlane { get; set; }

        public CPlane GetPrincipalPlane() => PrincipalPlane;
    }
}
