using DentalConfig;
using Newtonsoft.Json;
using SylaNex.Base.WorkParameters.Model;
using SylaNex.Base.WorkParameters.Model.Materials;
using SylaNex.Base.WorkParameters.Model.Treatment.Parameters;
using SylaNex.DataAccess.Model;
using SylaNex.DataAccess.Model.Treatment;
using SylaNex.DSCore.FormatConversion;
using SylaNex.DSCore.Model;
using SylaNex.DSCore.Model.Api;
using SylaNex.Import.Common.Model.Preferences;

namespace SylaNex.DSCore.Tests;

/// <summary>
/// A lab's material configuration, settings and language as the host would set them up, and the converter on them.
/// </summary>
public class Lab
{
    public WorkParamsInfo WorkParams { get; } = new();
    public Laboratory Laboratory { get; } = new();
    public Customlogger Log { get; } = new();
    public MaterialPreferenceCacheManager Preferences { get; } = new();
    public DSCoreToDentalProjectConverter Converter { get; }

    public Lab(bool background = false)
    {
        // ??= keeps settings that a test has already installed, such as the antagonist switches,
        // and only creates defaults when there are none.
        Config.ApplicationSettings ??= new ApplicationSettingsProviderSylaNex { ConfigDir = Path.Combine(AppContext.BaseDirectory, "config") };
        var language = Path.Combine(AppContext.BaseDirectory, "english.xml");
        // Rewritten on every construction so that the note templates resolve. Any key missing here
        // shows up raw in the notes.
        File.WriteAllText(language, """
            <Language>
              <Text Key="ScanImport06.OrderIdNotes">DS Core order {0}</Text>
              <Text Key="ScanImport06.Notes.General.Shade">Shade: {0}</Text>
              <Text Key="ScanImport06.CaseImport.RemarksForTeeth">Teeth {0}:</Text>
              <Text Key="ScanImport06.CaseImport.RemarksForTooth">Tooth {0}:</Text>
            </Language>
            """);
        ConfigBase.Translation.Load(language);

        // The last colour becomes the default: "---" for ZR and A2 for EMAX.
        var zr = Material("ZR", "Zirconia", "A1", "A2", "A3", "---");
        var emax = Material("EMAX", "Glass ceramic", "A1", "A2");
        var ti = Material("TI", "Ti");
        var healthy = Material("Healthy", "Healthy");
        var resin = Material("Resin", "Resin");
        WorkParams.Materials.AddRange([zr, emax, ti, healthy, resin]);

        var implantType = new TextualParameter { ShortName = "ImplantType" };
        // "None" comes first, and WorkType uses Values[0], so crown definitions start with
        // ImplantType None.
        implantType.Values.AddRange(new[] { "None", "CustomAbutment", "WithoutAbutment" }.Select(v => new ParamTextValue { ShortName = v }));
        var materialAbutment = new DependentTextualParameter { UniqueId = "MaterialAbutment", ShortName = "MaterialAbutment" };
        // TI is offered only while ImplantType is CustomAbutment.
        materialAbutment.Values.Add(new DependentParamTextValue { ShortName = "TI", ParentValue = "CustomAbutment" });
        implantType.DependentParameterList.Add(materialAbutment);

        // AnatomicCrown accepts both ZR and EMAX, which gives an unknown material two candidates.
        WorkType("AnatomicCrown", implantType, zr, emax);
        WorkType("AnatomicPontic", null, zr);
        WorkType("Antagonist", null, healthy);
        WorkType("HealthyTooth", null, healthy);
        WorkType("Splint", null, resin);

        // Practices are looked up by exact name only.
        Converter = new DSCoreToDentalProjectConverter(Log, new ConfigFileMappingProvider().GetMapping().Result,
            new DSCoreImportSettings { RunAutomaticImportInBackground = background },
            (lab, name) => lab.Practices.Where(p => p.PracticeName == name).ToList(), WorkParams,
            Preferences, new MaterialPreferenceCacheManager(), _ => true);
    }

    public Treatment Convert(string orderJson) =>
        Converter.Convert(new DSCoreProject(JsonConvert.DeserializeObject<DSCoreOrder>(orderJson)), Laboratory, new SylaNex.DentalObjects.LabModel());

    private static Material Material(string name, string materialClass, params string[] colors)
    {
        var material = new Material { ShortName = name, MaterialClass = materialClass };
        // A material without colours gets no Color parameter.
        if (colors.Length > 0)
            material.MaterialParameters.Add(new MaterialParameter
            {
                ShortName = "Color",
                DefaultValue = new TextualMaterialParameterValue { ShortName = colors[^1] },
                Values = colors.Select(c => new TextualMaterialParameterValue { ShortName = c }).ToList()
            });
        return material;
    }

    private void WorkType(string name, TextualParameter textual, params Material[] materials)
    {
        var workType = new WorkType { ShortName = name };
        foreach (var material in materials)
        {
            var definition = new WorkDefinition { WorkType = workType, Material = material };
            if (textual != null)
                definition.TextualParams.Add(new TextualWorkTypeParameter { Parameter = textual, Value = textual.Values[0] });
            workType.UsedMaterials.Add(definition);
        }
        WorkParams.WorkTypes.Add(workType);
    }
}
