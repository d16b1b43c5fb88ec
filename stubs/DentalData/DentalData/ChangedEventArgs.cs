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

        public ToothChangedReason Reasons { get; set; }

        // True when the part was added, false when it was removed, null for a plain change.
        public bool? WasAdded { get; set; }
    }
}
