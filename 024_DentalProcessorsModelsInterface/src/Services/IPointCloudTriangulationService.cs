/*
 * Declares a single triangulation operation on a tooth part, with no return value.
 */
namespace DentalProcessors.Models.Interface.Services;

public interface IPointCloudTriangulationService
{
    void Triangulate(ToothPart part);
}
