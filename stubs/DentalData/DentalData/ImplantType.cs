// Stand-in for the CAD host's DentalData.ImplantType.
namespace DentalData;

public enum ImplantType
{
    Abutment,
    Implant,
    None,
    RBType_Existing,
    RBType_Implant,
    RBType_ImplantCroAda,
    RBType_NonFunctional,
}
