/*
 * Interface for sorting by a property name in a given direction.
 */
namespace DentalProcessorControls.NestingControls
{
    using System.ComponentModel;

    public interface CollectionSorter
    {
        void Sort(string propertyName, ListSortDirection direction);
    }
}
