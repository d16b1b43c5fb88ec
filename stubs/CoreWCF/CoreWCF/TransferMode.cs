// Stand-in for CoreWCF's transfer mode (CoreWCF.TransferMode).
namespace CoreWCF
{
    public enum TransferMode
    {
        Buffered,
        Streamed,
        StreamedRequest,
        StreamedResponse,
    }
}
