// Stand-in for the CAD host's DentalConfig.Utils.FileUtils.CacheInvalidException.
namespace DentalConfig.Utils.FileUtils;

public class CacheInvalidException : Exception
{
    public CacheInvalidException(string message, object validConfig = null) : base(message) => ValidConfig = validConfig;

    /// <summary>The configuration that is valid for the current cache, if any.</summary>
    public object ValidConfig { get; }
}
