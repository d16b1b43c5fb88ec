// Stand-in for the CAD host's holder of the surgical guide design information of each jaw (DentalData.SurgicalGuideData).
namespace DentalData.SurgicalGuideData;

public class SurgicalGuideDesignInformationOfJaws
{
    private readonly Dictionary<JawType, SurgicalGuideDesignInformation> _byJaw = new();

    // Null while no design information was set for the jaw.
    public SurgicalGuideDesignInformation GetForJaw(JawType jawType) => _byJaw.TryGetValue(jawType, out var information) ? information : null;

    public void SetForJaw(JawType jawType, SurgicalGuideDesignInformation information) => _byJaw[jawType] = information;

    // The design information of every jaw it was set for.
    public IEnumerable<SurgicalGuideDesignInformation> GetAll() => _byJaw.Values;
}
