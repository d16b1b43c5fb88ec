// Stand-in for the CAD host's DentalData.ModelAttachmentLibrary: the entries of the model attachment library by name.
namespace DentalData;

public class ModelAttachmentLibrary : Dictionary<string, ModelAttachmentLibraryEntry>
{
}
