// Stand-in for the CAD host's DentalData.ImplantConfig: the library entry selected for an implant position.
using DentalBaseDotNet;
using DentalData.LibraryServices;

namespace DentalData;

public class ImplantConfig
{
    public ImplantLibraryEntry SelectedLibraryEntry { get; set; }
    public string DisplayInformationDescriptorForSelected { get; set; }
    public string DisplayInformationDescriptorForSelectedWithoutKeywords { get; set; }
    public string CAMDescriptorForSelected { get; set; }
    public List<string> SelectedImplantConnectionIDs { get; set; } = new();
    public List<string> InfoSignatures { get; set; } = new();
    public bool UseAnyWay { get; set; }
    public bool IsSigned { get; set; }
    public Vec3 SelectedAxisOcclusal { get; set; }
    public Vec3 SelectedAxisAsymmetric { get; set; }
    public ToothPartType? PreviewToothPartType { get; set; }
    public Dictionary<ToothPartType, string> MeshFileNames { get; } = new();

    public string GetFilenameOfTheMeshUsedFor(ToothPartType type) => MeshFileNames.TryGetValue(type, out var f) ? f : null;

    public bool ConfigurationEquals(ImplantConfig other, bool validateVersion)
        => other != null && SelectedLibraryEntry?.Keyword == other.SelectedLibraryEntry?.Keyword
           && (!validateVersion || SelectedLibraryEntry?.Version == other.SelectedLibraryEntry?.Version);
}
