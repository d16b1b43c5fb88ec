// Stand-in for the CAD host's DentalData.ModelAttachmentLibraryEntry: one entry of the model attachment library.
namespace DentalData;

public class ModelAttachmentLibraryEntry
{
    public enum JawType
    {
        Upper,
        Lower,
    }

    // Where an attachment of the entry is placed.
    public class PlacementInfo
    {
        public JawType Jaw { get; set; }
    }

    // One operation parameter of the entry.
    public class Parameter
    {
        public enum ScopeType
        {
            GlobalAttachedInstance,
            GlobalOpposingInstance,
            GlobalAllInstances,
        }

        public string Id { get; set; }

        public string TranslatedName { get; set; }

        public string Unit { get; set; }

        public ScopeType Scope { get; set; }

        public ConstructionParam ConstructionParam { get; set; }

        public double Min { get; set; }

        public double Max { get; set; }

        public double Default { get; set; }

        public int Decimals { get; set; }
    }

    public string GroupName { get; set; }

    public PlacementInfo Placement { get; } = new PlacementInfo();

    public List<Parameter> Parameters { get; } = new List<Parameter>();
}
