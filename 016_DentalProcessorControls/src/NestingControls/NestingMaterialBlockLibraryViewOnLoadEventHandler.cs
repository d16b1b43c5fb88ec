namespace DentalProcessorControls.NestingControls
{
    using DentalNesting;

    /// <summary>
    /// This method is invoked upon loading the Material Block library
    /// </summary>
    /// <param name="e">The selected material block</param>
    /// <param name="userSelectedMachineDescriptor">The selected machine descriptor</param>
    /// <param name="cancel">Indicates whether the user requested cancellation of the loading process.</param>
    public delegate void NestingMaterialBlockLibraryViewOnLoadEventHandler(MaterialBlockLibraryEntry e, MachineDescriptor userSelectedMachineDescriptor, ref bool cancel);
}
