// Stand-in for the CAD host's DentalData.ModelTypeLibrary, the model types the model builder knows, by keyword.
namespace DentalData;

public class ModelTypeLibrary : Dictionary<string, ModelType>
{
    public static ModelTypeLibrary SingleInstance { get; } = new();
}
