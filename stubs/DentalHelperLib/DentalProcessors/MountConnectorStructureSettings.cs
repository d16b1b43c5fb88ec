// Stand-in for the CAD host's DentalProcessors.MountConnectorStructureSettings: a connector structure between two mounts.
using DentalData;

namespace DentalProcessors
{
    public class MountConnectorStructureSettings : StructureSettings
    {
        public MountConnectorStructureSettings(ToothPart mount01, ToothPart mount02, bool isLongDistanceConnector)
            : base(ObjectType.Connector)
        {
            Mount01 = mount01;
            Mount02 = mount02;
            IsLongDistanceConnector = isLongDistanceConnector;
        }

        public ToothPart Mount01 { get; }

        public ToothPart Mount02 { get; }

        public bool IsLongDistanceConnector { get; }

        public void SelectConnectedMounts()
        {
            Mount01.IsSelected = true;
            Mount02.IsSelected = true;
        }

        public void DeselectConnectedMounts()
        {
            Mount01.IsSelected = false;
            Mount02.IsSelected = false;
        }
    }
}
