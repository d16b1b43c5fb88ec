// Stand-in for the CAD host's DentalConfig.ProductNameRestrictions: this build enforces no product name.
namespace DentalConfig
{
    public static class ProductNameRestrictions
    {
    }
}
