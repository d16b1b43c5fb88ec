// Stand-in for the CAD host's dental arch helpers (SylaNex.Base.Utils.ArchHelper), FDI numbering.
namespace SylaNex.Base.Utils
{
    public static class ArchHelper
    {
        /// <summary>The mesial neighbour of an FDI tooth: one position closer to the midline, across it for central incisors (11 to 21); null at no neighbour.</summary>
        public static string GetMesialToothIdForTooth(string toothId)
        {
            if (!int.TryParse(toothId, out var fdi) || fdi / 10 is < 1 or > 4 || fdi % 10 is < 1 or > 8)
                return null;
            var quadrant = fdi / 10;
            var position = fdi % 10;
            return position > 1 ? $"{quadrant}{position - 1}" : $"{(quadrant % 2 == 1 ? quadrant + 1 : quadrant - 1)}1";
        }
    }
}
