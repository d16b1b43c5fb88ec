// Stand-in for the CAD host's DentalData.ImplantLibraryManager: the loaded implant library parts.
namespace DentalData;

public class ImplantLibraryManager
{
    public static ImplantLibraryManager Instance { get; } = new ImplantLibraryManager();

    // Library parts whose disposal the host leaves to the step that used them.
    public List<IDisposable> ObjectsToDisposeManually { get; } = new List<IDisposable>();
}
