// Stand-in for the CAD host's DentalBaseDotNet.Registration3DSettings, the parameters of a best-fit registration.
namespace DentalBaseDotNet;

public class Registration3DSettings
{
    public Registration3DSettings(object mask, int iterations, double tolerance, OBox3 searchBox, int mode, Vec3 direction, bool onlyRotation,
        int a, int b, int c, object d, object e, object f, object g, double maximalSearchRange, double maximalOverlap)
    {
        Iterations = iterations;
        Tolerance = tolerance;
        SearchBox = searchBox;
        Direction = direction;
        MaximalSearchRange = maximalSearchRange;
        MaximalOverlap = maximalOverlap;
    }

    public Registration3DSettings(int iterations, double stopError, double maximalSearchRange, double maximalOverlap)
    {
        Iterations = iterations;
        Tolerance = stopError;
        MaximalSearchRange = maximalSearchRange;
        MaximalOverlap = maximalOverlap;
    }

    // Whether the iterations are shown while the fit runs, and the feature label the moving model is restricted to.
    public int visualizationType { get; set; }
    public int restrict_to_these_feature_labels_in_moving_model { get; set; }

    public int Iterations { get; }
    public double Tolerance { get; }
    public OBox3 SearchBox { get; }
    public Vec3 Direction { get; }
    public double MaximalSearchRange { get; }
    public double MaximalOverlap { get; }
}
