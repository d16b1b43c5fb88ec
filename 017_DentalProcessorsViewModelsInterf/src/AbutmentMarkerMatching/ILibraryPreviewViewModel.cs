/*
 * Preview members shared by the library info and marker matching scene view models: a scene object
 * plus loaded and unsigned library flags.
 */
using DentalConfig.ViewModels;

namespace DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;

public interface ILibraryPreviewViewModel
{
    object Scene { get; set; }
    bool IsLibraryLoaded { get; }
    bool IsLibraryUnsigned { get; }
}
