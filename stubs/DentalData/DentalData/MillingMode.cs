// Stand-in for the CAD host's DentalData.MillingMode: how a base is made (stored as a construction parameter).
namespace DentalData
{
    public enum MillingMode
    {
        MillingMachine = 1,
        Blockout = 2
    }
}
