// Stand-in for the CAD host's DentalData.FileUtils (library file cache helpers).
namespace DentalData;

public static class FileUtils
{
    // Thrown when a library's cached files are no longer valid.
    public class CacheInvalidException : Exception
    {
        // The config that is still valid for this software, if any.
        public ImplantConfig ValidConfig { get; set; }
    }
}
