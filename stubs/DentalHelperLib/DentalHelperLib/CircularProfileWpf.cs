// Stand-in for the CAD host's CircularProfileWpf: a checkable button showing a connector cross-section (not drawn here).
namespace DentalHelperLib
{
    public class CircularProfileWpf : System.Windows.Controls.RadioButton
    {
        public double Circularity { get; set; }
        public double Ellipticity { get; set; }
        public double ExcentricX { get; set; }
        public double ExcentricY { get; set; }
        public bool FillProfile { get; set; }
    }
}
