// Stand-in for the CAD host's DentalData.TeethNumberer: finds and numbers the teeth on a jaw scan (no detection kernel here).
namespace DentalData;

public class TeethNumberer
{
    public enum AutoDetectionType
    {
        OFF
    }

    public class NumberingParameters
    {
    }

    // The numbering parameters the user set for the current case.
    public static NumberingParameters NumberingParams { get; set; } = new NumberingParameters();

    // Detects the teeth to number; no detection kernel here, so nothing is found.
    public Task PerformAutoDetectionAsync(AutoDetectionType type, List<Tooth> teeth, System.Windows.Controls.ProgressBar overrideProgressbar = null) => Task.CompletedTask;

    public NumberingParameters Parameters { get; private set; }

    public void UpdateParametersAndReNumberTeeth(NumberingParameters parameters) => Parameters = parameters;
}
