/*
 * Tests conversion of a JSON order into a Treatment: tooth works with work type, material and
 * shade, remarks gathered in the notes, the patient, due date and practice. Each test makes a Lab
 * helper and passes an order string to Convert. The rule tests build small orders through
 * OrderWith and each varies one thing: an unknown type, an unmappable material, an unknown
 * practice id, night guards or application settings.
 */
using SylaNex.Base.WorkParameters.Model.Materials;
using SylaNex.DataAccess.Model;
using SylaNex.DataAccess.Model.Treatment;
using SylaNex.DSCore.FormatConversion;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SylaNex.DSCore.Tests;

public class ConverterTests
{
    /// <summary>
    /// One order with three kinds of work: a crown on 11, a bridge over 14 to 16 with one pontic
    /// entry, and a custom abutment with its crown on 36. The name holds the readable id and the
    /// project GUID, split by a slash.
    /// </summary>
    private const string Order = """
        {
          "name": "A17/3f2504e0-4f89-11d3-9a0c-0305e82c3301",
          "readableId": "A17",
          "dueTime": "2026-12-20T10:00:00",
          "patient": { "givenName": "Ada", "familyName": "Lovelace", "birthday": "1990-05-01" },
          "account": { "uri": "accounts/42", "displayName": "Smile Clinic" },
          "items": [
            { "type": "RESTORATION_SET", "detail": { "restorationSet": { "restorations": [
              { "type": "CROWN", "toothPositionsFdi": [11], "material": "ZIRCONIA", "shade": "A2" },
              { "type": "BRIDGE", "toothPositionsFdi": [14, 15, 16], "pontic": [4], "material": "ZIRCONIA", "shade": "A3" } ] } } },
            { "type": "RESTORATION", "detail": { "customAbutment": { "restorations": [
              { "toothPositionFdi": 36, "abutment": { "material": "TITANIUM", "retentionType": "SCREW_RETAINED" },
                "crown": { "material": "ZIRCONIA", "shade": "A3" } } ] } } }
          ]
        }
        """;

    /// <summary>
    /// Single throws when the id is missing or occurs twice, so each lookup also asserts the tooth
    /// is there exactly once.
    /// </summary>
    private static ToothWork Tooth(Treatment treatment, string id) => treatment.ToothList.Single(t => t.ToothId == id);

    [Fact]
    public void Convert_OrderWithCrownBridgeAndImplantAbutment_GivesToothWorksShadesNotesPatientAndPractice()
    {
        var lab = new Lab();

        Treatment treatment = lab.Convert(Order);

        Assert.Equal(["11", "14", "15", "16", "36"], treatment.ToothList.Select(t => t.ToothId).Order());
        Assert.Equal(("AnatomicCrown", "ZR", "A2"), (Tooth(treatment, "11").WorkTypeString, Tooth(treatment, "11").MaterialString, Tooth(treatment, "11").ToothShade));
        // Within the bridge only 15 is expected to be a pontic, and only 14, its first tooth,
        // lacks a mesial connector.
        Assert.Equal(["AnatomicCrown", "AnatomicPontic", "AnatomicCrown"], new[] { "14", "15", "16" }.Select(id => Tooth(treatment, id).WorkTypeString));
        Assert.Equal([false, true, true], new[] { "14", "15", "16" }.Select(id => Tooth(treatment, id).MesialConnector));
        Assert.All(new[] { "14", "15", "16", "36" }, id => Assert.Equal("A3", Tooth(treatment, id).ToothShade));
        // The shade must appear both as ToothShade and as the value of the material's Color
        // parameter.
        Assert.Equal("A2", Tooth(treatment, "11").MaterialParameterList.Single(p => p.ShortName == "Color").ValueString);

        // The abutment is carried by the ImplantType textual parameter, whose dependent parameters
        // hold the mapped abutment material, the retention setting and the scan flag.
        var implantType = Tooth(treatment, "36").GetTextualParameter("ImplantType");
        Assert.Equal("CustomAbutment", implantType.ValueString);
        Assert.Equal(
            [("MaterialAbutment", "TI"), ("AbutmentCutScrewChannelAlsoThroughSuperstructureMode", "1"), ("ScanAbutmentScan", "false")],
            implantType.DependentParameterList.Select(d => (d.DependentParameterString, d.DependentParamValueString)));

        // Notes start with the readable id and give shades per restoration, so the bridge's teeth
        // are listed together. Fields that are not mapped, such as the retention type, stay as
        // text.
        Assert.StartsWith("DS Core order A17", treatment.Notes);
        Assert.Contains("Teeth 11:" + Environment.NewLine + "Shade: A2", treatment.Notes);
        Assert.Contains("Teeth 14, 15, 16:" + Environment.NewLine + "Shade: A3", treatment.Notes);
        Assert.Contains("RetentionType: SCREW_RETAINED", treatment.Notes);

        Assert.Equal(Guid.Parse("3f2504e0-4f89-11d3-9a0c-0305e82c3301"), treatment.ProjectGUID);
        Assert.Equal(("DSCore@A17", new DateTime(2026, 12, 20, 10, 0, 0)), (treatment.ImportedOrderId, treatment.DueDate));
        Assert.Equal(("Ada", "Lovelace", new DateTime(1990, 5, 1)), (treatment.Patient.FirstName, treatment.Patient.LastName, treatment.Patient.DateOfBirth));
        // With no practice in the laboratory, one is made from the account and added to it. It
        // gets the number from the account uri as its imported id and is flagged for data
        // completion.
        Assert.Same(treatment.Practice, lab.Laboratory.Practices.Single());
        Assert.Equal(("Smile Clinic", "42", true), (treatment.Practice.PracticeName, treatment.Practice.AllowedImportedIds.Single(), treatment.Practice.IsDataCompletionRequired));
    }
}

