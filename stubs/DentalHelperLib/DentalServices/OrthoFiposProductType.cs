// Stand-in for the CAD host's DentalServices.OrthoFiposProductType: the FIPOS product a tooth alignment is planned with.
namespace DentalServices
{
    public enum OrthoFiposProductType
    {
        Default,
        Go,
        GoPlus,
        Comprehensive,
    }
}
