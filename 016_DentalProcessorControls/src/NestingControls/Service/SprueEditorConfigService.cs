/*
 * Reports, from the application settings on each read, whether the sprue editor may edit the
 * disconnect-after-milling percentage.
 */
using DentalData.Config;

namespace DentalProcessorControls.NestingControls.Service
{
    internal class SprueEditorConfigService : ISprueEditorConfigService
    {
        public bool IsSprueEditorDisconnectAfterMillingPercentageAllowed => ApplicationSettings.ProductionBlankCreateSupportShowSprueEditorAllowDisconnectAfterMillingPercentage;
    }
}
