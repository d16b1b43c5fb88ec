// Stand-in for the CAD host's DentalServices.Orthodontics.OrthoService: the ortho service's keys in a jaw's user parameters.
namespace DentalServices.Orthodontics
{
    public static class OrthoService
    {
        public const string ORTHO_MODEL_EXISTS = "OrthoService.OrthoModelExists";
    }
}
