// Stand-in for the CAD host's DentalData.ProstheticMonoblockMode: whether and how a prosthetic monoblock is made for a tooth.
namespace DentalData
{
    public enum ProstheticMonoblockMode
    {
        None,
        ToBeGeneratedWithWaxupOnTop,
        ExistsWithWaxupOnTop,
        AlwaysDelete,
        AlwaysDeleteOnlyDuringMergePartsAlwaysSaveMonoblockAfterMergePartsFinished,
        AlwaysSaveWhereIntaglioHasNoFormFitMonoblock,
        NotExistedOrAutomatic,
    }
}
