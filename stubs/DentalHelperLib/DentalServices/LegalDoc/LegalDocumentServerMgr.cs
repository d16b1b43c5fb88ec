// Stand-in for the CAD host's client of the legal document server (DentalServices.LegalDoc.LegalDocumentServerMgr). There is
// no legal document server here: every request answers ServerNotAvailable.
namespace DentalServices.LegalDoc
{
    public class LegalDocumentServerMgr : IDisposable
    {
        public enum WebServiceEnvironment
        {
            Production,
            REAL
        }

        public LegalDocumentServerMgr(WebServiceEnvironment environment)
        {
            Environment = environment;
        }

        public WebServiceEnvironment Environment { get; }

        public string LegalDocumentsUrl { get; set; }

        public Task<LegalDocumentResponse> RequestDocumentsFromServer(LegalDocumentRequestParams request, IProgress<string> progress = null)
        {
            return Task.FromResult(new LegalDocumentResponse { Status = DocumentsResponseStatus.ServerNotAvailable });
        }

        public void Dispose()
        {
        }
    }
}
