// Stand-in for the CAD host's HelperOnTheFlyFreeforming.OnTheFlyReactingToothPartInfo: a part that reacts on changes of others.
using DentalData;

namespace HelperOnTheFlyFreeforming;

public class OnTheFlyReactingToothPartInfo
{
    public ToothPart ReferenceToothPart { get; set; }

    public bool ReactsOnMinThicknessChange { get; set; }

    public bool CanReactOnMinThicknessChange() => ReactsOnMinThicknessChange;
}
