// Stand-in for the CAD host's handler of viewer object mouse events.
namespace DentalBaseDotNet
{
    public delegate void ViewerMouseEventHandler(ViewerMouseEventArgs args);
}
