// Stand-in for the CAD host's DentalHelperLib.DentalToolWindowParameters: what a tool window is opened with.
namespace DentalHelperLib
{
    public class DentalToolWindowParameters
    {
        public DentalToolWindowParameters(System.Windows.Controls.UserControl control)
        {
            Control = control;
        }

        public DentalToolWindowParameters(System.Windows.Controls.UserControl control, string title, bool rememberPosition) : this(control)
        {
            Title = title;
            RememberPosition = rememberPosition;
        }

        public DentalToolWindowParameters(System.Windows.Controls.UserControl control, string title, bool rememberPosition,
            bool showTitleBar, System.Windows.Style style, bool disableCloseButton)
        {
            Control = control;
            Title = title;
            RememberPosition = rememberPosition;
            ShowTitleBar = showTitleBar;
            Style = style;
            DisableCloseButton = disableCloseButton;
        }

        public DentalToolWindowParameters(System.Windows.Controls.UserControl control, string title) : this(control)
        {
            Title = title;
        }

        public System.Windows.Controls.UserControl Control { get; }

        public string Title { get; }

        public bool RememberPosition { get; }

        public bool ShowTitleBar { get; }

        public System.Windows.Style Style { get; }

        public bool DisableCloseButton { get; }
    }
}
