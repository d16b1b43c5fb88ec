/*
 * Event handler signature with a sender and standard event arguments, for jaw changes.
 */
namespace DentalProcessorControls
{
    using System;

    public delegate void JawChangedEventHandler(object sender, EventArgs e);
}
