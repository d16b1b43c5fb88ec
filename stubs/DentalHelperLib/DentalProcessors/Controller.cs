// Stand-in for the CAD host's DentalProcessors.Controller: the names and values of the tooth part properties the processors write.
namespace DentalProcessors
{
    public static class Controller
    {
        // The property that marks a tooth part as touched by a surgical guide.
        public const string m_SurgicalGuide = nameof(m_SurgicalGuide);

        public static readonly string TrueValue = bool.TrueString;
    }
}
