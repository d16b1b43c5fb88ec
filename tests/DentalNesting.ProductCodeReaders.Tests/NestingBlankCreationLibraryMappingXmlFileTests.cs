using DentalNesting.ProductCodeReaders;

namespace DentalNesting.ProductCodeReaders.Tests
{
    public class NestingBlankCreationLibraryMappingXmlFileTests
    {
        [Theory]
        [InlineData("Blanks", typeof(Blanks_NestingBlankCreationLibraryMappingXmlFile))]
        [InlineData("NestingBlankCreationXmlFile", typeof(NestingBlankCreationXmlFile_NestingBlankCreationLibraryMappingXmlFile))]
        [InlineData("NestingBlankCreationLibraryMappingXmlFile", typeof(NestingBlankCreationLibraryMappingXmlFile))]
        public void LoadsTheMappingOfEachRootAndLooksUpTheLibraryOfAProductCode(string root, Type expectedType)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(file, $"<{root}><Blank ProductCode=\"ZR-98-14\" Library=\"zirconia98\" /><Blank ProductCode=\"PM-98-20\" Library=\"pmma98\" /></{root}>");

            var mapping = NestingBlankCreationLibraryMappingXmlFile.Load(file);
            File.Delete(file);

            Assert.IsType(expectedType, mapping);
            Assert.Equal("pmma98", mapping.GetLibrary("PM-98-20"));
            Assert.Null(mapping.GetLibrary("XX-00"));
        }
    }
}