public class ConverterRuleTests
{
    /// <summary>
    /// Wraps restoration JSON in a small order with one restoration set. With $$, single braces
    /// stay literal JSON and only double braces interpolate.
    /// </summary>
    private static string OrderWith(string restorations, string account = """{ "uri": "accounts/42", "displayName": "Smile Clinic" }""") => $$"""
        { "name": "A18/3f2504e0-4f89-11d3-9a0c-0305e82c3301", "readableId": "A18", "account": {{account}},
          "items": [ { "type": "RESTORATION_SET", "detail": { "restorationSet": { "restorations": [ {{restorations}} ] } } } ] }
        """;

    [Fact]
    public void Convert_UnknownTypeAndUnmappablePontic_GiveRemarksOnThoseTeethOnly()
    {
        var treatment = new Lab().Convert(OrderWith("""
            { "type": "INLAY", "toothPositionsFdi": [21], "material": "ZIRCONIA", "shade": "A2" },
            { "type": "BRIDGE", "toothPositionsFdi": [24, 25, 26], "pontic": [40], "material": "ZIRCONIA", "shade": "A2" }
            """));

        // INLAY is not mapped, so tooth 21 is left out. The bridge keeps all three teeth, but its
        // pontic entry 40 matches no tooth, so every tooth stays a crown.
        Assert.Equal(["24", "25", "26"], treatment.ToothList.Select(t => t.ToothId).Order());
        Assert.All(treatment.ToothList, t => Assert.Equal("AnatomicCrown", t.WorkTypeString));
        Assert.Contains("Tooth 21:" + Environment.NewLine + "ScanImport06.CaseImport.RequestedReconstructionType", treatment.Notes);
        Assert.Contains("Tooth 40:" + Environment.NewLine + "ScanImport06.CaseImport.CouldNotMatchToothWithNumber", treatment.Notes);
    }

    [Fact]
    public void Convert_UnknownMaterialWithSeveralCandidates_FailsInBackgroundUnlessAChoiceIsRemembered()
    {
        // In background mode conversion throws when several candidate materials fit. A stored
        // preference for the order's material resolves this on the next call.
        var lab = new Lab(background: true);
        string order = OrderWith("""{ "type": "CROWN", "toothPositionsFdi": [11], "material": "UNOBTAINIUM" }""");

        Assert.Throws<DSCoreImportNonUniqueMaterialException>(() => lab.Convert(order));

        lab.Preferences.GetForWorkParamsInfo(lab.WorkParams).AddOrUpdateMaterialPreference("UNOBTAINIUM", "UNOBTAINIUM", null, "EMAX", "EMAX");
        Assert.Equal("EMAX", lab.Convert(order).ToothList.Single().MaterialString);
    }

    [Fact]
    public void Convert_Practice_IsMatchedByImportedIdOrElseNeedsASelection()
    {
        var lab = new Lab();
        string crown = """{ "type": "CROWN", "toothPositionsFdi": [11], "material": "ZIRCONIA" }""";
        var known = new Practice { PracticeName = "Smile Clinic", AllowedImportedIds = ["42"] };
        lab.Laboratory.Practices.Add(known);

        Assert.Same(known, lab.Convert(OrderWith(crown)).Practice);

        // A different id under the same name does not match, and the exception carries the name
        // and the id.
        var error = Assert.Throws<DSCoreImportPracticeSelectionException>(() =>
            lab.Convert(OrderWith(crown, """{ "uri": "accounts/43", "displayName": "Smile Clinic" }""")));
        Assert.Equal(("Smile Clinic", "43"), (error.PracticeName, error.ImportedId));

        // Once the delegate picks a practice, the new id is appended to that practice's list, so
        // later orders from that account match by id.
        lab.Converter.QueueForPracticeDelegate = (_, _, _) => known;
        lab.Convert(OrderWith(crown, """{ "uri": "accounts/43", "displayName": "Smile Clinic" }"""));
        Assert.Equal(["42", "43"], known.AllowedImportedIds);
    }

