// Stand-in for the CAD host's DentalData.Config.ApplicationSettings: the data layer's global settings.
namespace DentalData.Config
{
    public static class ApplicationSettings
    {
        public static string ImplantLibDir { get; set; }

        public static bool ForceGroupSelectorSingleColor { get; set; }

        public static float GroupSelectorMouseOverColorScaling { get; set; }

        public static float? GroupSelectorPartSaturationFactor { get; set; }

        public static float? GroupSelectorPartMinSaturation { get; set; }

        public static float? GroupSelectorPartMaxSaturation { get; set; }

        public static float GroupSelectorColorThreshold { get; set; }

        public static bool SollaDorLite { get; set; }

        public static int WebcamGCCollectAfterFrames { get; set; } = 100;

        public static bool WebcamUseAlternativeImageRetrievalMethod { get; set; }

        public static int WebcamJpegEncoderQuality { get; set; } = 90;
    }
}
