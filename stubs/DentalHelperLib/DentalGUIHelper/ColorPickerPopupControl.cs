// Stand-in for the CAD host's colour picker popup (DentalGUIHelper.ColorPickerPopupControl): closing the popup commits CurrentColor.
using System.Windows.Controls.Primitives;
using Color = System.Windows.Media.Color;

namespace DentalGUIHelper
{
    public class ColorPickerPopupControl : Popup
    {
        public delegate void ColorChangedEventHandler(Color c);

        public event ColorChangedEventHandler OnPreviewColorChanged;

        public event Action<object, Color> OnColorChanged;

        public ColorPickerPopupControl(Color currentColor, List<Color> builtinPresets)
        {
            CurrentColor = currentColor;
            BuiltinPresets = builtinPresets;
            Closed += (s, e) => OnColorChanged?.Invoke(this, CurrentColor);
        }

        public Color CurrentColor { get; set; }

        public List<Color> BuiltinPresets { get; }

        public bool ApplyColor { get; set; } = true;
    }
}
