/*
 * Exposes read-only point cloud triangulation and saving settings.
 */
namespace DentalProcessors.Models.Services;
public interface IPointCloudTriangulationConfigurationService
{
    double PointCloudReduction { get; }
    string DefaultSaveExtension { get; }
    bool BackgroundTaskCreationPossible { get; }
}
