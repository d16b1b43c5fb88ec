namespace DentalNesting.ProductCodeReaders
{
    /// <summary>
    /// What a product code reader read from the product code of a blank.
    /// </summary>
    public class BlankInfo
    {
        public string ProductCode { get; set; }
    }
}
