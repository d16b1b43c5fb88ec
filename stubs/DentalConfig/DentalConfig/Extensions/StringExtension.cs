// Stand-in for the CAD host's DentalConfig.Extensions.StringExtension, string tests.
namespace DentalConfig.Extensions
{
    public static class StringExtension
    {
        public static bool IsNotNullNorEmpty(string s) => !string.IsNullOrEmpty(s);
    }
}
