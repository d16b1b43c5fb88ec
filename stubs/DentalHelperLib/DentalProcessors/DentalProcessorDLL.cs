// Stand-in for the CAD host's DentalProcessors.DentalProcessorDLL, the native processor library's feature switches.
namespace DentalProcessors
{
    public static class DentalProcessorDLL
    {
        public static bool OutlineRenderingSupported { get; set; }

        public static bool JawMovementPathSupported { get; set; }

        public static bool SmileDesignSupported { get; set; }

        public static bool PreoperativeRestorativePlanningSupported { get; set; }

        // The full denture module is a licensed module; it is not licensed here.
        public static bool FullDentureAllowed => false;

        // Whether the SollaDor render effects are supported; they are the host's renderer.
        public static bool SollaDorSupported { get; set; }

        // Whether the native library supports nesting inside the CAD.
        public static bool NestingInCADSupported { get; set; }

        // Whether the native library supports the nesting.
        public static bool NestingSupported { get; set; }

        public static bool NestingFullUISupported { get; set; }

    // Licensed modules of the host: not granted here.
    public static bool ModelCreatorAllowed => false;
    public static bool DrillGuideSupported => false;
}
}
