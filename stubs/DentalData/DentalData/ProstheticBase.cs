// Stand-in for the CAD host's DentalData.ProstheticBase: the base part of a total prosthesis.
namespace DentalData
{
    public class ProstheticBase : ToothPart
    {
        // A smart base is one the host rebuilds from its source tissue.
        public bool IsSmart => this is SmartProstheticBase;
    }
}
