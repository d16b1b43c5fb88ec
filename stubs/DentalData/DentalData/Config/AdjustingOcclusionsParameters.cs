// Stand-in for the CAD host's DentalData.Config.AdjustingOcclusionsParameters: the configured occlusion parameters per tooth.
namespace DentalData.Config
{
    public static class AdjustingOcclusionsParameters
    {
        public static Dictionary<int, AdjustingOcclusionsParam> Parameters { get; } = new();

        // The configured parameters of the tooth's number; a tooth without configuration gets none set.
        public static AdjustingOcclusionsParam getOcclusionParam(Tooth tooth)
            => Parameters.TryGetValue(tooth.ToothNumber, out var p) ? p : new AdjustingOcclusionsParam { toothnumber = tooth.ToothNumber };
    }
}
