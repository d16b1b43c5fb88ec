/*
 * Message that undoes an EnterCriticalModeMessage by mirroring its please-wait flag and control
 * list.
 */
using System.Collections.Generic;
using System.Linq;

namespace DentalProcessorControls.SmileDesign.Messaging
{
    public class LeaveCriticalModeMessage
    {
        public bool HidePleaseWait { get; set; } = false;

        public IEnumerable<string> ControlNamesToBeEnabled { get; set; }

        public LeaveCriticalModeMessage(EnterCriticalModeMessage originalMsg = null)
        {
            HidePleaseWait = originalMsg?.DisplayPleaseWait ?? false;
            // With no original message the flag is false and the list null; ToArray copies the
            // names, so later changes to the source list do not show here.
            ControlNamesToBeEnabled = originalMsg?.ControlNamesToBeDisabled?.ToArray();
        }
    }
}
