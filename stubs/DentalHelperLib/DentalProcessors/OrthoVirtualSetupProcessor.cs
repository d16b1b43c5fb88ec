// Stand-in for the CAD host's DentalProcessors.OrthoVirtualSetupProcessor: the ortho virtual tooth setup (intermediate
// steps of tooth movements) on the jaw; the tooth movement kernel and the ortho cloud backend are the host's.
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class OrthoVirtualSetupProcessor : IProcessor
    {
        public override string ControlTypeName => "DentalProcessorControls.Ortho.OrthoVirtualSetupProcessorControl";

        // Creates the restorative models of the ortho plan (by the part each was copied from); the models are the
        // host's geometry, so none.
        public static Dictionary<ToothPart, ToothPart> CreateOrthoPlanRestorativeToothModels(List<Tooth> teeth, bool createRotatedBackup, bool autoFinalize,
            bool blending, bool statusChangeNotHandledithin, AsyncOperationWatchDog watchDog) => null;

        // How far the tooth moved from its initial place; the movement kernel is the host's, so none.
        public static ToothDisplacement GetToothDisplacement(Tooth tooth) => ToothDisplacement.Default;

        // Whether the user may move the teeth by hand; null when the processor leaves it open.
        public bool? GetAllowManualToothMovementByUser(List<Tooth> teeth) => null;

        // Fits the gingiva of the model to the moved segmented teeth; the gingiva mesh is the host's.
        public void UpdateGingiva(List<ToothPart> segmentedTeeth, ToothPart model)
        {
        }

        // Sends the restorative parts to the ortho backend (the virtual setup's submit names its requests after it).
        public void SubmitRestoratives()
        {
        }
    }
}
