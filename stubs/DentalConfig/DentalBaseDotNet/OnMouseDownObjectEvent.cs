// Stand-in for the CAD host's DentalBaseDotNet.OnMouseDownObjectEvent (the handler of a mouse press on a viewer object).
namespace DentalBaseDotNet
{
    public delegate void OnMouseDownObjectEvent(ViewerMouseEventArgs args);
}
