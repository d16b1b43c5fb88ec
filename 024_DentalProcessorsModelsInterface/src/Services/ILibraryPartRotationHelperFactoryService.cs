/*
 * Declares creation of a rotation helper for a given viewer; the returned helper is IDisposable.
 */
namespace DentalProcessors.Models.Interface.Services;

public interface ILibraryPartRotationHelperFactoryService
{
    ILibraryPartRotationHelper Create(Viewer viewer);
}
