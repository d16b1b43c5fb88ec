namespace DentalProcessorControls
{
    /// <summary>
    /// Enthält die Auswahl des nächsten Schritts als Ergebnis im RunCNCControl.
    /// </summary>
    public enum NestingProductionNextStep
    {
        /// <summary>
        /// Zero is NotSet, so a default value means no step was chosen.
        /// </summary>
        NotSet = 0,
        Continue = 1,
        ShowProductionBlank = 2,
        ProduceAgain = 3,
        Skip = 4,
        ShowNesting = 5
    }
}
