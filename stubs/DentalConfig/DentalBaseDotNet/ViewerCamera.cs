// Stand-in for the CAD host's DentalBaseDotNet.ViewerCamera: only its projection mode enum is used.
namespace DentalBaseDotNet
{
    public class ViewerCamera
    {
        public enum ViewMode
        {
        }
    }
}
