// Stand-in for the CAD host's DentalGUIHelper.ColorPickerWindow: a dialog choosing a colour; each change of Color is reported.
namespace DentalGUIHelper
{
    public class ColorPickerWindow : System.Windows.Window
    {
        private System.Windows.Media.Color _color;

        public event Action<System.Windows.Media.Color> OnColorChanged;

        public System.Windows.Media.Color Color
        {
            get { return _color; }
            set
            {
                _color = value;
                OnColorChanged?.Invoke(value);
            }
        }
    }
}
