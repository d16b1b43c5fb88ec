// Stand-in for the CAD host's DentalProcessors.ProstheticMergeToMonoblockProcessor: the merge of a denture's parts into one monoblock.
namespace DentalProcessors
{
    public class ProstheticMergeToMonoblockProcessor : MergePartsProcessor
    {
        // Whether a monoblock of the teeth cannot be saved because confidential (encrypted) files are among its parts; null when unknown.
        public static bool? IsProstheticMonoblockNotPossibleToBeSavedDueToConfidentialFileRestrictions(List<DentalData.Tooth> teeth) => null;
    }
}
