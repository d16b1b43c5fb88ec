// Stand-in for the CAD host's DentalServices.Motorized3DScanner.IBusyControl: a page shown while the host is busy.
namespace DentalServices.Motorized3DScanner
{
    public interface IBusyControl
    {
        System.Windows.UIElement Control { get; }
    }
}
