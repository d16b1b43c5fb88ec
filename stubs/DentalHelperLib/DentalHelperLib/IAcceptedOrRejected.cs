// Stand-in for the CAD host's DentalHelperLib.IAcceptedOrRejected: a control that tells whether its step ended accepted or rejected.
namespace DentalHelperLib
{
    public interface IAcceptedOrRejected
    {
        bool IsAccepted { get; }

        bool IsRejected { get; }
    }
}
