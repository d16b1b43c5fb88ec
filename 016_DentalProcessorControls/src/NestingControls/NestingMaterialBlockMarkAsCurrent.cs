namespace DentalProcessorControls.NestingControls
{
    using DentalNesting;

    /// <summary>
    /// This delegate method is called before or after the Marking of the material block as current.
    /// </summary>
    /// <param name="e">The material block</param>
    /// <param name="eventIsBeforeAction">True is event is invoked before the current action, otherwise it is false.</param>
    /// <param name="cancel">Is set to false per default, but the client has the chance to cancel the event by setting the flag to true.</param>
    public delegate void NestingMaterialBlockMarkAsCurrent(MaterialBlockLibraryEntry e, bool eventIsBeforeAction, ref bool cancel);
}
