using System;

namespace DentalProcessorControls.AdjustingOcclusions
{
    /// <summary>
    /// Services of the adaptation panel of the freeform control: they tell which adaptations of the
    /// parts being freeformed are still missing.
    /// </summary>
    public interface IAdjustingOcclusionsServices : IDisposable
    {
        /// <summary>
        /// The freeform processor whose parts are adapted.
        /// </summary>
        DentalHelperLib.IProcessor Processor { get; set; }

        IAdjustingApproximalService ApproximalService { get; }

        IOcclusalOcclusionService OcclusalService { get; }

        IBasalOcclusionService BasalService { get; }
    }
}
