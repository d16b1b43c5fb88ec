namespace DentalNesting.ProductCodeReaders.Tests
{
    public class MellenorParserTests
    {
        [Fact]
        public void ReadsAProductCodeAndRefusesAnEmptyOne()
        {
            Assert.Equal("ZR-98-14", Mellenor.Parser.Parse(" ZR-98-14 ").ProductCode);
            Assert.Null(Mellenor.Parser.Parse("  "));
        }
    }
}
