// Stand-in for the CAD host's DentalNesting.MachineMaterialHolderConfiguration: one holder configuration of a milling machine.
namespace DentalNesting
{
    public class MachineMaterialHolderConfiguration
    {
        public string HolderConfigurationName { get; set; }

        // A holder for premilled abutment blanks.
        public bool IsPremillAbutment { get; set; }
    }
}
