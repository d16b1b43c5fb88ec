// Stand-in for CoreWCF's typed service fault (CoreWCF.FaultException<TDetail>).
namespace CoreWCF
{
    /// <summary>
    /// Skips CoreWCF's FaultException base class.
    /// </summary>
    public class FaultException<TDetail> : Exception
    {
        public FaultException(TDetail detail)
            : this(detail, new FaultReason("The creator of this fault did not specify a Reason."))
        {
        }

        public FaultException(TDetail detail, FaultReason reason)
            : base(reason.Text)
        {
            Detail = detail;
            Reason = reason;
        }

        public TDetail Detail { get; }

        public FaultReason Reason { get; }
    }
}
