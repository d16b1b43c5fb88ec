// Stand-in for the CAD host's DentalData.ImplantPlanningView, an open implant planning view (no rendering).
using DentalBaseDotNet;

namespace DentalData;

public class ImplantPlanningView
{
    public bool IsPanoramic { get; set; }
    public RenderObject CutTextureObject { get; set; }
    public RenderObject CutTextureObjectPrimary { get; set; }
    public Scene SceneSecondary { get; set; } = new();
}
