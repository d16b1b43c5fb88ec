// Stand-in for the CAD host's legal document helpers (DentalServices.LegalDoc.LegalDocUtils).
namespace DentalServices.LegalDoc
{
    public static class LegalDocUtils
    {
        // The enum value of that name, else the fallback.
        public static T StringToEnum<T>(string value, T fallback) where T : struct, Enum
        {
            return Enum.TryParse(value, true, out T result) ? result : fallback;
        }
    }
}
