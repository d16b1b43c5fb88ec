namespace DentalProcessorControls
{
    /// <summary>
    /// The nesting production step's control (its file is absent; the production blank control uses its mesh data keyword).
    /// </summary>
    public partial class NestingProductionProcessorControl
    {
        /// <summary>The mesh data flag of a part whose production report is to be written again.</summary>
        public const string ProductionReportRequiredTempFlagKeyword = "ProductionReportRequiredTempFlag";
    }
}
