using DentalBaseDotNet;
using DentalData;

namespace DentalProcessorControls.SmileDesign.Models
{
    /// <summary>
    /// Keeps the camera of the smile design's scene in step with the photo: the perspective image
    /// viewer mode looks at the photo from the camera distance the photo was taken at, the
    /// orthographic mode looks straight along the view. A distance of 0 means no perspective is set up.
    /// </summary>
    public class FovSyncTool
    {
        private readonly SmileDesignModel _model;

        public FovSyncTool(SmileDesignModel model)
        {
            _model = model;
        }

        /// <summary>
        /// The distance of the camera in front of the photo in the perspective image viewer mode: the jaw's field of view
        /// settings (read with the treatment images); 0 without them.
        /// </summary>
        public double DistanceToCamera => _model.Jaw?.smileDesignSettings?.fovSettings?.DistanceToCamera ?? 0;

        public bool IsPerspectiveImageViewerModeEnabled { get; private set; }

        /// <summary>
        /// Switches the scene's camera between the perspective image viewer and the orthographic
        /// view; triggeredByUI tells a user's switch from the wizard's own.
        /// </summary>
        public void SetPerspectiveImageViewerMode(bool enabled, bool triggeredByUI = false)
        {
            IsPerspectiveImageViewerModeEnabled = enabled;
            _model.Scene?.Camera.SetViewMode(enabled ? ViewerCamera.ViewMode.perspectiveImageViewer : ViewerCamera.ViewMode.Orthographic);
        }

        public void SetPerspectiveMode(bool enabled)
        {
            _model.Scene?.Camera.SetViewMode(enabled ? ViewerCamera.ViewMode.Perspective : ViewerCamera.ViewMode.Orthographic);
        }

        /// <summary>
        /// The depth of the point along the view direction.
        /// </summary>
        public double CalculateDepthFocalPoint(Vec3 vector, Vec3 viewDirection) => vector.Dot(viewDirection);

        /// <summary>
        /// The camera position of the perspective image viewer: in front of the photo's centre (towards
        /// the viewer), at the camera distance.
        /// </summary>
        public Vec3 GetCameraPositionPerspectiveImageViewer(SmileDesignModel m)
        {
            ToothPart image = (ToothPart)m.SmileImage ?? m.RetractedImage;
            Vec3 center = image != null ? image.MatrixToWorld * image.BoundingBoxLocal.Center : Vec3.Zero;
            return center + m.Scene.ViewAxisZ * DistanceToCamera;
        }
    }
}
