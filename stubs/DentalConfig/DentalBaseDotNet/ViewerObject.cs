// Stand-in for the CAD host's DentalBaseDotNet.ViewerObject (an object shown in the 3D viewer).
namespace DentalBaseDotNet
{
    public class ViewerObject
    {
        public string Name { get; set; }

        public bool Visible { get; set; } = true;

        public OBox3 BoundingBoxO { get; set; }

        public System.Drawing.Color ColorDiffuse { get; set; }

        public event ViewerMouseEventHandler OnMouseUpObject;

        private readonly Dictionary<Type, int> _processorsUsedCount = new Dictionary<Type, int>();

        public void SetProcessorsUsedCount(Type processorType, int count)
        {
            _processorsUsedCount[processorType] = count;
        }
    }
}
