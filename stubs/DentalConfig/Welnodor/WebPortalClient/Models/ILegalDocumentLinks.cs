// Stand-in for the web portal client's links to the legal documents of the cloud features (Welnodor.WebPortalClient.Models.ILegalDocumentLinks).
namespace Welnodor.WebPortalClient.Models
{
    public interface ILegalDocumentLinks
    {
        Uri CrownGenerationPrivacyNotice { get; }
        Uri CrownGenerationTermsAndConditions { get; }
        Uri SmilePhotoPrivacyNotice { get; }
        Uri SmilePhotoTermsAndConditions { get; }
    }
}
