// Stand-in for the CAD host's URI helpers (DentalData.Utils.UriHelper).
using System.Globalization;

namespace DentalData.Utils
{
    public static class UriHelper
    {
        // The link with the user's interface language as its lang parameter.
        public static string CreateLanguageUri(string uri)
        {
            return uri + (uri.Contains('?') ? "&" : "?") + "lang=" + CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }
    }
}
