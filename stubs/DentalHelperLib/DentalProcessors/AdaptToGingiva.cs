// Stand-in for the CAD host's DentalProcessors.AdaptToGingiva: the adaptation of parts to the gingiva, with its cache.
namespace DentalProcessors
{
    public static class AdaptToGingiva
    {
        // The host drops its cached gingiva distances; nothing is cached here.
        public static void ClearCache()
        {
        }

        // The part types the host lets the user adapt to the gingiva; the host fills it.
        public static List<DentalData.ToothPartType> PossiblePartTypesForAdaptionToGingiva { get; } = new List<DentalData.ToothPartType>();
    }
}
