namespace DentalProcessorControls.SmileDesign.VisualSetups
{
    /// <summary>
    /// The smile design's own roles of parts a preset can target, besides the tooth part types.
    /// </summary>
    public enum SmileDesignPartType
    {
        Smile,
        Retracted,
        RetractedOrSmile,
        Mouth
    }
}
