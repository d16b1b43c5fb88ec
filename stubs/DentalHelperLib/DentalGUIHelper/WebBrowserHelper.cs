// Stand-in for the CAD host's DentalGUIHelper.WebBrowserHelper (links in texts).
using System.Windows.Documents;

namespace DentalGUIHelper
{
    public static class WebBrowserHelper
    {
        // Adds the text before the placeholder and, in its place, a link (plain text without a URL) to inlines; returns
        // the rest of the text. Without the placeholder the text is returned unchanged.
        public static string AddTextBeforeAndHyperlink(string text, string placeholder, string linkText, string url, List<Inline> inlines)
        {
            int index = text.IndexOf(placeholder, StringComparison.Ordinal);
            if (index < 0)
                return text;
            inlines.Add(new Run(text.Substring(0, index)));
            if (string.IsNullOrEmpty(url))
                inlines.Add(new Run(linkText));
            else
                inlines.Add(new Hyperlink(new Run(linkText)) { NavigateUri = new Uri(url) });
            return text.Substring(index + placeholder.Length);
        }
    }
}
