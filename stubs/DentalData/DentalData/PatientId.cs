// Stand-in for the CAD host's DentalData.PatientId: the patient id a jaw keeps for a purpose, created on first use.
namespace DentalData;

public class PatientId
{
    public PatientId(string value)
    {
        Value = value;
    }

    public string Value { get; }

    // The jaw's id (the ortho backend id serves both purposes); a new one is stored when the jaw has none.
    public static PatientId GetOrGenerate(Jaw jaw, PatientIdPurpose purpose = default)
    {
        if (string.IsNullOrEmpty(jaw.PatientIdForSolverenOrthoBackend))
            jaw.PatientIdForSolverenOrthoBackend = Guid.NewGuid().ToString();
        return new PatientId(jaw.PatientIdForSolverenOrthoBackend);
    }
}
