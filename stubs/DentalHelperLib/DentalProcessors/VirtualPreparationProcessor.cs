// Stand-in for the CAD host's DentalProcessors.VirtualPreparationProcessor: the virtual preparation of teeth.
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors
{
    public class VirtualPreparationProcessor : DentalHelperLib.IProcessor
    {
        // Creates or updates the pulp protection zones of the teeth; the meshes are the host's geometry kernel, so none.
        public static void CreateOrUpdateGenerateVirtualPulpaProtectionZone(IEnumerable<Tooth> teeth, bool update, AsyncOperationWatchDog watchDog)
        {
        }
    }
}
