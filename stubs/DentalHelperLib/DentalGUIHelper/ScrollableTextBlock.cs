// Stand-in for the host's text block that scrolls text too long for its width; here a plain TextBlock.
using System.Windows.Controls;

namespace DentalGUIHelper
{
    public class ScrollableTextBlock : TextBlock
    {
    }
}