    [Fact]
    public void Convert_CustomAbutmentOnWorkTypeWithoutImplantTypeAndAbutmentMaterialWithColour_AddsRemarkOnThatTooth()
    {
        var lab = new Lab();
        // The crown's ZR material loses its textual parameters, so there is no ImplantType to set,
        // and TI gains a Color parameter with one value.
        lab.WorkParams.WorkTypes.Single(w => w.ShortName == "AnatomicCrown").UsedMaterials.Single(d => d.Material.ShortName == "ZR").TextualParams.Clear();
        lab.WorkParams.Materials.Single(m => m.ShortName == "TI").MaterialParameters.Add(new MaterialParameter
        {
            ShortName = "Color",
            Values = [new TextualMaterialParameterValue { ShortName = "---" }]
        });

        var treatment = lab.Convert("""
            { "name": "A20/x", "readableId": "A20", "account": { "uri": "accounts/42", "displayName": "Smile Clinic" },
              "items": [ { "type": "RESTORATION", "detail": { "customAbutment": { "restorations": [
                { "toothPositionFdi": 36, "abutment": { "material": "TITANIUM", "retentionType": "SCREW_RETAINED" },
                  "crown": { "material": "ZIRCONIA", "shade": "A3" } } ] } } } ] }
            """);

        // The tooth is still converted as a crown. The parameters that could not be set become a
        // remark on tooth 36.
        Assert.Equal("AnatomicCrown", treatment.ToothList.Single(t => t.ToothId == "36").WorkTypeString);
        Assert.Contains("Tooth 36:" + Environment.NewLine + "ScanImport06.CaseImport.CaseCouldNotSetParametersOnTooth", treatment.Notes);
    }

    [Fact]
    public void Convert_NightGuard_CoversTheJawFromTheMappingAndASecondOneOnThatJawIsRefused()
    {
        string nightGuard = """{ "type": "NIGHT_GUARD", "detail": { "nightGuard": { "jaw": "UPPER" } } }""";
        var treatment = new Lab().Convert($$"""{ "name": "A19/x", "readableId": "A19", "account": { "uri": "accounts/42", "displayName": "Smile Clinic" }, "items": [ {{nightGuard}}, {{nightGuard}} ] }""");

        // The same upper night guard item comes twice. The first covers fourteen teeth, none whose
        // number ends in 8, as resin splints. The second is refused with the upper-jaw remark.
        Assert.Equal(14, treatment.ToothList.Count);
        Assert.All(treatment.ToothList, t => Assert.Equal(("Splint", "Resin", false), (t.WorkTypeString, t.MaterialString, t.ToothId.EndsWith('8'))));
        Assert.Contains("ScanImport06.CaseImport.NightGuardRequested", treatment.Notes);
        Assert.Contains("ScanImport06.PreventAddingToothTwice.UpperJaw", treatment.Notes);
    }

    [Fact]
    public void Convert_WithAntagonistsAndEmptyJawFilling_AddsOpposingTeethOrFillsAnEmptyOrder()
    {
        // Settings are replaced for this test only and reset in finally. ConfigDir points at the
        // config folder in the test output.
        Config.ApplicationSettings = new ApplicationSettingsProviderSylaNex
        {
            ConfigDir = Path.Combine(AppContext.BaseDirectory, "config"),
            ScanImport06SetAntagonistsOnProjectImport = true,
            ScanImport06AddTeethToEmptyJawsOnProjectImport = true
        };
        try
        {
            var lab = new Lab();
            var crown = lab.Convert(OrderWith("""{ "type": "CROWN", "toothPositionsFdi": [11], "material": "ZIRCONIA" }"""));
            var empty = lab.Convert(OrderWith(""));

            // The crown on 11 gets 41 as its antagonist, and an order with no restorations is
            // filled with 32 healthy teeth.
            Assert.Equal([("11", "AnatomicCrown"), ("41", "Antagonist")], crown.ToothList.Select(t => (t.ToothId, t.WorkTypeString)));
            Assert.Equal(32, empty.ToothList.Count(t => t.WorkTypeString == "HealthyTooth" && t.MaterialString == "Healthy"));
        }
        finally
        {
            Config.ApplicationSettings = null;
        }
    }
}
