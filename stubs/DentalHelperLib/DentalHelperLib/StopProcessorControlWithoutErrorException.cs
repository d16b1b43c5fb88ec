// Stand-in for the CAD host's DentalHelperLib.StopProcessorControlWithoutErrorException: ends a processor control without an error report.
namespace DentalHelperLib
{
    public class StopProcessorControlWithoutErrorException : Exception
    {
        public StopProcessorControlWithoutErrorException(string message) : base(message)
        {
        }

        public StopProcessorControlWithoutErrorException()
        {
        }
    }
}
