namespace DentalProcessorControls
{
    /// <summary>
    /// The look of the bridge drawn between a popup and its placement target.
    /// </summary>
    public enum SolverenPopupBridgeType
    {
        Material,
    }
}
