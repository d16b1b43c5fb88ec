using GalaSoft.MvvmLight;

namespace DentalProcessorControls.AdjustingOcclusions
{
    /// <summary>
    /// The approximal part of the adaptation panel: whether the restorations are pulled to their
    /// neighbours when the approximal contacts are adapted.
    /// </summary>
    public class AdjustingApproximalViewModel : ViewModelBase
    {
        public const bool PullToNeighborDefault = false;

        private bool _pullToNeighbor = PullToNeighborDefault;

        public bool PullToNeighbor
        {
            get => _pullToNeighbor;
            set => Set(ref _pullToNeighbor, value);
        }

        /// <summary>
        /// Puts the neighbours mode back to its default, as on leaving the freeform step.
        /// </summary>
        public void ResetApproximalNeighborsModeToDefault()
        {
            PullToNeighbor = PullToNeighborDefault;
        }
    }
}
