// Stand-in for the CAD host's DentalGUIHelper.WindowContent: whether a window's content may scroll.
using System.Windows;

namespace DentalGUIHelper
{
    public static class WindowContent
    {
        public static readonly DependencyProperty CanWindowContentScrollProperty =
            DependencyProperty.RegisterAttached("CanWindowContentScroll", typeof(bool), typeof(WindowContent), new PropertyMetadata(false));

        public static void SetCanWindowContentScroll(DependencyObject element, bool value) => element.SetValue(CanWindowContentScrollProperty, value);
    }
}
