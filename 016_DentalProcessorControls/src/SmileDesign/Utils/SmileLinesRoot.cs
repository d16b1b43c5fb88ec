using DentalData.SmileDesign;

namespace DentalProcessorControls.SmileDesign.Utils
{
    /// <summary>
    /// The root object of an exported smile lines JSON file.
    /// </summary>
    public class SmileLinesRoot
    {
        public SmileLines SmileLines { get; set; }
    }
}
