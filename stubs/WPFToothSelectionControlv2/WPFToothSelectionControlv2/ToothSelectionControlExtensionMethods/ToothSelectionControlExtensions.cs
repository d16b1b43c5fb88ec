// Stand-in for the CAD host's WPFToothSelectionControlv2.ToothSelectionControlExtensionMethods: access to the chart's teeth by FDI number.
namespace WPFToothSelectionControlv2.ToothSelectionControlExtensionMethods
{
    public static class ToothSelectionControlExtensions
    {
        private static readonly int[] Quadrants = { 1, 2, 3, 4 };

        // The chart entries of all 32 teeth.
        public static List<ToothControl> GetToothControls(this ToothSelectionControl control) =>
            Quadrants.SelectMany(q => Enumerable.Range(1, 8).Select(p => control[(q * 10 + p).ToString()])).ToList();

        public static ToothControl Get(this ToothSelectionControl control, int toothNumber) => control[toothNumber.ToString()];
    }
}
