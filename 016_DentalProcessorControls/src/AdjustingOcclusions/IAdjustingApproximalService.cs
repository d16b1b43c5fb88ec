namespace DentalProcessorControls.AdjustingOcclusions
{
    public interface IAdjustingApproximalService
    {
        /// <summary>
        /// True means the approximal adaptation is missing.
        /// </summary>
        bool IsApproximalAdaptationMissing();
    }
}
