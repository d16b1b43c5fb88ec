using System.Runtime.Serialization;
using Share3DPreviewUploadTool.Common;
using Share3DPreviewUploadTool.Common.DataContracts;

namespace Share3DPreviewUploadTool.Common.Tests
{
    public class SettingsAndContractsTests
    {
        [Fact]
        public void AppliesTheValuesOfASettingsFile()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // The file sets only Target, so the request path set beforehand must survive: applying
            // a file overlays values and does not replace them.
            File.WriteAllText(file, "<ApplicationSettingsUploadToolCommon><Target>Cloud</Target></ApplicationSettingsUploadToolCommon>");
            var settings = new ApplicationSettingsUploadToolCommon { Share3DPreviewRequestPath = "/in/r.share3dpreviewrequest" };

            settings.ApplySettingsFromFile(file, "UploadTool");
            File.Delete(file);

            Assert.Equal(("Cloud", "/in/r.share3dpreviewrequest"), (settings.Target, settings.Share3DPreviewRequestPath));
        }

        [Fact]
        public void RejectsARelativePathAndKeepsTheValuesWhenTheFileIsBroken()
        {
            var settings = new ApplicationSettingsUploadToolCommon { Target = "Cloud" };
            // Only rooted paths are accepted; a relative one throws.
            Assert.Throws<ArgumentException>(() => settings.ApplySettingsFromFile("settings.xml", "UploadTool"));

            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // Truncated XML must not throw, and Target keeps its earlier value.
            File.WriteAllText(file, "<ApplicationSettingsUploadToolCommon><Target>Lab");
            settings.ApplySettingsFromFile(file, "UploadTool");
            Assert.Equal("Cloud", settings.Target);
            File.Delete(file);
        }

        [Fact]
        public void UploadRequestCrossesTheWireWhole()
        {
            var request = new UploadFileToiTeroRequest
            {
                OrderId = 7, ImportedOrderId = "AB12@cd34", FileLength = ulong.MaxValue, CreatedDate = Share3DPreviewContracts.SortableDateTimeNow,
                ApplicationInfo = new ApplicationInfo { Version = "1.0", VendorProductName = "V" }
            };
            var serializer = new DataContractSerializer(typeof(UploadFileToiTeroRequest));
            using var stream = new MemoryStream();
            serializer.WriteObject(stream, request);
            // Rewound so ReadObject starts at the first written byte.
            stream.Position = 0;

            var copy = (UploadFileToiTeroRequest)serializer.ReadObject(stream);

            Assert.Equal((7, "AB12@cd34", ulong.MaxValue, request.ApplicationInfo), (copy.OrderId, copy.ImportedOrderId, copy.FileLength, copy.ApplicationInfo));
            // The created date travels as a string of exactly 17 digits.
            Assert.Matches("^[0-9]{17}$", copy.CreatedDate);
        }
    }
}
