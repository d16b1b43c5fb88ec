using GalaSoft.MvvmLight.Messaging;
using SylaNex.DentalObjects.InterOp.SolverenFormats;
using ZendeNo.InterOp._FENDELOR;
using ZendeNo.InterOp._FENDELOR.Model;
using ZendeNo.InterOp._FENDELOR.ViewModel;

// Every test that reads Config.ApplicationSettings is in this collection, so none runs alongside another.
[Collection(nameof(Config))]
public class PrintPartViewModelTests
{
    /// <summary>
    /// xUnit makes a new instance of this class for every test, so each test starts from freshly
    /// built default settings and may change them freely.
    /// </summary>
    private readonly ApplicationSettingsInterOp3DS _appSettings = new ApplicationSettingsInterOp3DS();

    /// <summary>
    /// M1 and M2 both list Crown, so a crown part is offered both. X lists only Special, so a crown
    /// mapped to it must have X added. The Metal mapping applies only to the Partial group. M1's
    /// shade A2 carries its own build style.
    /// </summary>
    private readonly ZendeNoSettings _mapping = new ZendeNoSettings
    {
        Materials =
        {
            new Material { Id = "M1", BuildStyle = "fine", PartGroups = { "Crown" }, Shades = { new MaterialShade { Id = "A1" }, new MaterialShade { Id = "A2", BuildStyle = "fine-A2" } } },
            new Material { Id = "M2", PartGroups = { "Crown" } },
            new Material { Id = "P1", PartGroups = { "Partial" }, Shades = { new MaterialShade { Id = "S1" } } },
            new Material { Id = "X", PartGroups = { "Special" } }
        },
        MaterialMappings =
        {
            new MaterialMapping { ExternalMaterial = "Resin", Material = "M1" },
            new MaterialMapping { ExternalMaterial = "Metal", PartGroup = "Partial", Material = "P1" },
            new MaterialMapping { ExternalMaterial = "Foreign", Material = "X" }
        }
    };

    public PrintPartViewModelTests()
    {
        // Create reads the static Config.ApplicationSettings, so this instance has to be put there
        // before any part is made.
        Config.ApplicationSettings = _appSettings;
    }

    /// <summary>
    /// Teeth are numbered down from 12, one per colour, so two colours give teeth 12 and 11.
    /// </summary>
    private static ConstructionFile Construction(string material, params string[] toothColors) => new ConstructionFile
    {
        Filename = "Case1_t12-11_base.stl.xml",
        Material = material,
        Teeth = toothColors.Select((c, i) => new Tooth { Number = 12 - i, Color = c }).ToList()
    };

    [Fact]
    public void Create_FromConstruction_MapsMaterialAndShadeOfToothColor()
    {
        var part = PrintPartViewModel.Create(Construction("Resin", "A2", "A2"), PartSource.CAD, _mapping);

        Assert.Equal(new[] { "M1", "M2" }, part.Materials.Select(m => m.Name));
        Assert.Equal(("M1", "A2"), (part.Material.Name, part.Shade.Name));
        // Info2 joins the tooth numbers with a comma.
        Assert.Equal(("Crown_part_type_name", "12,11", "Crown_selection_group"), (part.Info1, part.Info2, part.GroupId));
        // The build style of shade A2 wins over the "fine" of its material M1.
        Assert.Equal("fine-A2", part.BuildStyle);
        Assert.True(part.IsPrintInfoValid);
        Assert.False(part.HideByDefault);
    }

    [Fact]
    public void Create_FromPartial_MapsMaterialForPartialGroupAndTakesItsOnlyShade()
    {
        // "metal" in lower case still finds the Metal mapping. The Upper in the file name makes
        // the part an upper one.
        var part = PrintPartViewModel.Create(new PartialFile { FileName = "Case1_Upper_partial-fwk.stl.xml", Material = "metal" }, _mapping);

        // P1 has a single shade, and the part takes it.
        Assert.Equal(("P1", "S1"), (part.Material.Name, part.Shade.Name));
        Assert.Equal(("upper_arc", "Partial_selection_group"), (part.Info2, part.GroupId));
        Assert.True(part.IsUpper);
    }

    [Theory]
    [InlineData(true, true, "M1", "A1", false)]
    [InlineData(false, true, null, null, true)]
    public void Create_WithoutMapping_TakesFirstMaterialOrHidesThePart(bool firstMaterial, bool firstShade, string material, string shade, bool hidden)
    {
        _appSettings.UseFirstAvailableMaterialIfMappingIsMissing = firstMaterial;
        _appSettings.UseFirstAvailableMaterialShadeIfMappingIsMissing = firstShade;

        // "Unknown" matches no mapping, and no tooth colours are passed.
        var part = PrintPartViewModel.Create(Construction("Unknown"), PartSource.CAD, _mapping);

        Assert.Equal((material, shade, hidden), (part.Material?.Name, part.Shade?.Name, part.HideByDefault));
    }

