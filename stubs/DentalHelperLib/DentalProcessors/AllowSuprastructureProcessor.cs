// Stand-in for the CAD host's DentalProcessors.AllowSuprastructureProcessor: allows a suprastructure on the merged parts of teeth.
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class AllowSuprastructureProcessor : IProcessor
    {
        // The parts PrepareAction allowed the suprastructure for.
        public List<ToothPart> m_AllowedForTheseParts { get; set; }

        // Whether every applicable tooth takes an endo suprastructure; the host's implant types are not known here.
        public bool AreAllApplicableEndos() => false;

        // Takes back an allowance given before; the host's part flags are absent, nothing is changed here.
        public static void UndoAllowedForTheseParts(List<ToothPart> parts)
        {
        }
    }
}
