// Stand-in for the CAD host's DentalProcessors.DentalProcessorConfig: switches of the host's processors.
namespace DentalProcessors
{
    public static class DentalProcessorConfig
    {
        // Whether the surgical guide warping repeats until no better result comes.
        public static bool EndlessIterativeWarping { get; set; }
    }
}
