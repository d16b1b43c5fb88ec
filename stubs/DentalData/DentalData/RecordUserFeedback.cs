// Stand-in for the CAD host's DentalData.RecordUserFeedback: records which parts a step may have modified, for the host's user feedback.
namespace DentalData
{
    public static class RecordUserFeedback
    {
        // The host records the feedback; nothing is recorded here.
        public static void DoRecordUserFeedbackOfPossiblyModifiedParts(List<ToothPart> parts, string step)
        {
        }
    }
}
