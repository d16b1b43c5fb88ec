// Stand-in for the CAD host's DentalGUIHelper.ColorPickerWindow (a dialog that picks a colour and reports each change).
namespace DentalGUIHelper
{
    public class ColorPickerWindow : System.Windows.Window
    {
        private System.Windows.Media.Color color;

        public event Action<System.Windows.Media.Color> OnColorChanged;

        public System.Windows.Media.Color Color
        {
            get => color;
            set
            {
                color = value;
                OnColorChanged?.Invoke(value);
            }
        }
    }
}
