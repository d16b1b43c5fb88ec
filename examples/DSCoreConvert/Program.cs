// Converts a DS Core order (JSON made here) into a treatment with the shipped ScanImport06.config mapping and prints it.
using DentalConfig;
using Newtonsoft.Json;
using SylaNex;
using SylaNex.Base.WorkParameters.Model;
using SylaNex.Base.WorkParameters.Model.Materials;
using SylaNex.Base.WorkParameters.Model.Treatment.Parameters;
using SylaNex.DataAccess.Model;
using SylaNex.DentalObjects;
using SylaNex.DSCore.FormatConversion;
using SylaNex.DSCore.Model;
using SylaNex.DSCore.Model.Api;
using SylaNex.Import.Common.Model.Preferences;

// Assigned before any other call, so everything below runs with this config folder and antagonist
// setting.
Config.ApplicationSettings = new ApplicationSettingsProviderSylaNex
{
    ConfigDir = Path.Combine(AppContext.BaseDirectory, "config"),
    ScanImport06SetAntagonistsOnProjectImport = true
};

// A few texts of the program's language file, so the notes read as they would in the program.
string language = Path.Combine(Path.GetTempPath(), "dscore-example-english.xml");
// Overwritten on each run, so a copy left in the temp folder by an earlier run is replaced.
File.WriteAllText(language, """
    <Language>
      <Text Key="ScanImport06.OrderIdNotes">DS Core order {0}</Text>
      <Text Key="ScanImport06.CaseImport.Remarks">Remarks:</Text>
      <Text Key="ScanImport06.CaseImport.RemarksForTeeth">Teeth {0}:</Text>
      <Text Key="ScanImport06.Notes.General.Shade">Shade: {0}</Text>
    </Language>
    """);
ConfigBase.Translation.Load(language);

// The lab's material configuration: zirconia crowns and pontics with shades, healthy antagonists.
var color = new MaterialParameter { ShortName = "Color", Values = new[] { "A1", "A2", "A3", "---" }.Select(c => new TextualMaterialParameterValue { ShortName = c }).ToList() };
// Color holds both shades the order asks for, A2 and A1.
var zirconia = new Material { ShortName = "ZR", MaterialClass = "Zirconia", MaterialParameters = { color } };
var healthy = new Material { ShortName = "Healthy", MaterialClass = "Healthy" };
var workParams = new WorkParamsInfo();
workParams.Materials.AddRange([zirconia, healthy]);
foreach (var (workType, material) in new[] { ("AnatomicCrown", zirconia), ("AnatomicPontic", zirconia), ("Antagonist", healthy) })
{
    var type = new WorkType { ShortName = workType };
    // The definition points back at its own work type, so each work type is linked to exactly one
    // material.
    type.UsedMaterials.Add(new WorkDefinition { WorkType = type, Material = material });
    workParams.WorkTypes.Add(type);
}

// A crown on tooth 21 in A2 and a bridge over 44 to 46 in A1, both in zirconia.
string orderJson = """
    {
      "name": "B42/6f9619ff-8b86-d011-b42d-00c04fc964ff",
      "readableId": "B42",
      "patient": { "givenName": "Grace", "familyName": "Hopper", "birthday": "1956-12-09" },
      "account": { "uri": "accounts/7", "displayName": "Harbour Dental" },
      "items": [ { "type": "RESTORATION_SET", "detail": { "restorationSet": { "restorations": [
        { "type": "CROWN", "toothPositionsFdi": [21], "material": "ZIRCONIA", "shade": "A2" },
        { "type": "BRIDGE", "toothPositionsFdi": [44, 45, 46], "pontic": [29], "material": "ZIRCONIA", "shade": "A1" } ] } } } ]
    }
    """;

var log = new Customlogger();
// GetMapping().Result blocks until the mapping is read, and a failure comes back wrapped in an
// AggregateException. Practice names must match exactly, case included.
var converter = new DSCoreToDentalProjectConverter(log, new ConfigFileMappingProvider().GetMapping().Result, new DSCoreImportSettings(),
    (lab, name) => lab.Practices.Where(p => p.PracticeName == name).ToList(), workParams,
    new MaterialPreferenceCacheManager(), new MaterialPreferenceCacheManager(), _ => true);
// A new, empty laboratory, so the practice lookup finds nothing to match.
var laboratory = new Laboratory();
var treatment = converter.Convert(new DSCoreProject(JsonConvert.DeserializeObject<DSCoreOrder>(orderJson)), laboratory, new LabModel());

Console.WriteLine($"Project {treatment.ProjectGUID}, order {treatment.ImportedOrderId}");
Console.WriteLine($"Patient {treatment.Patient.FirstName} {treatment.Patient.LastName}, born {treatment.Patient.DateOfBirth:yyyy-MM-dd}");
Console.WriteLine($"Practice {treatment.Practice.PracticeName} (new: {treatment.Practice.IsDataCompletionRequired})");
// Sorted by tooth id, so the output order does not depend on the converter.
foreach (var tooth in treatment.ToothList.OrderBy(t => t.ToothId))
    Console.WriteLine($"Tooth {tooth.ToothId}: {tooth.WorkTypeString} in {tooth.MaterialString}, shade {tooth.ToothShade ?? "-"}, mesial connector {tooth.MesialConnector}");
Console.WriteLine("Notes:");
Console.WriteLine(treatment.Notes);
