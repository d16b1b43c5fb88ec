// Stand-in for the CAD host's DentalGUIHelper.RecoloredPresenter: shows content recoloured to the theme.
namespace DentalGUIHelper
{
    public class RecoloredPresenter : System.Windows.Controls.ContentPresenter
    {
    }
}
