// Stand-in for the CAD host's signature check of executables (DentalConfig.Utils.DynamicFileRetriever): it knows no trusted publisher, so it always refuses.
namespace DentalConfig.Utils
{
    public static class DynamicFileRetriever
    {
        public static bool CheckTrustedExeOrDllCertificateOnFile(string fileName) => false;
    }
}
