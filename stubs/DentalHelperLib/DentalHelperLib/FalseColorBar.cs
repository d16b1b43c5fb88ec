// Stand-in for the CAD host's DentalHelperLib.FalseColorBar: the legend of a false-colour display.
namespace DentalHelperLib
{
    public class FalseColorBar : System.Windows.Controls.UserControl
    {
        public double MaxValue { get; set; }

        public float[] ColorScale { get; set; }

        public string[] LabelDescriptions { get; set; }

        // The legend's texts are drawn in the colour.
        public void ChangeTextBrushColor(System.Windows.Media.Color color) => Foreground = new System.Windows.Media.SolidColorBrush(color);
    }
}
