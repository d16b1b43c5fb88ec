// Stand-in for the CAD host's DentalHelperLib.DentalToolWindowParameters: what a tool window is opened with.
namespace DentalHelperLib
{
    public class DentalToolWindowParameters
    {
        public DentalToolWindowParameters(System.Windows.Controls.UserControl control)
        {
            Control = control;
        }

        public DentalToolWindowParameters(System.Windows.Controls.UserControl control, string title, bool modal)
        {
            Control = control;
            Title = title;
            Modal = modal;
        }

        public System.Windows.Controls.UserControl Control { get; }
        public string Title { get; }
        public bool Modal { get; }
    }
}
