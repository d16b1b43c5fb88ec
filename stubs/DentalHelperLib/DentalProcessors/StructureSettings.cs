// Stand-in for the CAD host's DentalProcessors.StructureSettings: the settings of a structure added to or cut from a surgical guide.
namespace DentalProcessors
{
    public class StructureSettings
    {
        public enum ObjectType
        {
            Cylinder,
            Box,
            Window,
            Connector,
            TextLabel,
        }

        public StructureSettings(ObjectType type)
        {
            Type = type;
        }

        public ObjectType Type { get; }

        public bool IsConnector => Type == ObjectType.Connector;

        public bool IsTextLabel => Type == ObjectType.TextLabel;

        public double Thickness { get; set; }

        public double Size { get; set; }
    }
}
