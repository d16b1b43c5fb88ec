// Stand-in for the CAD host's DentalData.SceneFile, a saved scene read back from its file.
namespace DentalData;

public class SceneFile
{
    // The jaw the scene holds.
    public Jaw _jaw;

    // The host reads its scene file format; nothing is read here (null: could not load).
    public static SceneFile Deserialize(string filename) => null;
}
