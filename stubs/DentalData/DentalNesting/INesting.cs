// Stand-in for the CAD host's DentalNesting.INesting: the nesting's disconnect-after-milling state.
namespace DentalNesting
{
    public interface INesting
    {
        double DisconnectAfterMillingPercentage { get; set; }
        double DisconnectAfterMillingPercentageMin { get; }
        double DisconnectAfterMillingPercentageMax { get; }
        bool DisconnectAfterMillingForbidden { get; }
        bool DisconnectAfterMillingPercentageSupported { get; }
        bool? DisconnectParamsWhereDefinedByUserResetIsActive();
        void DisconnectParamsWhereDefinedByUserResetOverride(bool? value);
    }
}
