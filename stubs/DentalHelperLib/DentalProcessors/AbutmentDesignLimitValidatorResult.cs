// Stand-in for the CAD host's finding of the abutment design limit check (DentalProcessors).
namespace DentalProcessors
{
    public class AbutmentDesignLimitValidatorResult
    {
        public bool Error { get; set; }

        public AbutmentDesignLimitValidatorType ValidatorType { get; set; }
    }
}
