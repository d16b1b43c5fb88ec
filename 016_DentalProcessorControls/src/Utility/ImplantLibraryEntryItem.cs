/*
 * Wraps one implant library row for a favorites list. The row is backed either by an
 * ImplantLibraryEntry or by a bare KeywordAndDisplayInformation value, and its display text,
 * keyword and directory are taken from whichever is present, preferring the entry. Flags for
 * favorite, favorite duplicate and empty placeholder drive CategoriesForGrouping, plus the
 * CategoryIndex and EmptyIndex values that ImplantLibraryEntryItemSorter orders by. The flag
 * setters raise PropertyChanged so bound views refresh.
 */
using System.Collections.Generic;
using System.ComponentModel;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalData;

namespace DentalProcessorControls.Utility;

public class ImplantLibraryEntryItem : INotifyPropertyChanged
{
	public ImplantLibraryEntry Entry { get; set; }

	/// <summary>
	/// Filled from the entry by the first constructor; stays null for items built from a
	/// KeywordAndDisplayInformation unless assigned.
	/// </summary>
	private string _DisplayInformation = null;

	public string DisplayInformation
	{
		// With an entry the stored text wins; without one the struct's text is used, and the
		// stored value is returned only when neither exists.
		get {
			if( Entry != null )
				return _DisplayInformation;

			if( NameAndKeyword.HasValue )
				return NameAndKeyword.Value.DisplayInformation;

			return _DisplayInformation;
		}
		set {
			_DisplayInformation = value;
		}
	}

	public KeywordAndDisplayInformation? NameAndKeyword { get; set; }

	public string Keyword
	{
		get {
			// Read through the IImplantLibraryEntry interface; null when the item has neither an
			// entry nor a struct.
			if( Entry != null )
				return ((IImplantLibraryEntry)Entry).Keyword;

			if( NameAndKeyword.HasValue )
				return NameAndKeyword.Value.Keyword;

			return null;
		}
	}

	public string FullDirectoryNameOrKeyword
	{
		get {
			if( Entry != null )
				return Entry.FullDirectoryName;

			return Keyword;
		}
	}

	private bool _isFavorite = false;
	private bool _isFavoriteDuplicate = false;
	private bool _isEmptyEntry = false;

    public ICollection<string> CategoriesForGrouping {
        get {
            // Empty placeholders form their own unnamed group; favorite duplicates go under the
            // translated Favorites heading, everything else under All Entries.
            if (IsEmptyEntry )
                return new List<string>() { "" };
            return
                !IsFavoriteDuplicate
                    ? new List<string>() { ConfigBase.Translation["LibraryFavoritesControl.AllEntries"] }
                    : new List<string>() { ConfigBase.Translation["LibraryFavoritesControl.Favorites"] };
        }
    }

    //needed for sorting
    public int CategoryIndex => !IsFavoriteDuplicate ? 1 : 0;
    /// <summary>
    /// Zero for the empty placeholder, so the sorter puts it ahead of every other row.
    /// </summary>
    public int EmptyIndex => !IsEmptyEntry ? 1 : 0;
    public bool IsFavorite
	{
		get {
			return _isFavorite;
		}
		set {
			_isFavorite = value;
			RaisePropertyChanged( "IsFavorite" );
			RaisePropertyChanged( "IsFavoriteOrDuplicate" );
		}
	}

	public bool IsFavoriteDuplicate
	{
		get {
			return _isFavoriteDuplicate;
		}
		set {
			_isFavoriteDuplicate = value;
			RaisePropertyChanged( "IsFavoriteDuplicate" );
			RaisePropertyChanged( "IsFavoriteOrDuplicate" );
		}
	}
    public bool IsEmptyEntry
    {
        get {
            return _isEmptyEntry;
        }
        set {
            _isEmptyEntry = value;
            RaisePropertyChanged( "IsEmptyEntry" );
        }
    }
    public bool IsFavoriteOrDuplicate
	{
		get
		{
			return this._isFavorite || this._isFavoriteDuplicate;
		}
		// Writes only IsFavorite and leaves IsFavoriteDuplicate untouched, so the getter keeps
		// returning true for a duplicate even after false is assigned.
		set { 
			this.IsFavorite = value;
			this.RaisePropertyChanged( "IsFavorite" );
			this.RaisePropertyChanged( "IsFavoriteOrDuplicate" );
		}
	}

	public ImplantLibraryEntryItem( ImplantLibraryEntry entry )
	{
		// A null entry leaves both Entry and DisplayInformation null.
		if( entry == null )
			return;

		Entry = entry;

		DisplayInformation = ((IImplantLibraryEntry)entry).DisplayInformation;
	}

	/// <summary>
	/// Copies the entry, empty flag and keyword struct from entryitem, which must not be null. The
	/// favorite flag comes from isFavorite, and IsFavoriteDuplicate stays false.
	/// </summary>
	public ImplantLibraryEntryItem( ImplantLibraryEntryItem entryitem, bool isFavorite )
		: this( entryitem.Entry )
	{
		IsFavorite = isFavorite;
		IsEmptyEntry = entryitem.IsEmptyEntry;
		if( entryitem.NameAndKeyword != null )
			NameAndKeyword = entryitem.NameAndKeyword.Value;
	}

	public ImplantLibraryEntryItem( KeywordAndDisplayInformation entry )
	{
		Entry = null;
		NameAndKeyword = entry;
	}

	public override string ToString()
	{
		return DisplayInformation;
	}

	public event PropertyChangedEventHandler PropertyChanged;

	protected virtual void RaisePropertyChanged( string propertyName )
	{
		// The local copy means a handler removed between the null check and the call cannot cause
		// a null invocation.
		PropertyChangedEventHandler handler = PropertyChanged;
		if( handler != null )
		{
			handler( this, new PropertyChangedEventArgs( propertyName ) );
		}
	}
}
