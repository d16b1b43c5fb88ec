// Stand-in for the CAD host's DentalConfig.GenericLibrary.ValidateResult (library validation result).
namespace DentalConfig.GenericLibrary
{
    public class ValidateResult
    {
        public enum VerbosityLevel
        {
            Verbose,
            ExtensionVerbose
        }
    }
}
