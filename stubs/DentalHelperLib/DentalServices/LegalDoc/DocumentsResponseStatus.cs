// Stand-in for the CAD host's status of a legal document request (DentalServices.LegalDoc.DocumentsResponseStatus).
namespace DentalServices.LegalDoc
{
    public enum DocumentsResponseStatus
    {
        Success,
        ServerNotAvailable
    }
}
