using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using GalaSoft.MvvmLight;

namespace DentalProcessorControls.AdjustingOcclusions
{
    /// <summary>
    /// State of the freeform control's adaptation panel: which adaptations (static/dynamic occlusal,
    /// approximal, pontic to gingiva) the current teeth allow, and the automatic adaptation of
    /// occlusions and approximal contacts through the adjusting occlusions processor.
    /// </summary>
    public class AdjustingOcclusionsViewModel : ViewModelBase
    {
        private bool _staticAdaptationPossible;
        private bool _dynamicAdaptationPossible;
        private bool _approximalAdaptationPossible;
        private bool _ponticAdaptationPossible;

        public bool StaticAdaptationPossible
        {
            get => _staticAdaptationPossible;
            set { if (Set(ref _staticAdaptationPossible, value)) RaisePropertyChanged(nameof(AnyAdaptationPossible)); }
        }

        public bool DynamicAdaptationPossible
        {
            get => _dynamicAdaptationPossible;
            set { if (Set(ref _dynamicAdaptationPossible, value)) RaisePropertyChanged(nameof(AnyAdaptationPossible)); }
        }

        public bool ApproximalAdaptationPossible
        {
            get => _approximalAdaptationPossible;
            set { if (Set(ref _approximalAdaptationPossible, value)) RaisePropertyChanged(nameof(AnyAdaptationPossible)); }
        }

        public bool PonticAdaptationPossible
        {
            get => _ponticAdaptationPossible;
            set { if (Set(ref _ponticAdaptationPossible, value)) RaisePropertyChanged(nameof(AnyAdaptationPossible)); }
        }

        public bool AnyAdaptationPossible => StaticAdaptationPossible || DynamicAdaptationPossible || ApproximalAdaptationPossible || PonticAdaptationPossible;

        /// <summary>
        /// The approximal part; null while approximal adaptation is not offered.
        /// </summary>
        public AdjustingApproximalViewModel ApproximalViewModel { get; set; } = new AdjustingApproximalViewModel();

        /// <summary>
        /// The processor that adapts the restorations to antagonists and neighbours.
        /// </summary>
        public AdjustingOcclusionsProcessor Processor { get; set; }

        /// <summary>
        /// Runs the possible adaptations one after another and reports which ones ran: the
        /// shape preserving approximal adaptation (if asked), the static occlusal adaptation
        /// (dynamic unless forced, then once more against the other jaw when both jaws carry
        /// restorations) and the approximal cut. The jaw choice is restored afterwards.
        /// </summary>
        public Task<AutoAdjustOcclusionsAndApproximalRetValue> AutoAdjustOcclusionsAndApproximal(bool useAnatomicDeformationApproximal, bool forceApply)
        {
            var ret = new AutoAdjustOcclusionsAndApproximalRetValue();
            var processor = Processor;
            if (processor == null)
            {
                return Task.FromResult(ret);
            }

            if (((IProcessor)processor).ApplicableTeeth.Count <= 0)
            {
                ret.NotApplicableTeeth = true;
                return Task.FromResult(ret);
            }

            var pullToNeighbor = ApproximalViewModel?.PullToNeighbor ?? AdjustingApproximalViewModel.PullToNeighborDefault;
            var adaptOnUpper = processor.isAdaptRestorationsOnUpper();
            try
            {
                if (ApproximalAdaptationPossible && useAnatomicDeformationApproximal)
                {
                    processor.AdaptApproximal(true, pullToNeighbor);
                    ret.AutoAdjustApproximal = true;
                }

                if (StaticAdaptationPossible)
                {
                    // With forceApply the static occlusion is used for the first pass too.
                    var dynamic = DynamicAdaptationPossible && !forceApply;
                    processor.AutoAdjustOcclusions(dynamic);
                    processor.CutOcclusions(dynamic);
                    ret.AutoAdjustOcclusal = true;
                    ret.CutOcclusions = true;

                    // A second static pass against the other jaw is needed only when both jaws
                    // carry restorations.
                    if (processor.isThereAreRestorationsOnBothJaws())
                    {
                        processor.setAdaptRestorationsOnUpper(!adaptOnUpper);
                        processor.AutoAdjustOcclusions(false);
                        processor.CutOcclusions(false);
                    }
                }

                if (ApproximalAdaptationPossible)
                {
                    processor.AdaptApproximal(false, pullToNeighbor);
                    ret.CutApproximal = true;
                }
            }
            finally
            {
                processor.setAdaptRestorationsOnUpper(adaptOnUpper);
            }
            return Task.FromResult(ret);
        }
    }
}
