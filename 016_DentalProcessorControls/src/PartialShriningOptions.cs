namespace DentalProcessorControls
{
    /// <summary>
    /// An enum for representing one of the three available options for marking parts for selective sintering.
    /// </summary>
    public enum PartialShriningOptions
    {
        /// <summary>
        /// RemoveAllMarkers is zero and therefore the default value.
        /// </summary>
        RemoveAllMarkers,
        AutomaticMarkingDependendOnThickness,
        AutomaticMarking
    }
}
