// Stand-in for the CAD host's DentalHelperLib.TextAttachment: a text placed on a part of the scene (no text meshing here).
using DentalBaseDotNet;

namespace DentalHelperLib
{
    public class TextAttachment
    {
        // How the backplate of the text follows the surface under it.
        public enum SnapMode
        {
            FullSnap,
            FlatSurfaceSnap,
            HalfSnap,
            NoSnap,
        }

        public string Text { get; set; } = string.Empty;

        public bool IsVisible { get; private set; }

        // The text mesh adapted to the part under it; the host builds it.
        public ViewerObject AdaptedMesh { get; set; }

        // Takes the text mesh out of the scene and drops it.
        public void Remove()
        {
            if (AdaptedMesh?.Viewer is DentalData.Scene scene)
                scene.RemoveObject(AdaptedMesh);
            AdaptedMesh?.Dispose();
            AdaptedMesh = null;
        }

                public void SetVisible(bool visible)
        {
            IsVisible = visible;
            if (AdaptedMesh != null)
                AdaptedMesh.Visible = visible;
        }

        // The adapted mesh with its self-intersections removed; the host's mesh kernel does the removal, so the mesh is returned as it is.
        public ViewerObject ComputeSelfIntersectionFreeAdaptedMesh()
        {
            return AdaptedMesh;
        }
    }
}
