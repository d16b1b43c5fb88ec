/*
 * Handler with a sender and standard event arguments, for scene changes.
 */
namespace DentalProcessorControls
{
    using System;

    public delegate void SceneChangedEventHandler(object sender, EventArgs e);
}
