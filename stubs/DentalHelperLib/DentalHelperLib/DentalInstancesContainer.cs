// Stand-in for the CAD host's DentalHelperLib.DentalInstancesContainer: the host's running instances (none unless set).
namespace DentalHelperLib
{
    public class DentalInstancesContainer
    {
        public static DentalInstancesContainer Instance { get; set; }

        public IDentalGUIHelper DentalGUIHelper { get; set; }
    }
}
