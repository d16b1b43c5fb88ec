// Stand-in for the CAD host's DentalProcessors.ModelAttachment: an attachment placed on a model, its parameter values and its viewer objects.
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors;

public class ModelAttachment
{
    // One viewer object the attachment is made of.
    public class Component
    {
        public ViewerObject Object { get; set; }
    }

    public ModelAttachmentLibraryEntry LibraryEntry { get; set; }

    public List<Component> Components { get; } = new List<Component>();

    // The attachment placed on the opposing jaw together with this one, if any.
    public ModelAttachment Peer { get; set; }

    public bool Selected { get; set; }

    // The parameter values by parameter id.
    public Dictionary<string, double> Params { get; } = new Dictionary<string, double>();

    public void SetParameter(string id, double value)
    {
        Params[id] = value;
    }
}
