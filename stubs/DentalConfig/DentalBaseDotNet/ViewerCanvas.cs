// Stand-in for the CAD host's 2D overlay canvas of a view: holds the drawn circles, each under the tag current when drawn.
using System.Drawing;

namespace DentalBaseDotNet
{
    public class ViewerCanvas
    {
        private int _tag;

        public List<(int Tag, Vec3 Center, Vec3 Normal, float Radius, Color Color, float Width)> Circles { get; } = new();

        public void SetTag(int tag)
        {
            _tag = tag;
        }

        public void AddCircle(Vec3 center, Vec3 normal, float radius, Color color, float width)
        {
            Circles.Add((_tag, center, normal, radius, color, width));
        }

        public void ClearAllWithTag(int tag)
        {
            Circles.RemoveAll(c => c.Tag == tag);
        }
    }
}
