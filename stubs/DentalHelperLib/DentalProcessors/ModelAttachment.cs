// Stand-in for the CAD host's DentalProcessors.ModelAttachment: an attachment placed on a model.
namespace DentalProcessors;

public class ModelAttachment
{
}
