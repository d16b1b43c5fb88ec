// Stand-in for the CAD host's DentalHelperLib.FalseColorBar, the colour scale shown beside false-colour meshes.
namespace DentalHelperLib
{
    public class FalseColorBar : System.Windows.Controls.UserControl
    {
    }
}
