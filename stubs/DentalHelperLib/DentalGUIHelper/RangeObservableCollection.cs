// Stand-in for the CAD host's DentalGUIHelper.RangeObservableCollection: an observable collection that takes several items at once.
namespace DentalGUIHelper
{
    public class RangeObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
                Add(item);
        }
    }
}
