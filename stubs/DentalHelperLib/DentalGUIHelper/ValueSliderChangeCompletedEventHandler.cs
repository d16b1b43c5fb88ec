// Stand-in for the CAD host's DentalGUIHelper.ValueSliderChangeCompletedEventHandler: raised when a slider's value change is completed.
namespace DentalGUIHelper
{
    public delegate void ValueSliderChangeCompletedEventHandler(object sender, System.Windows.RoutedEventArgs e);
}
