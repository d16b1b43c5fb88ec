/*
 * Shows the ortho virtual preparation margin step, titled from the processor's runtime type.
 */
using DentalProcessorControls.VirtualPreparation;

namespace DentalProcessorControls.Ortho
{
    public class OrthoVirtualPreparationMarginProcessorControl : VirtualPreparationMarginProcessorControl
    {
        public override string Title
        {
            get
            {
                // With no processor, a fixed crown-margin title is shown; otherwise the key is the
                // full type name plus ".Title".
                if (this.Processor == null) { return DentalConfig.ConfigBase.Translation["DentalProcessors.OrthoVirtualPreparationMarginForCrownProcessor.Title"]; }
                return DentalConfig.ConfigBase.Translation[this.Processor.GetType().ToString() + ".Title"];
            }
        }
        protected override void Dispose(bool disposing)
        {
            // Base disposal runs only while dtj is set.
            if (this.dtj != null) base.Dispose(disposing);
        }
    }
}
