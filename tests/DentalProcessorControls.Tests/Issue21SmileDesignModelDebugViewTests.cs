using DentalData;
using DentalData.SmileDesign;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.Utils;

namespace DentalProcessorControls.Tests
{
    public class Issue21SmileDesignModelDebugViewTests
    {
        [Fact]
        public void SmileLinesExport_WrapsTheModelsSmileLinesInARootOnlyWhenAsked_AndGivesNullWithoutSmileLines()
        {
            var model = new SmileDesignModel();
            var image = new Image2DPart();
            Assert.Null(SmileDesignPhotoIntegrationUtils.ConvertSmileLinesToJson(model, image, true));

            model.StoreSmileLines(new SmileLines());
            Assert.Contains("\"SmileLines\"", SmileDesignPhotoIntegrationUtils.ConvertSmileLinesToJson(model, image, true));
            Assert.DoesNotContain("\"SmileLines\"", SmileDesignPhotoIntegrationUtils.ConvertSmileLinesToJson(model, image, false));
        }
    }
}
