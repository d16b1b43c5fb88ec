namespace DentalProcessorControls.Ortho
{
    /// <summary>
    /// Represents the clickable areas on the Ortho Splint.
    /// </summary>
    public enum ClickArea
    {
        /// <summary>
        /// Area on the ortho splint left of midline blow the left first molar.
        /// </summary>
        LeftFirstMolar = 1,

        /// <summary>
        /// Area on the ortho splint mesial of the midline between the first incisors.
        /// </summary>
        MesialAreaBetweenFirstIncisors = 2,

        /// <summary>
        /// Area on the ortho splint right of the midline between the first incisors.
        /// </summary>
        RightFirstMolar = 3
    }
}
