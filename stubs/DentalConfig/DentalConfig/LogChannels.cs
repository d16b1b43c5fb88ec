// Stand-in for the CAD host's DentalConfig.LogChannels, the channels of the host's log.
namespace DentalConfig;

public enum LogChannels
{
    DP
}
