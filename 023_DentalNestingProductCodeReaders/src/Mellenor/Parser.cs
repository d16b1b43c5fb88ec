namespace DentalNesting.ProductCodeReaders.Mellenor
{
    public static class Parser
    {
        /// <summary>
        /// Reads a product code; null when there is none.
        /// </summary>
        public static BlankInfo Parse(string productCode)
        {
            if (string.IsNullOrWhiteSpace(productCode))
                return null;
            return new BlankInfo { ProductCode = productCode.Trim() };
        }
    }
}
