// Stand-in for the CAD host's DentalData.ModelImplantLibrary, the lab analogs (model implants) by implant CAM descriptor and model type.
namespace DentalData;

public class ModelImplantLibrary
{
    public static ModelImplantLibrary SingleInstance { get; } = new();

    // Lab analog keywords registered for an implant CAM descriptor and a model type keyword.
    public Dictionary<(string CAMDescriptor, string ModelTypeKeyword), List<string>> Entries { get; } = new();

    public List<string> FindCompatibleEntries(string camDescriptor, string modelTypeKeyword)
        => Entries.TryGetValue((camDescriptor, modelTypeKeyword), out var entries) ? entries : new List<string>();
}
