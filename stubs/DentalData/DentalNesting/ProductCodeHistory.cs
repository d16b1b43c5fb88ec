// Stand-in for the CAD host's DentalNesting.ProductCodeHistory: the product codes used before production.
namespace DentalNesting
{
    public class ProductCodeHistory
    {
        public static ProductCodeHistory Instance { get; } = new ProductCodeHistory();

        // Whether a blank needs its product code before production (a setting of the host; off unless set).
        public bool ProductCodeCheckBeforeProductionRequired { get; set; }

        public bool IsProductCodeCheckBeforeProductionRequired() => ProductCodeCheckBeforeProductionRequired;
    }
}
