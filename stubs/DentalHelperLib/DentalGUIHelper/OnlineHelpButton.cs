// Stand-in for the CAD host's DentalGUIHelper.OnlineHelpButton: opens the online help page of its keyword.
namespace DentalGUIHelper
{
    public class OnlineHelpButton : System.Windows.Controls.Button
    {
        public string Keyword { get; set; }

        // Opening a browser page is the host's; nothing is opened here.
        public static void OpenHelpForURLTranslation(string url)
        {
        }
    }
}
