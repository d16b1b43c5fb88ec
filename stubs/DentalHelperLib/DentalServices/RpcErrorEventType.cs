// Stand-in for the CAD host's DentalServices.RpcErrorEventType: the kinds of failures of online requests it reports.
namespace DentalServices;

public enum RpcErrorEventType
{
    ExcessiveRetriesCalling
}
