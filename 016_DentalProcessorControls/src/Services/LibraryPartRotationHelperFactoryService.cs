/*
 * Factory service that returns a new rotation helper bound to the given viewer on each call,
 * exposed through its interface.
 */
using DentalBaseDotNet;
using DentalProcessors.Models.Interface.Services;
using DentalProcessorControls.Utility;

namespace DentalProcessorControls.Services
{
    public class LibraryPartRotationHelperFactoryService : ILibraryPartRotationHelperFactoryService
    {
        public ILibraryPartRotationHelper Create(Viewer viewer)
        {
            return new LibraryPartRotationHelper(viewer);
        }
    }
}
