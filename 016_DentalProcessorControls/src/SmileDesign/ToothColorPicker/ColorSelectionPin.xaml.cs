using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalProcessorControls.SmileDesign.ToothColorPicker;

/// <summary>
///     Static pin to display a tooth color
/// </summary>
public partial class ColorSelectionPin : UserControl
{
    /// <summary>
    /// Variable to set the color of the static color pin
    /// </summary>
    public Color Color
    {
        get => (Color)GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }

    /// <summary>
    /// Dependency property to set the color of the static color pin
    /// </summary>
    public static readonly DependencyProperty ColorProperty =
        DependencyProperty.Register(nameof(Color), typeof(Color), typeof(ColorSelectionPin),
            new PropertyMetadata(OnSetColorChanged));

    public ColorSelectionPin()
    {
        InitializeComponent();
    }

    /// <summary>
    /// WPF calls this for every change of Color, including from bindings and styles, so the fill
    /// follows them.
    /// </summary>
    private static void OnSetColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ColorSelectionPin colorSelectionPin &&
            e.NewValue is Color color)
        {
            // Until Color is first set, the fill stays Transparent from the XAML, since no
            // callback runs for the unset default.
            colorSelectionPin.CircleSelectedColor.Fill = new SolidColorBrush(color);
        }
    }
}
