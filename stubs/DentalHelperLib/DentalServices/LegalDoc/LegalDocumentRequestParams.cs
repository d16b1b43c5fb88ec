// Stand-in for the CAD host's request to the legal document server (DentalServices.LegalDoc.LegalDocumentRequestParams).
namespace DentalServices.LegalDoc
{
    public class LegalDocumentRequestParams
    {
        public LegalDocumentRequestParams(object config)
        {
            ApplicationSettings = config;
        }

        public object ApplicationSettings { get; }

        public string Product { get; set; }

        public string ProductVersionString { get; set; }

        public List<LegalDocType> RequestedDocuments { get; set; } = new List<LegalDocType>();
    }
}
