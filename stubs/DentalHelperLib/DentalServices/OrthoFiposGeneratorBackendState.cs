// Stand-in for the CAD host's DentalServices.OrthoFiposGeneratorBackendState: how far the ortho backend got with a patient
// (ordered: each state includes the files of the earlier ones).
namespace DentalServices
{
    public enum OrthoFiposGeneratorBackendState
    {
        None,
        Initialized,
        CreatedSegmentedAlf,
        CreatedRestorativesAlf,
        CreatedOrthoFiposAlf,
    }
}
