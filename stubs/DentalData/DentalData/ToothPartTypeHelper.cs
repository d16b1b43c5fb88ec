// Stand-in for the CAD host's DentalData.ToothPartTypeHelper: rules on part types.
namespace DentalData
{
    public static class ToothPartTypeHelper
    {
        // The part type each processor takes first, by processor; one that has none set gives ToothPartType.None.
        public static PartTypeOrder Order { get; } = new PartTypeOrder();

        public class PartTypeOrder
        {
            private readonly Dictionary<ProcessorNames, SelectToothPartTypeFunctor> order = new Dictionary<ProcessorNames, SelectToothPartTypeFunctor>();

            public SelectToothPartTypeFunctor this[ProcessorNames processor]
            {
                get { return order.TryGetValue(processor, out var functor) ? functor : () => ToothPartType.None; }
                set { order[processor] = value; }
            }
        }

        // Whether the part is merged and saved by a merge now: merged parts and parts saved without merging are not.
        public static bool CheckValidityOfPartsThatWillBeMergedAndSavedNow(ToothPart part)
            => !ToothPartTypeCollection.MergedParts.Join(ToothPartTypeCollection.PartsThatAreSavedWithoutMerging).Contains(part.PartType);
    }
}
