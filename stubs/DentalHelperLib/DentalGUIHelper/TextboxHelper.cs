// Stand-in for the CAD host's DentalGUIHelper.TextboxHelper: the frame label attached to an input control.
using System.Windows;

namespace DentalGUIHelper
{
    public static class TextboxHelper
    {
        public static readonly DependencyProperty FrameLabelProperty =
            DependencyProperty.RegisterAttached("FrameLabel", typeof(string), typeof(TextboxHelper), new PropertyMetadata(null));
    }
}
