// Stand-in for the CAD host's DentalData.ChangedEventArgs: the tooth part that changed.
namespace DentalData
{
    public class ChangedEventArgs : EventArgs
    {
        public ChangedEventArgs(ToothPart part)
        {
            Part = part;
        }

        public ToothPart Part { get; }
    }
}
