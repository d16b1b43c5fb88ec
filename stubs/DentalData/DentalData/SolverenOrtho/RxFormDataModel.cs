// Stand-in for the CAD host's DentalData.SolverenOrtho.RxFormDataModel: the Rx form stored with a jaw.
using System.Text.Json;
using DentalData.SolverenOrtho.Model;

namespace DentalData.SolverenOrtho;

public class RxFormDataModel
{
    public Model.RxForm RxForm { get; set; } = new Model.RxForm();

    // Adds an entry for each tooth of the jaw that the form does not list yet.
    public void AddConstructionParamData(IJaw jaw)
    {
        foreach (var tooth in jaw.Teeth)
        {
            var teeth = Tooth.IsUpperNumber(tooth.ToothNumber) == true ? RxForm.SolverenArtRx.Jaw.Upper : RxForm.SolverenArtRx.Jaw.Lower;
            if (!teeth.ContainsKey(tooth.ToothNumber))
                teeth.Add(tooth.ToothNumber, new RxTooth());
        }
    }

    public Model.RxForm DeepCopy() => JsonSerializer.Deserialize<Model.RxForm>(JsonSerializer.Serialize(RxForm));

    public void OverwriteFormByValueCompletely(Model.RxForm rxForm) => RxForm = JsonSerializer.Deserialize<Model.RxForm>(JsonSerializer.Serialize(rxForm));

    // The engine the jaw's teeth name in their parameters (the first tooth that names one); DEFAULT when none does.
    public static ToothAlignmentEngine GetSelectedFiposEngineFromToothParameters(IJaw jaw)
        => jaw?.Teeth.Select(t => t.GetConstructionParamAsEnum(ConstructionParam.PathPlanningEngine, ToothAlignmentEngine.DEFAULT))
            .FirstOrDefault(e => e != ToothAlignmentEngine.DEFAULT) ?? ToothAlignmentEngine.DEFAULT;

    public static Model.RxForm ImportFromJson(string fileName) => JsonSerializer.Deserialize<Model.RxForm>(System.IO.File.ReadAllText(fileName));
}
