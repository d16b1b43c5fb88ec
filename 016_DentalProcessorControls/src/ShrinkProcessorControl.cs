using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls
{
    /// <summary>
    /// The control of the shrink processor: shows the partial shrink selection; accepting finalizes
    /// the processor's action, rejecting undoes it.
    /// </summary>
    public class ShrinkProcessorControl : IProcessorControl
    {
        private ShrinkProcessor m_processor;

        public override IProcessor Processor
        {
            get { return m_processor; }
            // Any other processor type throws InvalidCastException here; null passes.
            set { m_processor = (ShrinkProcessor)value; }
        }

        /// <summary>
        /// False while no processor is set.
        /// </summary>
        public bool IsShrinkGingivaProcessor => m_processor != null && m_processor.ShrinkGingiva;

        public override void PrepareControlAction()
        {
            // The processor is prepared before the selection control is built from this control.
            m_processor.PrepareAction();
            Content = new ShrinkProcessorPartialShrinkSelectControl(this);
        }

        public override bool Accept()
        {
            m_processor.FinalizeAction();
            return true;
        }

        public override bool Reject()
        {
            m_processor.UndoAction();
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            (Content as IDisposable)?.Dispose();
            base.Dispose(disposing);
        }
    }
}
