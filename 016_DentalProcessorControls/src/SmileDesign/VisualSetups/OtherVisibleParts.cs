namespace DentalProcessorControls.SmileDesign.VisualSetups
{
    /// <summary>
    /// What the outline preset shows besides the design: the photos or the jaw scans.
    /// </summary>
    public enum OtherVisibleParts
    {
        Images,
        JawScans
    }
}
