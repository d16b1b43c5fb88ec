// Stand-in for the CAD host's DentalData.ChangedEventArgs: the tooth part that changed.
namespace DentalData
{
    public class ChangedEventArgs : EventArgs
    {
        public ChangedEventArgs(ToothPart part)
        {
            Part = part;
        }

        // With the reason and the teeth whose parts changed.
        public ChangedEventArgs(bool notify, ToothPart part, ToothChangedReason reasons, List<Tooth> teeth)
        {
            Notify = notify;
            Part = part;
            Reasons = reasons;
            Teeth = teeth;
        }

        public bool Notify { get; }

        public List<Tooth> Teeth { get; }

        public ToothPart Part { get; }

        public ToothChangedReason Reasons { get; set; }

        // True when the part was added, false when it was removed, null for a plain change.
        public bool? WasAdded { get; set; }
    }
}
