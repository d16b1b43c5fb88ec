/*
 * A named sort option that holds a property name and direction and exposes a command asking the
 * shared collection sorter to sort by them.
 */
using DentalGUIHelper;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Xml.Serialization;


namespace DentalProcessorControls.NestingControls
{
    public class SortPropertyEntry
    {
        public ICommand SortCommand { get { return _sortCommand; } }

        public SortPropertyEntry( string displayName, string propertyName, CollectionSorter collectionSorter )
            : this( displayName, propertyName, ListSortDirection.Ascending, collectionSorter )
        {

        }
        public SortPropertyEntry( string displayName, string propertyName, ListSortDirection sortDirection, CollectionSorter collectionSorter )
        {
            // A sorter is required because the command calls it on every execution. The message
            // string is passed as the exception's parameter name.
            if( collectionSorter == null ) throw new ArgumentNullException( "collectionSorter cannot be null" );

            DisplayName   = displayName;
            PropertyName  = propertyName;
            SortDirection = sortDirection;
            _collectionSorter = collectionSorter;

            // The command is created once per entry and runs ExecuteSort, which ignores the
            // command parameter.
            _sortCommand      = new RelayCommand( ExecuteSort );
        }

        RelayCommand      _sortCommand;
        CollectionSorter _collectionSorter;

        private void ExecuteSort( object o )
        {
            // Both properties are read when the command runs, so changing SortDirection or
            // PropertyName after construction changes what later executions sort by.
            _collectionSorter.Sort( this.PropertyName, this.SortDirection );
        }

        public ListSortDirection SortDirection {get; set;}
        public string            DisplayName {get; set;}
        public string            PropertyName {get; set;}
    }
}
