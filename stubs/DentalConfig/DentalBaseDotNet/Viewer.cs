// Stand-in for the CAD host's 3D viewer (DentalBaseDotNet.Viewer); nothing is drawn here.
namespace DentalBaseDotNet
{
    public class Viewer
    {
        public void EnforceDrawNow()
        {
        }
    }
}
