// Stand-in for the CAD host's DentalData.PatientIdPurpose: what a patient id of a jaw is used for.
namespace DentalData;

public enum PatientIdPurpose
{
    Ortho,
    SolverenOrthoBackend,
}
