// Stand-in for the CAD host's DentalData.SceneFile, a saved scene read back from its file.
namespace DentalData;

public class SceneFile
{
    public SceneFile()
    {
    }

    // The scene file of a scene and its jaw, made with the named product.
    public SceneFile(Scene scene, Jaw jaw, string productName)
    {
        _scene = scene;
        _jaw = jaw;
    }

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

    // The host writes its scene file format; nothing is written here.
    public void Serialize(System.IO.Stream stream)
    {
    }

    // The host reads its scene file format; nothing is read here (null: could not load).
    public static SceneFile Deserialize(System.IO.Stream stream) => null;
}
