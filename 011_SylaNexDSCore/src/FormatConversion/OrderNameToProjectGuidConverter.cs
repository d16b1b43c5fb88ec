namespace SylaNex.DSCore.FormatConversion
{
    /// <summary>
    /// Parses the project id from the order name provided by DSCore.
    /// Helps identify and couple existing projects.
    /// </summary>
    internal class OrderNameToProjectGuidConverter
    {
        /// <summary>
        /// The name must split on '/' into exactly two parts, the second a GUID, as in "12345/"
        /// followed by a GUID. Any other shape throws ArgumentException, including an extra slash.
        /// </summary>
        public static Guid Convert(Model.Api.DSCoreOrder order)
        {
            if (string.IsNullOrEmpty(order.Name))
            { 
                throw new ArgumentException("Order has no name provided.");
            }

            // Expected Order name-Format = "%orderId%/%projectId%"
            string[] splitName = order.Name.Split('/');
            if (splitName.Length != 2)
            {
                throw new ArgumentException($"Order name is in unexpected format: '{order.Name}'.");
            }

            if (Guid.TryParse(splitName[1], out Guid projectId))
            {
                return projectId;
            }

            throw new ArgumentException($"Order name is in unexpected format: '{order.Name}'.");
        }
    }
}
