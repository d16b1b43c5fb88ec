using ZendeNo.InterOp._FENDELOR;

public class ConstructionFileNameParserTests
{
    [Fact]
    public void Parse_ReadsPartAndTeethInArchOrder()
    {
        // The teeth after "t" keep file order (13, 11, 21), and the Id joins the first and last:
        // "13 - 21".
        var info = ConstructionFileNameParser.Parse(@"C:\case\Case1_t13-11-21_maxillary.stl.xml");

        Assert.Equal("maxillary", info.Part);
        Assert.Equal(new[] { 13, 11, 21 }, info.Teeth);
        Assert.False(info.FullArch);
        Assert.Equal("13 - 21", info.Id);
    }

    [Theory]
    [InlineData("Case1_tupperfullarch_maxillary.stl.xml", 11, true)]
    [InlineData("Case1_tlowerfullarch_mandibular.stl.xml", 31, false)]
    public void Parse_FullArchSegmentStoresOneMarkerToothOfItsJaw(string fileName, int markerTooth, bool isUpper)
    {
        // A full-arch segment stores one marker tooth, 11 for upper and 31 for lower, and the Id
        // becomes a tag key instead of a tooth range.
        var info = ConstructionFileNameParser.Parse(fileName);

        Assert.True(info.FullArch);
        Assert.Equal(new[] { markerTooth }, info.Teeth);
        Assert.Equal(isUpper, info.IsUpper);
        Assert.Equal(isUpper ? "StlTag.Upper" : "StlTag.Lower", info.Id);
    }

    [Fact]
    public void ParseVariants_ReadModelPartialAndSurgicalGuideNames()
    {
        // Model names list the teeth reversed: "31-32" gives 32, 31.
        var model = ConstructionFileNameParser.ParseModel("Case1_t31-32_full-arch.stl");
        Assert.Equal(("full-arch", true), (model.Part, model.FullArch));
        Assert.Equal(new[] { 32, 31 }, model.Teeth);

        // Partial names are reversed too: "14-16" gives 16, 14.
        var partial = ConstructionFileNameParser.ParsePartial("Case1_t14-16_partial-fwk.stl.xml");
        Assert.Equal("partial-fwk", partial.Part);
        Assert.Equal(new[] { 16, 14 }, partial.Teeth);

        // A non-numeric piece such as "merged" is dropped. A name with no "t" segment gives an
        // empty list, not null.
        var guide = ConstructionFileNameParser.ParseSurgicalGuide("Case1_t36-merged_surgicalguide.stl");
        Assert.Equal("surgicalguide", guide.Part);
        Assert.Equal(new[] { 36 }, guide.Teeth);
        Assert.Empty(ConstructionFileNameParser.ParseSurgicalGuide("Case1_surgicalguide.stl").Teeth);
    }

    [Theory]
    [InlineData("Case1_t11_maxillary.stl")]
    [InlineData("Case1_t11_implant.stl.xml", "model")]
    [InlineData("Case1_full-arch.stl", "model")]
    [InlineData("Case1_t11_maxillary.stl.xml", "partial")]
    [InlineData("Case1_t11_maxillary.stl", "guide")]
    public void ParseVariants_RejectNamesWithoutTheirMarker(string fileName, string parser = "construction")
    {
        // Each variant returns null rather than throwing when its name lacks the marker it needs.
        var info = parser switch
        {
            "model" => ConstructionFileNameParser.ParseModel(fileName),
            "partial" => ConstructionFileNameParser.ParsePartial(fileName),
            "guide" => ConstructionFileNameParser.ParseSurgicalGuide(fileName),
            _ => ConstructionFileNameParser.Parse(fileName)
        };

        Assert.Null(info);
    }
}
