namespace DentalProcessorControls.AdjustingOcclusions
{
    /// <summary>
    /// State of the freeform control's adaptation tab: which adaptations (static/dynamic occlusal,
    /// approximal, pontic to gingiva) the current teeth allow.
    /// </summary>
    public class AdjustingOcclusionsViewModel
    {
        public bool StaticAdaptationPossible { get; set; }

        public bool DynamicAdaptationPossible { get; set; }

        public bool ApproximalAdaptationPossible { get; set; }

        public bool PonticAdaptationPossible { get; set; }

        public bool AnyAdaptationPossible => StaticAdaptationPossible || DynamicAdaptationPossible || ApproximalAdaptationPossible || PonticAdaptationPossible;
    }
}
