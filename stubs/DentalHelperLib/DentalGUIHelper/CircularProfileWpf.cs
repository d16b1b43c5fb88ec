// Stand-in for the CAD host's DentalGUIHelper.CircularProfileWpf: a checkable button showing a connector cross-section.

namespace DentalGUIHelper
{
    public class CircularProfileWpf : System.Windows.Controls.RadioButton
    {
    }
}
