// Stand-in for the CAD host's DentalGUIHelper.InTextUrlReplacer: turns the URLs of a text into hyperlinks.
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;

namespace DentalGUIHelper
{
    public static class InTextUrlReplacer
    {
        public static IEnumerable<Inline> GenerateClickableTextBlockContent(string text, RoutedEventHandler onClick, bool openInBrowser)
        {
            var inlines = new List<Inline>();
            int start = 0;
            foreach (Match match in Regex.Matches(text ?? string.Empty, @"https?://\S+"))
            {
                if (match.Index > start)
                    inlines.Add(new Run(text.Substring(start, match.Index - start)));
                var link = new Hyperlink(new Run(match.Value)) { NavigateUri = new Uri(match.Value) };
                link.Click += onClick;
                inlines.Add(link);
                start = match.Index + match.Length;
            }
            if (start < (text ?? string.Empty).Length)
                inlines.Add(new Run(text.Substring(start)));
            return inlines;
        }
    }
}
