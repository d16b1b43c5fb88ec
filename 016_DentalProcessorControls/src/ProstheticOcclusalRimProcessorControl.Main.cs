using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessorControls
{
    // The control's own members that its callers use and no file held.
    public partial class ProstheticOcclusalRimProcessorControl
    {
        /// <summary>
        /// Whether the switch parameter is enabled (not negative) for any of the teeth. A tooth
        /// without the parameter counts as enabled when defaultEnabled is set.
        /// </summary>
        private static bool CombinedEnabledParameterForAnyTeeth(List<Tooth> teeth, ConstructionParam param, bool defaultEnabled)
        {
            return teeth.Any((tooth) =>
            {
                var value = tooth.GetConstructionParamIfSet(param);
                return value.HasValue ? value.Value >= 0 : defaultEnabled;
            });
        }

        /// <summary>
        /// The change of the jaw's tracer part since storeGothicArchTracerTransformsBeforeAlignEdit:
        /// applied after the stored transform, it gives the current one.
        /// </summary>
        private Matrix4 getRelativeGothicArchTracerTransformAfterAlignEdit(bool upper)
        {
            var before = m_GothicArchTracerTransformsBeforeAlignEdit[upper ? 0 : 1];
            return getGothicArchTracerMatrixLocalToWorld(upper) * before.Inverse();
        }
    }
}
