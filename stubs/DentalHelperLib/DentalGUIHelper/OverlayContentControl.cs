// Stand-in for the CAD host's DentalGUIHelper.OverlayContentControl: a content control that shows an overlay above its content.
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper
{
    public class OverlayContentControl : ContentControl
    {
        public UIElement Overlay { get; set; }
    }
}
