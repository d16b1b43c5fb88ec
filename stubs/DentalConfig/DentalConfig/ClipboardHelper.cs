// Stand-in for the CAD host's clipboard helper (DentalConfig.ClipboardHelper).
namespace DentalConfig
{
    public static class ClipboardHelper
    {
        public static bool SetClipboardData(string text, bool copy)
        {
            System.Windows.Clipboard.SetDataObject(text, copy);
            return true;
        }

        public static bool SetClipboardText(string text, bool copy = true) => SetClipboardData(text, copy);
    }
}
