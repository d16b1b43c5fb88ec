// Stand-in for the host's tooth services (solverenScanManager.ToothServices): FDI tooth ids, quadrants 1-2 upper and 3-4 lower.
namespace solverenScanManager
{
    public static class ToothServices
    {
        public static List<string> GetTeethInJaw(Jaws jaw, bool excludeThirdMolars)
        {
            int[] quadrants = jaw == Jaws.Upper ? new[] { 1, 2 } : new[] { 3, 4 };
            int last = excludeThirdMolars ? 7 : 8;
            return quadrants.SelectMany(q => Enumerable.Range(1, last).Select(p => (q * 10 + p).ToString())).ToList();
        }

        public static Jaws GetJawForTooth(string toothId) => int.Parse(toothId) / 10 <= 2 ? Jaws.Upper : Jaws.Lower;

        // The central incisor's mesial neighbour is the central incisor across the midline.
        public static string GetMesialToothIdForTooth(string toothId)
        {
            int quadrant = int.Parse(toothId) / 10, position = int.Parse(toothId) % 10;
            if (position > 1)
                return (quadrant * 10 + position - 1).ToString();
            return ((quadrant % 2 == 1 ? quadrant + 1 : quadrant - 1) * 10 + 1).ToString();
        }

        // Quadrants 1 and 4 face each other, as do 2 and 3.
        public static string GetAntagonistToothNumber(string toothId)
        {
            if (!int.TryParse(toothId, out int number) || number / 10 < 1 || number / 10 > 4)
                return null;
            int[] opposite = { 0, 4, 3, 2, 1 };
            return (opposite[number / 10] * 10 + number % 10).ToString();
        }
    }
}
