// Stand-in for the CAD host's DentalData.ProstheticToothFreeformMode: how far a prosthetic tooth of a library may be freeformed.
namespace DentalData
{
    public enum ProstheticToothFreeformMode
    {
        NotAllowed,
        Allowed,
    }
}
