namespace DentalProcessorControls.AdjustingOcclusions
{
    public interface IOcclusalOcclusionService
    {
        /// <summary>
        /// dynamic picks the dynamic occlusal adaptation, false the static one.
        /// </summary>
        bool IsOcclusionAdaptationMissing(bool dynamic);
    }
}
