/*
 * Wraps a model-builder next-step selection so it can be shown with a translated label, reading
 * the translation provider from the shared config when each instance is created.
 */
namespace DentalProcessorControls
{
    public class ModelBuilderNextStepSelectionViewModel
    {
        internal DentalConfig.ITranslationProvider Translation { get; } = DentalConfig.ConfigBase.Translation;

        public ModelBuilderNextStepSelectionViewModel(DentalData.ModelBuilderNextStepSelection selection)
        {
            Model = selection;
        }

        public DentalData.ModelBuilderNextStepSelection Model { get; }
        public string DisplayName
        {
            get
            {
                // Only Quick gets its own key; every other selection value falls through to the
                // Custom label.
                if (Model == DentalData.ModelBuilderNextStepSelection.Quick)
                {
                    return Translation["DentalProcessors.MergeParstsProcessor.ModelCreator.Quick"];
                }
                return Translation["DentalProcessors.MergeParstsProcessor.ModelCreator.Custom"];
            }
        }
    }
}
