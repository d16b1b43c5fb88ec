// Stand-in for the CAD host's number formatting of user input (DentalConfig.UserInputFloat): the value with the given decimals.
namespace DentalConfig
{
    public static class UserInputFloat
    {
        public static string ToString(double value, int decimals, bool trimZeros = false, bool withUnit = false)
        {
            return value.ToString("F" + decimals);
        }
    }
}
