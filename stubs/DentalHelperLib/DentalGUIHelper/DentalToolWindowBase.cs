// Stand-in for the CAD host's tool window (DentalGUIHelper.DentalToolWindowBase): a plain window around the given content.
using System.Windows;

namespace DentalGUIHelper
{
    public class DentalToolWindowBase : Window
    {
        public DentalToolWindowBase(Window owner, UIElement content, string title, string positionKey = null)
        {
            Owner = owner;
            Content = content;
            Title = title;
        }

        // The control the window shows.
        public UIElement Control => Content as UIElement;
    }
}
