// Stand-in for the CAD host's DentalProcessors.DentalCaseDataContext: the case data behind a scene (the points the user selected).
using Point = System.Windows.Point;

namespace DentalProcessors
{
    public class DentalCaseDataContext
    {
        public SelectedPointList SelectedPoints { get; } = new SelectedPointList();

        // Reads the case data again from the host; the host's case store is absent, the data kept here stays.
        public void Restore()
        {
        }

        // The selected points, with the numbers of the teeth they lie on (held).
        public class SelectedPointList : List<Point>
        {
            public List<int> ToothNumbers { get; } = new List<int>();

            public bool Contains(int toothNumber) => ToothNumbers.Contains(toothNumber);
        }
    }
}
