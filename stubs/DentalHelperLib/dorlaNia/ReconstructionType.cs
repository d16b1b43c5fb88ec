// Stand-in for the CAD host's reconstruction (work) types (dorlaNia.ReconstructionType), named as the work type strings.
namespace dorlaNia
{
    public enum ReconstructionType
    {
        HealthyTooth,
        Crown,
        Bridge,
        BridgeAbutment,
        Zirconia,
        Inlay,
        Veneer,
    }
}
