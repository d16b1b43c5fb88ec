/*
 * Checks that each next-step selection shows its own display key, Quick for the quick path and
 * Custom for the custom one.
 */
using DentalData;

namespace DentalProcessorControls.Tests
{
    public class ModelBuilderNextStepSelectionViewModelTests
    {
        [Fact]
        public void ModelBuilderNextStepShowsTheQuickLabelOnlyForQuick()
        {
            Assert.Equal("DentalProcessors.MergeParstsProcessor.ModelCreator.Quick",
                new ModelBuilderNextStepSelectionViewModel(ModelBuilderNextStepSelection.Quick).DisplayName);
            Assert.Equal("DentalProcessors.MergeParstsProcessor.ModelCreator.Custom",
                new ModelBuilderNextStepSelectionViewModel(ModelBuilderNextStepSelection.Custom).DisplayName);
        }
    }
}
