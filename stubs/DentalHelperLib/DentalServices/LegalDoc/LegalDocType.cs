// Stand-in for the CAD host's kinds of legal document (DentalServices.LegalDoc.LegalDocType).
namespace DentalServices.LegalDoc
{
    public enum LegalDocType
    {
        Agreement,
        LEGDOC_SMILE_PHOTO
    }
}
