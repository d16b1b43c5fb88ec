/*
 * Callback passing the editing control and the modified reconstruction.
 */
namespace DentalProcessorControls.NestingControls
{
    using DentalNesting;

    public delegate void OnEditReconstructionControlModifiedReconstructionEventHandler(EditReconstructionControl erc, Reconstruction rec);
}
