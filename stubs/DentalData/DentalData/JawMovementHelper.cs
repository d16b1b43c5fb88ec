// Stand-in for the CAD host's DentalData.JawMovementHelper: the registration device data stored with a bite registration.
namespace DentalData
{
    public static class JawMovementHelper
    {
        // Kept on the part by the host's bite registration import.
        public static JawMovementFileFormats.MovementRegisterInfo ExtractMovementRegisterInfo(ToothPart biteRegistration) =>
            biteRegistration?.MovementRegisterInfo;

        public static bool IsMetadataValid(JawMovementFileFormats.MovementRegisterInfo info) => info?.Plane != null && info.Plane.Count == 3;
    }
}
