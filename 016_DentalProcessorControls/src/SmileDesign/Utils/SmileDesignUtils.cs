using DentalData.Utils;
using Welnodor.WebPortalClient;

namespace DentalProcessorControls.SmileDesign.Utils
{
    public static class SmileDesignUtils
    {
        /// <summary>The web portal's smile design privacy notice in the user's language; null when the portal gives none.</summary>
        public static string GetLegalDocumentPrivacyNoticeLink() => LanguageLink(WebPortalService.Current?.GetLegalDocumentLinks()?.SmilePhotoPrivacyNotice);

        /// <summary>The web portal's smile design terms and conditions in the user's language; null when the portal gives none.</summary>
        public static string GetLegalDocumentTermsAndConditionsLink() => LanguageLink(WebPortalService.Current?.GetLegalDocumentLinks()?.SmilePhotoTermsAndConditions);

        private static string LanguageLink(Uri link) => link == null ? null : UriHelper.CreateLanguageUri(link.ToString());
    }
}
