// Stand-in for the CAD host's DentalGUIHelper.ValueSliderChangedEventHandler: the handler of ValueSlider.ValueChanged.
using System.Windows;

namespace DentalGUIHelper
{
    public delegate void ValueSliderChangedEventHandler(object sender, RoutedPropertyChangedEventArgs<double?> e);
}
