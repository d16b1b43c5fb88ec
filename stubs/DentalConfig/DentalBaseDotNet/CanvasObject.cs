// Stand-in for the CAD host's DentalBaseDotNet.CanvasObject, a 2D overlay drawn over a viewer: it keeps the balls it is given, under the current tag.
using System.Drawing;

namespace DentalBaseDotNet
{
    public class CanvasObject : ViewerObject
    {
        public CanvasObject(object viewerOrScene) : base(viewerOrScene) { }

        public record Ball(Vec3 Location, Color Color, float RelativeRadius, object Tag);

        public List<Ball> Balls { get; } = new();

        private object currentTag;

        public void SetTag(params object[] tag) => currentTag = string.Join("/", tag);

        public void AddBallWithRelativeRadius(Vec3 location, Color color, float relativeRadius) => Balls.Add(new Ball(location, color, relativeRadius, currentTag));

        public void ClearAllWithTag(params object[] tag)
        {
            var key = string.Join("/", tag);
            Balls.RemoveAll(b => Equals(b.Tag, key));
        }
    }
}
