// Stand-in for the host's import constants (SylaNex.DentalObjects.ImportHelper).
namespace SylaNex.DentalObjects
{
    public static class ImportHelper
    {
        public const string DSCORE_ID = "DSCore";
        public const string InternalOrderIdSeparator = "@";
    }
}
