// Stand-in for CoreWCF's fault reason (CoreWCF.FaultReason).
namespace CoreWCF
{
    public class FaultReason
    {
        public FaultReason(string text)
        {
            Text = text;
        }

        public string Text { get; }

        public override string ToString() => Text;
    }
}
