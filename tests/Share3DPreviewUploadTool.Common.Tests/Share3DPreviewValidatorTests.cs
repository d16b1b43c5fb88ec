using Share3DPreviewUploadTool.Common;

namespace Share3DPreviewUploadTool.Common.Tests
{
    public class Share3DPreviewValidatorTests
    {
        [Fact]
        public void AcceptsACompleteRequestOnly()
        {
            // A null request is reported as invalid rather than throwing.
            Assert.False(Share3DPreviewValidator.IsRequestValid(null));
            // The extension check ignores case: DENTALCADWEB passes here.
            var request = new Share3DPreviewRequest { Share3DPreviewPath = "/cases/p.DENTALCADWEB", ImportedOrderId = "AB12@cd34", ProjectName = "P" };
            Assert.True(Share3DPreviewValidator.IsRequestValid(request));
        }

        /// <summary>
        /// Each row breaks one rule: a missing or non-preview path, a relative path, a missing
        /// order ID, an empty project name, or an order ID that is not two non-empty parts around a
        /// single '@'.
        /// </summary>
        [Theory]
        [InlineData(null, "AB12@cd34", "P")]
        [InlineData("/cases/p.stl", "AB12@cd34", "P")]
        [InlineData("cases/p.dentalCADWeb", "AB12@cd34", "P")]
        [InlineData("/cases/p.dentalCADWeb", null, "P")]
        [InlineData("/cases/p.dentalCADWeb", "AB12@cd34", "")]
        [InlineData("/cases/p.dentalCADWeb", "AB12", "P")]
        [InlineData("/cases/p.dentalCADWeb", "@cd34", "P")]
        [InlineData("/cases/p.dentalCADWeb", "a@b@c", "P")]
        public void RejectsARequestWithABadPathOrderOrProject(string preview, string order, string project)
        {
            var request = new Share3DPreviewRequest { Share3DPreviewPath = preview, ImportedOrderId = order, ProjectName = project };
            Assert.False(Share3DPreviewValidator.IsRequestValid(request));
        }

        /// <summary>
        /// The target compares ignoring case ("cloud" matches "Cloud"), and the request file must
        /// be rooted and end in .share3dpreviewrequest in any letter case.
        /// </summary>
        [Theory]
        [InlineData("/in/r.Share3DPreviewRequest", "cloud", true)]
        [InlineData(null, "Cloud", false)]
        [InlineData("/in/r.xml", "Cloud", false)]
        [InlineData("in/r.share3dpreviewrequest", "Cloud", false)]
        [InlineData("/in/r.share3dpreviewrequest", "", false)]
        [InlineData("/in/r.share3dpreviewrequest", "Lab", false)]
        public void ChecksTheCommandLineSettingsAgainstTheExpectedTarget(string requestPath, string target, bool valid)
        {
            // Config.ApplicationSettings is static, so each row replaces it before the check.
            Config.ApplicationSettings = new ApplicationSettingsUploadToolCommon { Share3DPreviewRequestPath = requestPath, Target = target };
            Assert.Equal(valid, Share3DPreviewValidator.AreCommandLineArgumentsValid("Cloud"));
        }
    }
}
