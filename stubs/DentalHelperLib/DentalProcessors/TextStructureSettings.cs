// Stand-in for the CAD host's DentalProcessors.TextStructureSettings: a text label structure.
namespace DentalProcessors
{
    public class TextStructureSettings : StructureSettings
    {
        public TextStructureSettings()
            : base(ObjectType.TextLabel)
        {
        }

        public string Text { get; set; } = string.Empty;
    }
}
