/*
 * Loads a custom scene view from a file, or saves it to one.
 */
namespace DentalProcessorControls.Testing;

public interface ISceneReorientationService
{
    public void LoadCustomViewFromFile(string filePath);
    public void SaveCustomViewToFile(string filePath);
}
