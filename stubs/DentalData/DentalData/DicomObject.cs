// Stand-in for the CAD host's DentalData.DicomObject, a viewer object made from DICOM data.
using DentalBaseDotNet;

namespace DentalData
{
    public class DicomObject : VoxelationObject
    {
        public bool UseStippleAlpha { get; set; }

        // The density above which the volume is drawn as solid.
        private float isoInnerThreshold;

        public float IsoInnerThreshold
        {
            get => isoInnerThreshold;
            set
            {
                isoInnerThreshold = value;
                VisualizationParameterChangedEvent?.Invoke();
            }
        }

        public event Action VisualizationParameterChangedEvent;

        // How many times each processor type has used the DICOM data.
        public static Dictionary<Type, int> ProcessorUseCounts { get; } = new Dictionary<Type, int>();

        public static void SetProcessorUseCount(Type processorType, int count)
        {
            ProcessorUseCounts[processorType] = count;
        }
    }
}
