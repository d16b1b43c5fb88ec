// Stand-in for the CAD host's DentalData.SceneFile, a saved scene read back from its file.
namespace DentalData;

public class SceneFile
{
    // The scene and the jaw it holds.
    public Scene _scene;
    public Jaw _jaw;

    // Drops the scene and jaw read from the file.
    public void DisposeAndDiscardEverythingIncludingLoadedData()
    {
        _scene?.Dispose();
        _scene = null;
        _jaw = null;
    }

    // The host reads its scene file format; nothing is read here (null: could not load).
    public static SceneFile Deserialize(string filename) => null;
}
