// Stand-in for the CAD host's WPFToothSelectionControlv2.ToothClickedEventHandler.
namespace WPFToothSelectionControlv2
{
    public delegate void ToothClickedEventHandler(ToothEventArgs e);
}
