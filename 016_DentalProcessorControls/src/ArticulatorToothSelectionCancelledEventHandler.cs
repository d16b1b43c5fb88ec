/*
 * Handler signature used when an articulator tooth selection is cancelled.
 */
using System;

namespace DentalProcessorControls
{
    public delegate void ArticulatorToothSelectionCancelledEventHandler(object sender, EventArgs e);
}
