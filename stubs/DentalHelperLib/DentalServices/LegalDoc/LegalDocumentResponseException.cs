// Stand-in for the CAD host's failure of a legal document request (DentalServices.LegalDoc.LegalDocumentResponseException).
namespace DentalServices.LegalDoc
{
    public class LegalDocumentResponseException : Exception
    {
        public LegalDocumentResponseException(DocumentsResponseStatus status) : base("Legal document request failed: " + status)
        {
            Status = status;
        }

        public DocumentsResponseStatus Status { get; }
    }
}
