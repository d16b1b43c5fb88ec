// Stand-in for the CAD host's DentalHelperLib.ControlHostClosedEventArgs: how a control host closed (null: closed without a result).
namespace DentalHelperLib
{
    public class ControlHostClosedEventArgs : EventArgs
    {
        public ControlHostClosedEventArgs(bool? acceptOrReject, IProcessor processor)
        {
            AcceptOrReject = acceptOrReject;
            Processor = processor;
        }

        public bool? AcceptOrReject { get; }

        public IProcessor Processor { get; }
    }
}
