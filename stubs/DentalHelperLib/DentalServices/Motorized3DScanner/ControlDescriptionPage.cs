// Stand-in for the CAD host's DentalServices.Motorized3DScanner.ControlDescriptionPage: a page showing a description text.
namespace DentalServices.Motorized3DScanner
{
    public class ControlDescriptionPage : IBusyControl
    {
        public ControlDescriptionPage(string displayText)
        {
            Control = new System.Windows.Controls.TextBlock { Text = displayText, TextWrapping = System.Windows.TextWrapping.Wrap };
        }

        public System.Windows.UIElement Control { get; }
    }
}
