// Stand-in for the CAD host's licence dongle (WPFToothSelectionControlv2.Dongle): no dongle is present, so it has no serial.
namespace WPFToothSelectionControlv2
{
    public class Dongle
    {
        public string ExtendedSerialHex { get; }
    }
}
