// Stand-in for the CAD host's DentalProcessors.JawRegistrationProcessor, as far as the bite registration device's decoration mesh goes.
using DentalData;

namespace DentalProcessors
{
    public static class JawRegistrationProcessor
    {
        private static readonly HashSet<Jaw> decorationEnabled = new();

        // The decoration comes with a bite registration object.
        public static bool IsBiteDecorationAvailable(Jaw jaw) => jaw != null && jaw.AllPartsOfTypes(ToothPartTypeCollection.JawRegisterObject).Count > 0;

        public static void SetBiteDecorationEnabled(Jaw jaw, bool enabled)
        {
            if (enabled) decorationEnabled.Add(jaw); else decorationEnabled.Remove(jaw);
        }

        public static bool IsBiteDecorationEnabled(Jaw jaw) => decorationEnabled.Contains(jaw);
    }
}
