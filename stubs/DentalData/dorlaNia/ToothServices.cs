// Stand-in for the CAD host's tooth helpers (dorlaNia.ToothServices), FDI numbering.
namespace dorlaNia
{
    public static class ToothServices
    {
        /// <summary>Quadrants 1 and 2 (and 5, 6) are upper, 3 and 4 (and 7, 8) lower.</summary>
        public static Jaws GetJawForTooth(string toothId) =>
            int.TryParse(toothId, out var fdi) ? (fdi / 10) switch { 1 or 2 or 5 or 6 => Jaws.Upper, 3 or 4 or 7 or 8 => Jaws.Lower, _ => Jaws.None } : Jaws.None;
    }
}
