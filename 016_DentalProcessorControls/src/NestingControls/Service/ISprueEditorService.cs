/*
 * Creates a sprue editor model, refreshes it from a production unit and a nesting, and sets its
 * disconnect-after-milling percentage to a new value.
 */
namespace DentalProcessorControls.NestingControls.Service
{
    using DentalNesting;

    public interface ISprueEditorService
    {
        void SetDisconnectAfterMillingPercentage(ISprueEditorModel sprueEditorModel, double newValue);
        ISprueEditorModel CreateModel();
        void UpdateModel(ISprueEditorModel model, IProductionUnit productionUnit, INesting nesting);
    }
}
