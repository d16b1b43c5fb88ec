// Stand-in for the host's string extension methods (DentalConfig.Extensions).
namespace DentalConfig.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool IsNotNullNorEmpty(this string value) => !string.IsNullOrEmpty(value);
    }
}
