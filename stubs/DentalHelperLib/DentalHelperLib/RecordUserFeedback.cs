// Stand-in for the CAD host's DentalHelperLib.RecordUserFeedback: records for the cloud backend which parts the user changed.
using DentalData;

namespace DentalHelperLib
{
    public static class RecordUserFeedback
    {
        // The parts recorded, with the step's name.
        public static List<(ToothPart Part, string Step)> Recorded { get; } = new List<(ToothPart, string)>();

        public static void DoRecordUserFeedbackOfPossiblyModifiedParts(List<ToothPart> parts, string step)
        {
            foreach (var part in parts)
                Recorded.Add((part, step));
        }
    }
}
