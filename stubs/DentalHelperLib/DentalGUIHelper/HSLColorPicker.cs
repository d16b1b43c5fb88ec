// Stand-in for the CAD host's DentalGUIHelper.HSLColorPicker: picks a colour by hue, saturation and lightness.
using System.Windows;
using Color = System.Windows.Media.Color;

namespace DentalGUIHelper
{
    public class HSLColorPicker : System.Windows.Controls.UserControl
    {
        private Color _color;

        public Color Color
        {
            get => _color;
            set
            {
                Color old = _color;
                _color = value;
                if (old != value)
                    ColorChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<Color>(old, value));
            }
        }

        public event RoutedPropertyChangedEventHandler<Color> ColorChanged;
    }
}
