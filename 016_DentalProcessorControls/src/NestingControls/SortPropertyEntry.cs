/*
 * Describes one sort option, a display name plus the property and direction to sort by, with a
 * command that asks the shared CollectionSorter to sort.
 */
using DentalGUIHelper;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace DentalProcessorControls.NestingControls
{
    public class SortPropertyEntry
    {
        private RelayCommand _sortCommand;
        public ICommand SortCommand { get{ return _sortCommand; } }
        private CollectionSorter _collectionSorter;

        #region C'tors

        public SortPropertyEntry(string displayName, string propertyName, CollectionSorter collectionSorter) :
            this(displayName, propertyName, ListSortDirection.Ascending, collectionSorter)
        {
        }
        public SortPropertyEntry(string displayName, string propertyName, ListSortDirection sortDirection, CollectionSorter collectionSorter)
        {
            // A sorter is required because the command calls it unconditionally.
            if (collectionSorter == null)
                throw new ArgumentNullException("collectionSorter cannot be null");

            DisplayName = displayName;
            PropertyName = propertyName;
            SortDirection = sortDirection;

            _collectionSorter = collectionSorter;
            _sortCommand = new RelayCommand(ExecuteSort);
        }
        #endregion

        #region properties

        /// <summary>
        /// Settable, so a caller can flip the direction between runs.
        /// </summary>
        public ListSortDirection SortDirection { get; set; }
        public string DisplayName { get; set; }
        public string PropertyName { get; set; }
        #endregion

        #region Commands
        /// <summary>
        /// Reads PropertyName and SortDirection when run, so changing them after construction
        /// changes the next sort.
        /// </summary>
        private void ExecuteSort(object o)
        {
             _collectionSorter.Sort(this.PropertyName, this.SortDirection);
        }
        #endregion
    }
}
