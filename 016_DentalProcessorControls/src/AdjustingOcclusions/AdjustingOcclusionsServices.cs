using System;
using System.Collections.Generic;
using System.Linq;
using DentalData;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls.AdjustingOcclusions
{
    /// <summary>
    /// The adaptation checks of the freeform control. A part counts as adapted once the processor
    /// that adapts it has been used on it (the adjusting occlusions processor for occlusal and
    /// approximal contacts, the gingiva adaptation for pontics, waxups and mockups); the parts
    /// checked are the parts to modify of the processor's applicable teeth.
    /// </summary>
    public class AdjustingOcclusionsServices : IAdjustingOcclusionsServices, IAdjustingApproximalService, IOcclusalOcclusionService, IBasalOcclusionService
    {
        private static readonly ReconstructionType[] PonticReconstructionTypes = { ReconstructionType.Pontic, ReconstructionType.PonticTooth };
        private static readonly ReconstructionType[] MockupReconstructionTypes = { ReconstructionType.MockupTooth, ReconstructionType.BiteSplint_ToothMockup, ReconstructionType.Pontic_Waxup };
        private static readonly ToothPartType[] WaxupPartTypes = { ToothPartType.Waxup, ToothPartType.WaxupMerged, ToothPartType.PartialWaxup };

        public IProcessor Processor { get; set; }

        public IAdjustingApproximalService ApproximalService => this;

        public IOcclusalOcclusionService OcclusalService => this;

        public IBasalOcclusionService BasalService => this;

        private IEnumerable<ToothPart> PartsToAdapt()
        {
            var processor = Processor;
            if (processor == null)
            {
                return Enumerable.Empty<ToothPart>();
            }
            return processor.ApplicableTeeth.Select(t => processor.GetPartToModify(t)).Where(p => p != null).Distinct();
        }

        private static bool AnyNotAdaptedBy(IEnumerable<ToothPart> parts, Type adaptingProcessor)
        {
            return parts.Any(p => !p.GetProcessorsUsed(adaptingProcessor));
        }

        public bool IsApproximalAdaptationMissing()
        {
            return AnyNotAdaptedBy(PartsToAdapt(), typeof(AdjustingOcclusionsProcessor));
        }

        /// <summary>
        /// The adjusting occlusions processor marks a part once for a static or a dynamic
        /// adaptation; either counts.
        /// </summary>
        public bool IsOcclusionAdaptationMissing(bool dynamic)
        {
            return AnyNotAdaptedBy(PartsToAdapt(), typeof(AdjustingOcclusionsProcessor));
        }

        public bool IsPonticAdaptationMissing()
        {
            return AnyNotAdaptedBy(PartsToAdapt().Where(p => p.Teeth.Any(t => PonticReconstructionTypes.Contains(t.ReconstructionType))), typeof(AdaptToGingiva));
        }

        public bool IsWaxupAdaptationMissing()
        {
            return AnyNotAdaptedBy(PartsToAdapt().Where(p => WaxupPartTypes.Contains(p.PartType)), typeof(AdaptToGingiva));
        }

        public bool IsMockupWaxupOrHardCutAdaptationMissing()
        {
            return AnyNotAdaptedBy(PartsToAdapt().Where(p => p.Teeth.Any(t => MockupReconstructionTypes.Contains(t.ReconstructionType))), typeof(AdaptToGingiva));
        }

        public void Dispose()
        {
            Processor = null;
        }
    }
}
