// Stand-in for the CAD host's reported error of the legal document client (DentalServices.LegalDoc.LegalDocumentClientException).
namespace DentalServices.LegalDoc
{
    public class LegalDocumentClientException : Exception
    {
        public LegalDocumentClientException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
