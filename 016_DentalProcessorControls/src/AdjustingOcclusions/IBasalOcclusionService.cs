namespace DentalProcessorControls.AdjustingOcclusions
{
    public interface IBasalOcclusionService
    {
        /// <summary>
        /// Each check reports one adaptation kind as missing when true.
        /// </summary>
        bool IsPonticAdaptationMissing();

        bool IsWaxupAdaptationMissing();

        bool IsMockupWaxupOrHardCutAdaptationMissing();
    }
}
