/*
 * Shows the ortho virtual preparation step and titles it from the processor.
 */
using DentalProcessorControls.VirtualPreparation;

namespace DentalProcessorControls.Ortho
{
    public class OrthoVirtualPreparationProcessorControl : VirtualPreparationProcessorControl
    {
        public OrthoVirtualPreparationProcessorControl()
        {
        }
        public override string Title
        {
            get
            {
                // Without a processor, a fixed crown title is used; otherwise the key is the
                // runtime full type name plus ".Title".
                if (this.Processor == null) { return DentalConfig.ConfigBase.Translation["DentalProcessors.OrthoVirtualPreparationForCrownProcessor.Title"]; }
                return DentalConfig.ConfigBase.Translation[this.Processor.GetType().ToString() + ".Title"];
            }
        }
    }
}
