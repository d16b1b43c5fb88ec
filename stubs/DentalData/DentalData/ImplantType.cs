// Stand-in for the CAD host's DentalData.ImplantType: the implant system of a tooth.
namespace DentalData
{
    public enum ImplantType
    {
        NotSet,
        None,
        Adapted,
        Straumann,
        Nobel,
        Ankylos,
        NotSetImplantTypeManualTintanimAbluenRoller,
        NotSetImplantTypeManualTintanimAbluenCylinder,
        Abutment,
        Implant,
        RBType_Existing,
        RBType_Implant,
        RBType_ImplantCroAda,
        RBType_NonFunctional,
        Analog,
        SubstructureScan,
    }
}
