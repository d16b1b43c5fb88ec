// Stand-in for the CAD host's DentalBaseDotNet.RangeImageObject: a range image of a scene; renders nothing here.
using DentalData;

namespace DentalBaseDotNet
{
    public class RangeImageObject : ViewerObject
    {
        public RangeImageObject(Scene scene, double viewSizeX, double viewSizeY, int width, int height)
        {
            Scene = scene;
            ViewSizeX = viewSizeX;
            ViewSizeY = viewSizeY;
            Width = width;
            Height = height;
        }

        public Scene Scene { get; }

        public double ViewSizeX { get; }

        public double ViewSizeY { get; }

        public int Width { get; }

        public int Height { get; }

        public void Clear()
        {
        }

        // World point to image coordinates: the view area of ViewSizeX x ViewSizeY centred on the object maps onto Width x Height pixels.
        public Vec3 ToIC(Vec3 p)
        {
            Vec3 local = MatrixFromWorld * p;
            return new Vec3((local.X / ViewSizeX + 0.5) * Width, (local.Y / ViewSizeY + 0.5) * Height, local.Z);
        }
    }
}
