namespace DentalProcessorControls.SmileDesign.VisualSetups
{
    /// <summary>
    /// The view a preset turns the scene to.
    /// </summary>
    public enum ViewMatrixType
    {
        Default,
        Front,
        Left,
        Right,
        Top,
        Bottom,
        DefaultLeft,
        DefaultRight,
        DefaultTop,
        DefaultFrontTop,
        DefaultBottom,
        DefaultFrontBottom
    }
}
