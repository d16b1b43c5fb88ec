// Stand-in for the CAD host's DentalHelperLib.ControlHostClosedHandler: told when a control host closes.
namespace DentalHelperLib
{
    public delegate void ControlHostClosedHandler(object sender, EventArgs e);
}
