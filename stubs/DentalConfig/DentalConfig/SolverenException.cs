// Stand-in for the CAD host's DentalConfig.SolverenException, an error with the log channel it is reported on.
namespace DentalConfig;

public class SolverenException : Exception
{
    public SolverenException(LogChannels channel, string message) : base(message)
    {
        Channel = channel;
    }

    public LogChannels Channel { get; set; }
}
