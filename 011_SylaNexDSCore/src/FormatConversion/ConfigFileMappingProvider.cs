using System.IO;
using DentalConfig;
using DentalConfig.Utils;

namespace SylaNex.DSCore.FormatConversion;

/// <summary>
/// The default mapping provider that uses alternative welnodor value mapping configuration files.
/// </summary>
public class ConfigFileMappingProvider : IFormatConversionMappingProvider
{
    /// <summary>
    /// Resolved once per process from ConfigDir. Each GetMapping call re-reads and deserializes the
    /// file.
    /// </summary>
    private static readonly string _mappingPath = Path.Join(Config.ApplicationSettings.ConfigDir, "ScanImport06.config");

    public OpResult<ImportMappings> GetMapping()
    {
        return XmlHelper.DeserializeFromXml<ImportMappings>(_mappingPath);
    }
}
