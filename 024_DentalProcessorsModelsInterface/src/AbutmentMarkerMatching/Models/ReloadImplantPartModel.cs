/*
 * Immutable request to reload one implant part for a tooth: the config, the tooth part type, an
 * optional support part and the handler passed with it.
 */
#nullable enable
using DentalData;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models
{
    public record ReloadImplantPartModel(Tooth Tooth,
                                         ImplantConfig ImplantConfig,
                                         ToothPartType ToothPartType,
                                         ToothPart? SupportPart,
                                         IReloadImplantPartHandler Handler);
}
