namespace DentalProcessorControls.SmileDesign
{
    public partial class SmileDesignView
    {
        /// <summary>
        /// The wizard step the smile design is in; Unknown lets the view choose its start step.
        /// </summary>
        public enum SmileDesignState
        {
            Unknown,
            Image,
            Helper,
            Library,
            Modeling,
            Preview,
            Report
        }
    }
}
