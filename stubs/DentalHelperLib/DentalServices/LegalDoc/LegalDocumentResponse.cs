// Stand-in for the CAD host's answer of the legal document server (DentalServices.LegalDoc.LegalDocumentResponse).
namespace DentalServices.LegalDoc
{
    public class LegalDocumentResponse
    {
        public class LegalDoc
        {
            public string Content { get; set; }
        }

        public string URLOfRequest { get; set; }

        public Exception Exception { get; set; }

        public DocumentsResponseStatus Status { get; set; }

        public List<LegalDoc> LegalDocs { get; set; } = new List<LegalDoc>();
    }
}
