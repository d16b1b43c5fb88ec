// Stand-in for the CAD host's DentalGUIHelper.SolverenNotificationDialog: a notification that asks with buttons; nobody answers here
// (ShowDialog gives null, no result).
namespace DentalGUIHelper
{
    public class SolverenNotificationDialog
    {
        public SolverenNotificationDialog(string text, string title, string[] buttonTexts)
        {
            Text = text;
            Title = title;
            ButtonTexts = buttonTexts;
        }

        public string Text { get; }
        public string Title { get; }
        public string[] ButtonTexts { get; }

        // The text of the button chosen.
        public object Result { get; set; }

        public bool? ShowDialog() => null;
    }
}
