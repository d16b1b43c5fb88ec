// Stand-in for the CAD host's DentalGUIHelper.AutoSizingTextBlock, a text block that shrinks its font to fit.
namespace DentalGUIHelper
{
    public class AutoSizingTextBlock : System.Windows.Controls.TextBlock
    {
    }
}
