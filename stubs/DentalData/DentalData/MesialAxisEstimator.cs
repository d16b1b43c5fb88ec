// Stand-in for the CAD host's DentalData.MesialAxisEstimator: estimates a tooth's mesial axis from the jaw's geometry; without the kernel there is no estimate (NaN).
using DentalBaseDotNet;

namespace DentalData;

public class MesialAxisEstimator
{
    public Jaw Jaw { get; private set; }

    public void init(Jaw jaw) => Jaw = jaw;

    public Vec3 getMesialEstimateForTooth(Tooth tooth) => Vec3.NaN;
}
