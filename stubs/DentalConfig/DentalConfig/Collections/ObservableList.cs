// Stand-in for the CAD host's DentalConfig.Collections.ObservableList: an observable collection that can add several items.
using System.Collections.ObjectModel;

namespace DentalConfig.Collections
{
    public class ObservableList<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
                Add(item);
        }
    }
}
