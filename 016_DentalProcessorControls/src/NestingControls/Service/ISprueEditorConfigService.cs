/*
 * Single flag telling whether the disconnect-after-milling percentage is allowed in the sprue
 * editor.
 */
namespace DentalProcessorControls.NestingControls.Service
{
    public interface ISprueEditorConfigService
    {
        bool IsSprueEditorDisconnectAfterMillingPercentageAllowed { get; }
    }
}
