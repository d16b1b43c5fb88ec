// Stand-in for the CAD host's DentalData.AcceptanceType: the user's verdict on a generated crown.
namespace DentalData;

public enum AcceptanceType
{
    None = 0,
    Accept = 1,
    Reject = 2,
    Adjust = 3,
    Accepted = 4,
    Rejected = 5,
    SessionRejected = 6,
}
