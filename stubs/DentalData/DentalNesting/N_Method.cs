// Stand-in for the CAD host's DentalNesting.N_Method: a mesh whose distance (colour error) to another is computed in the background.
namespace DentalNesting
{
    public class N_Method : DentalData.ToothPart
    {
        private bool _preProcessingStarted;

        public double CustomProgressBarValue { get; set; }

        public bool Has_ColorErrorJawPreProcessingStarted() => _preProcessingStarted;

        public void Start_ColorErrorJawPreProcessing() => _preProcessingStarted = true;

        public void Stop_ColorErrorJawPreProcessing() => _preProcessingStarted = false;

        // The distance calculation is the geometry kernel's: no results here.
        public void CalcColorError_ForceRefreshOfResults() { }
    }
}
