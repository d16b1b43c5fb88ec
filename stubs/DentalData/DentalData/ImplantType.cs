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
        NotSetImplantTypeManualTintanimAbluenCylinder
    }
}
