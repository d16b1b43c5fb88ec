// Stand-in for the CAD host's DentalData.ImplantLibraryGenericWrapper: the implant library's configurations as a generic library.
using DentalConfig.GenericLibrary;

namespace DentalData;

public class ImplantLibraryGenericWrapper : IGenericLibrary<ImplantConfig>
{
    public ImplantLibraryGenericWrapper(bool includeMatchingSpecificLibraries)
    {
        IncludeMatchingSpecificLibraries = includeMatchingSpecificLibraries;
    }

    public bool IncludeMatchingSpecificLibraries { get; }

    // The host fills it from the library files it has read; none are read here.
    public List<ImplantConfig> Entries { get; } = new();

    IEnumerable<ImplantConfig> IGenericLibrary<ImplantConfig>.Entries => Entries;
}
