// Stand-in for the host's choice list of a nullable boolean (unset, true, false) with display names.
namespace DentalConfig.Utils
{
    public class NullableBooleanWithDisplayName
    {
        public NullableBooleanWithDisplayName(bool? value, string displayName)
        {
            Value = value;
            DisplayName = displayName;
        }

        public bool? Value { get; }

        public string DisplayName { get; }

        public static List<NullableBooleanWithDisplayName> AllBooleanValues =>
            new() { new(null, ""), new(true, bool.TrueString), new(false, bool.FalseString) };
    }
}
