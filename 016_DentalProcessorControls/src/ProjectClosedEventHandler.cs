/*
 * Handler with a sender and standard event arguments, raised when a project closes.
 */
namespace DentalProcessorControls
{
    using System;

    public delegate void ProjectClosedEventHandler(object sender, EventArgs e);
}
