// Stand-in for the CAD host's DentalProcessors.AbutmentDesignLimitValidatorType: which abutment design limit a finding is about.
namespace DentalProcessors
{
    public enum AbutmentDesignLimitValidatorType
    {
        ScrewChannelWholeEmergenceProfileIntersectionWithSoftTissueConstruction,
        ScrewChannelEmergenceProfileIntersectionWithSoftTissueConstruction,
    }
}
