// Stand-in for the CAD host's DentalData.ArticulatorMode: whether and how an articulator is shown on the jaw.
namespace DentalData;

public enum ArticulatorMode
{
    Off
}
