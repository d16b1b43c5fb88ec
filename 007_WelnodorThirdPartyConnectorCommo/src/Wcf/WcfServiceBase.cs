using CoreWCF;

namespace Welnodor.ThirdPartyConnector.Common.Wcf;

public abstract class WcfServiceBase
{
    /// <summary>
    /// Builds a typed fault but does not throw it. The caller throws the result. This overload sets
    /// the reason text.
    /// </summary>
    protected virtual FaultException<TDetails> HelpThrow<TDetails>(
        TDetails faultDetails,
        string faultReason)
    {
        return new FaultException<TDetails>(faultDetails, new FaultReason(faultReason));
    }

    protected virtual FaultException<TDetails> HelpThrow<TDetails>(TDetails faultDetails)
    {
        return new FaultException<TDetails>(faultDetails);
    }
}
