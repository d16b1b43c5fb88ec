// Stand-in for the CAD host's DentalProcessors.InsertionDirectionProcessorVisualizer: draws the insertion directions of a jaw's reconstructions (drawing is the host's).
using DentalData;

namespace DentalProcessors
{
    public class InsertionDirectionProcessorVisualizer
    {
        public InsertionDirectionProcessorVisualizer(bool useShaders, bool showReconstructions)
        {
            UseShaders = useShaders;
            ShowReconstructions = showReconstructions;
        }

        public bool UseShaders { get; }

        public bool ShowReconstructions { get; }

        public Jaw Jaw { get; private set; }

        public void InitReconstructionVisualizers(Jaw jaw)
        {
            Jaw = jaw;
        }
    }
}
