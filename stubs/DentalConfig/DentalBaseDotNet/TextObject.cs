// Stand-in for the CAD host's DentalBaseDotNet.TextObject, a marker object of a viewer: a text label at a location (nothing is drawn).
namespace DentalBaseDotNet
{
    public class TextObject : ViewerObject
    {
        public TextObject(object viewerOrScene) : base(viewerOrScene) { }

        public TextObject(Viewer viewer, string text, double fontSize) : base(viewer)
        {
            Text = text;
            FontSize = fontSize;
        }

        public string Text { get; set; }

        // Where the text sits vertically relative to its location (0 top, 0.5 centre, 1 bottom).
        public double VerticalAlignment { get; set; }

        public double FontSize { get; set; }

        public System.Drawing.Color ColorAmbient { get; set; }

        public double ColorShininess { get; set; }

        public bool DrawInOverlay { get; set; }

        public bool CastShadow { get; set; }

        public new Vec3 Location
        {
            get => base.Location;
            set => MatrixToWorld = Matrix4.Translation(value);
        }
    }
}
