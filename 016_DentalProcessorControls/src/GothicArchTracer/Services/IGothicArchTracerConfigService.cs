/*
 * Resolves the library root folder, the per-jaw model folder and file paths, and mesh file paths
 * from a jaw and a file name.
 */
namespace DentalProcessorControls.GothicArchTracer.Services
{
    using DentalData;
    using System.Text.Json;

    public interface IGothicArchTracerConfigService
    {
        string LibraryRootFolderPath { get; }

        string GetModelFolderPath(IJaw jaw);

        string GetModelFilePath(IJaw jaw);

        string GetMeshFilePath(IJaw jaw, string fileNameWithExtension);
    }
}
