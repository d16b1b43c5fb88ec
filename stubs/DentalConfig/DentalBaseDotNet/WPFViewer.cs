// Stand-in for the CAD host's WPF viewer control (DentalBaseDotNet.WPFViewer) that shows a scene.
namespace DentalBaseDotNet;

public class WPFViewer : System.Windows.Controls.UserControl
{
}
