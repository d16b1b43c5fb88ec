// Stand-in for the CAD host's DentalData.ModelAttachmentLibraryEntry: one entry of the model attachment library.
namespace DentalData;

public class ModelAttachmentLibraryEntry
{
    // One operation parameter of the entry.
    public class Parameter
    {
        public enum ScopeType
        {
            GlobalAttachedInstance,
            GlobalOpposingInstance,
            GlobalAllInstances,
        }
    }
}
