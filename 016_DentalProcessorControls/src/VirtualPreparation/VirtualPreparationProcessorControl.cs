using DentalHelperLib;

namespace DentalProcessorControls.VirtualPreparation
{
    /// <summary>
    /// The virtual preparation step the margin step hands on to (crown or veneer): the host's processor reduces the tooth;
    /// the control prepares the processor, finishes it on accept and undoes it on reject.
    /// </summary>
    public class VirtualPreparationProcessorControl : IProcessorControl
    {
        public override void PrepareControlAction()
        {
            Processor?.PrepareAction();
        }

        public override bool Accept()
        {
            Processor?.FinalizeAction();
            return true;
        }

        public override bool Reject()
        {
            Processor?.UndoAction();
            return base.Reject();
        }
    }
}
