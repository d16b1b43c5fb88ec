// Stand-in for the CAD host's DentalData.Config.PresetSettings, the values of the active treatment preset.
using DentalBaseDotNet;

namespace DentalData.Config;

public static class PresetSettings
{
    // The frontal direction of the reference tooth axis the preset gives, if any.
    public static Vec3? ReferenceToothAxisNasal { get; set; }
}
