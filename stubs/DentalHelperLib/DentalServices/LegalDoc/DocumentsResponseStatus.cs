// Stand-in for the CAD host's status of a legal document request (DentalServices.LegalDoc.DocumentsResponseStatus).
namespace DentalServices.LegalDoc
{
    public enum DocumentsResponseStatus
    {
        Success,
        // The same status under the spelling other callers use.
        SUCCESS = Success,
        ServerNotAvailable
    }
}
