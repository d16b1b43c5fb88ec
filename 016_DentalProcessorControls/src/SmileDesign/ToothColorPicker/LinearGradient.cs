using System.Windows.Controls;
using System.Windows.Media;

namespace DentalProcessorControls.SmileDesign.ToothColorPicker
{
    /// <summary>
    /// A gradient through the given colours, evenly spaced, running horizontally or vertically.
    /// </summary>
    public class LinearGradient
    {
        public LinearGradient(Orientation orientation, Color[] colors)
        {
            Orientation = orientation;
            Colors = colors;
        }

        public Orientation Orientation { get; }

        public Color[] Colors { get; }
    }
}
