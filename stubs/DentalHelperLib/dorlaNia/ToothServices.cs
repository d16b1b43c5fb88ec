// Stand-in for the CAD host's tooth number services (dorlaNia.ToothServices).
namespace dorlaNia
{
    public static class ToothServices
    {
        /// <summary>
        /// Position of an FDI tooth along the arches, 1 (18) to 16 (28) and 17 (38) to 32 (48); other numbers stay as they are.
        /// </summary>
        public static int TOOTH_NUMBER_TO_EXTENDED(int toothNumber)
        {
            int quadrant = toothNumber / 10, tooth = toothNumber % 10;
            if (tooth < 1 || tooth > 8)
                return toothNumber;
            return quadrant switch
            {
                1 => 9 - tooth,
                2 => 8 + tooth,
                3 => 25 - tooth,
                4 => 24 + tooth,
                _ => toothNumber
            };
        }

        /// <summary>Quadrants 1 and 2 (and 5, 6) are upper, 3 and 4 (and 7, 8) lower.</summary>
        public static Jaws GetJawForTooth(string toothId) =>
            int.TryParse(toothId, out var fdi) ? (fdi / 10) switch { 1 or 2 or 5 or 6 => Jaws.Upper, 3 or 4 or 7 or 8 => Jaws.Lower, _ => Jaws.None } : Jaws.None;
    }
}
