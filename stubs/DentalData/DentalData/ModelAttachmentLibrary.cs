// Stand-in for the CAD host's DentalData.ModelAttachmentLibrary: the library of model attachments.
namespace DentalData;

public class ModelAttachmentLibrary
{
}
