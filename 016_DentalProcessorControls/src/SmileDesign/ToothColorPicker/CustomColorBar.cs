using System.Windows.Media;

namespace DentalProcessorControls.SmileDesign.ToothColorPicker
{
    /// <summary>
    /// One entry of the tooth colour bar list: its base and highlight colours and whether its sliders move together.
    /// </summary>
    public class CustomColorBar
    {
        public Color[] BaseColors { get; set; }

        public Color[] HighlightColors { get; set; }

        public bool AreSlidersLocked { get; set; }
    }
}
