// Stand-in for the CAD host's DentalBaseDotNet.ViewDefinition: a viewer's camera placement (matrix, center, size, zoom, perspective).
namespace DentalBaseDotNet
{
    public class ViewDefinition
    {
        public Matrix4 ViewMatrix { get; set; }

        public Vec3 ViewCenter { get; set; }

        public double ViewWidth { get; set; }

        public double ViewHeight { get; set; }

        public double ZoomFactor { get; set; }

        public string Name { get; set; }

        public string NameBeforeTranslation { get; set; }

        public int Number { get; set; }

        public int? TypeId { get; set; }

        public PerspectiveProjectionSettings PerspectiveSettings { get; set; }

        public class PerspectiveProjectionSettings
        {
            public ViewerCamera.ViewMode ViewMode { get; set; }

            public double HorizontalFov { get; set; }

            public Vec3 ViewFrustumOffset { get; set; }
        }
    }
}
