// Stand-in for the CAD host's DentalBaseDotNet.RegistrationResult.
namespace DentalBaseDotNet;

public class RegistrationResult
{
    public Matrix4 Matrix { get; set; } = Matrix4.Identity;
    public double Distance { get; set; }
}
