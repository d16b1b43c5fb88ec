// Stand-in for the CAD host's record of the program build a jaw's scene was saved with.
namespace DentalData;

public class JawSceneHistoryToken
{
    // The engine build that saved the scene.
    public int EngineBuild { get; set; }
}