    [Theory]
    [InlineData(PartSource.CAD, true, "A2", "A2")]
    [InlineData(PartSource.ModelCreator, true, "A2", "A1")]
    [InlineData(PartSource.CAD, false, "A2,A1", null)]
    public void Create_TakesToothColorAsShadeOnlyForOneColorFromCad(PartSource source, bool firstShade, string colors, string shade)
    {
        _appSettings.UseFirstAvailableMaterialShadeIfMappingIsMissing = firstShade;

        var part = PrintPartViewModel.Create(Construction("Resin", colors.Split(',')), source, _mapping);

        Assert.Equal(shade, part.Shade?.Name);
    }

    [Fact]
    public void Create_AddsMappedMaterialThatThePartTypeDoesNotList()
    {
        // X is mapped but not listed for crowns, so it is appended after M1 and M2. X has no
        // shades, so none are shown.
        var part = PrintPartViewModel.Create(Construction("Foreign"), PartSource.CAD, _mapping);

        Assert.Equal(new[] { "M1", "M2", "X" }, part.Materials.Select(m => m.Name));
        Assert.Equal("X", part.Material.Name);
        Assert.False(part.ShowShades);
    }

    [Theory]
    [InlineData(PartSource.CAD, PartType.Crown, true)]
    [InlineData(PartSource.ModelCreator, PartType.Crown, false)]
    [InlineData(PartSource.CAD, PartType.Special, false)]
    public void Create_HidesMaterialNotSuitableForPrintingUnlessSourceOrTypeIsExempt(PartSource source, PartType type, bool flagged)
    {
        // This material maps to nothing. Only its name marks it as unfit for printing.
        var cf = Construction("Wax NOT suitable for 3D Print");
        cf.PartType = type;

        var part = PrintPartViewModel.Create(cf, source, _mapping);

        Assert.Equal((flagged, flagged), (part.HideByDefault, part.PartMaterialNotSuitableForPrinting));
    }

    [Fact]
    public void IsSelected_IsRefusedUntilShadeIsChosen_AndMaterialChangePicksFirstShade()
    {
        // Both fallbacks are off, so the part starts without a shade.
        _appSettings.UseFirstAvailableMaterialShadeIfMappingIsMissing = false;
        _appSettings.UseFirstAvailableMaterialShadeWhenMaterialChanged = false;
        var part = PrintPartViewModel.Create(Construction("Resin"), PartSource.CAD, _mapping);
        var refused = 0;
        // Messenger.Default is static. The registration is keyed by this instance and removed at
        // the end of the test.
        Messenger.Default.Register<PrintPartIncompleteDefinitionMessage>(this, m => refused++);

        // A part without a shade cannot be selected. The attempt sends one message and IsSelected
        // stays false.
        part.IsSelected = true;
        Assert.Equal((false, 1), (part.IsSelected, refused));

        // With this on, changing the material picks its first shade, A1. Selecting then succeeds
        // without a further message.
        _appSettings.UseFirstAvailableMaterialShadeWhenMaterialChanged = true;
        part.Material = part.Materials[0];
        part.IsSelected = true;
        Assert.Equal(("A1", true, 1), (part.Shade.Name, part.IsSelected, refused));
        Messenger.Default.Unregister(this);
    }

    [Fact]
    public void PrintJobExporter_WritesJobOfPartsWithMappingLoadedFromFile()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var mappingFile = Path.Combine(dir, "mapping.xml");
        File.WriteAllText(mappingFile, @"<ZendeNoSettings>
  <Materials><Material Id=""M1"" BuildStyle=""fine""><PartGroup>Crown</PartGroup><Shade Id=""A1"" /></Material></Materials>
  <MaterialMappings><MaterialMapping ExternalMaterial=""Resin"" Material=""M1"" /></MaterialMappings>
  <PrinterModels><PrinterModelInfo IsDefault=""true""><Id>P100</Id></PrinterModelInfo></PrinterModels>
</ZendeNoSettings>");
        var mapping = ZendeNoSettings.Load(mappingFile);
        var part = PrintPartViewModel.Create(Construction("Resin"), PartSource.CAD, mapping);

        var result = new PrintJobExporter(new[] { part }) { PrinterModel2Use = mapping.PrinterModels[0] }.Generate(dir, "Case1");

        Assert.True(result.Success);
        var job = System.Xml.Linq.XDocument.Load(result.Result).Root;
        Assert.Equal(("Case1", "STL", "P100"), ((string)job.Attribute("Project"), (string)job.Attribute("Format"), (string)job.Attribute("PrinterModel")));
        var row = Assert.Single(job.Elements("Part"));
        Assert.Equal(("M1", "A1", "fine"), ((string)row.Attribute("Material"), (string)row.Attribute("Shade"), (string)row.Attribute("BuildStyle")));
        // Writing into a directory that does not exist gives Success false rather than an
        // exception.
        Assert.False(new PrintJobExporter(new[] { part }).Generate(Path.Combine(dir, "missing"), "Case1").Success);
        Directory.Delete(dir, true);
    }
}
