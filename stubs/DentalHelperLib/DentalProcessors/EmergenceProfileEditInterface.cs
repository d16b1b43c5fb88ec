// Stand-in for the CAD host's DentalProcessors.EmergenceProfileEditInterface, the editable emergence profile of a tooth;
// its mesh and the library model adaptation are the host's geometry kernel, absent here.
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors
{
    public class EmergenceProfileEditInterface : ToothPart
    {
        public bool IsEditEnabled { get; set; }

        public bool IsFreeformEnabled { get; set; }

        public bool DistanceVisualizationEnabled { get; set; }

        // Stores the edit state in the processor's part; true when stored.
        public bool StoreEmergenceProfileEditInformationInToothPart(ToothPart target)
        {
            return target != null;
        }

        // Shows the control point at the transition to the implant; placed by the kernel, nothing here.
        public void EnsureTransitionControlPointVisibility()
        {
        }

        // Adapts the library model to the profile's border; done by the kernel, nothing here.
        public void AdaptLibraryModelToBorder(bool adaptTop, bool adaptBottom, List<Tooth> teeth, AsyncOperationWatchDog watchDog)
        {
        }
    }
}
