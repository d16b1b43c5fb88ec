// Stand-in for the CAD host's DentalBaseDotNet.ViewerObject (an object shown in the 3D viewer).
namespace DentalBaseDotNet
{
    public class ViewerObject
    {
        public string Name { get; set; }

        public bool Visible { get; set; } = true;
    }
}
