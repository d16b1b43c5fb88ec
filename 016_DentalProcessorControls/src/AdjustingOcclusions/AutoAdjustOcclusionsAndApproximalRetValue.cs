namespace DentalProcessorControls.AdjustingOcclusions
{
    /// <summary>
    /// Which steps an automatic adaptation of occlusions and approximal contacts ran.
    /// </summary>
    public class AutoAdjustOcclusionsAndApproximalRetValue
    {
        public bool AutoAdjustApproximal { get; set; }
        public bool AutoAdjustOcclusal { get; set; }
        public bool CutOcclusions { get; set; }
        public bool CutApproximal { get; set; }
        public bool NotApplicableTeeth { get; set; }

        /// <summary>
        /// NotApplicableTeeth is left out, so a result that only reports non-applicable teeth
        /// counts as nothing executed.
        /// </summary>
        public bool AtLeastOneExecuted => AutoAdjustApproximal || AutoAdjustOcclusal || CutOcclusions || CutApproximal;
    }
}
