// Stand-in for the CAD host's DentalConfig.BorderedText: a text with an outline of StrokeThickness (drawn as plain text here).
using System.Windows.Controls;

namespace DentalConfig
{
    public class BorderedText : TextBlock
    {
        public double StrokeThickness { get; set; }
    }
}
