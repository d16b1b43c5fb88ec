// Stand-in for the CAD host's DentalNesting.DentalNestingConfigurationException, thrown on a faulty nesting configuration.
namespace DentalNesting
{
    public class DentalNestingConfigurationException : Exception
    {
        public DentalNestingConfigurationException(string message) : base(message)
        {
        }
    }
}
