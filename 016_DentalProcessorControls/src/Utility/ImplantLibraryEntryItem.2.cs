/*
 * Wraps a library entry, or a keyword and display pair when there is no entry, as a bindable list
 * item that views group into an empty slot, favorites and all entries. Text and keyword come from
 * the entry when it is set, otherwise from the pair. Flag setters raise change events, including
 * for the combined favorite flag, so bound views refresh.
 */
using DentalConfig.GenericLibrary;
using DentalData;
using System.Collections.Generic;
using System.ComponentModel;

namespace DentalProcessorControls.Utility
{
    public class ImplantLibraryEntryItem : INotifyPropertyChanged
    {
        public ImplantLibraryEntry Entry { get; set; }
        private string _DisplayInformation;
        /// <summary>
        /// With an entry, this returns the text copied from it at construction; without one, the
        /// pair's text wins if a pair is set, otherwise the stored text.
        /// </summary>
        public string DisplayInformation { get { return Entry == null ? (NameAndKeyword == null ? _DisplayInformation : NameAndKeyword.Value.DisplayInformation) : _DisplayInformation; } set { _DisplayInformation = value; } }
        public KeywordAndDisplayInformation? NameAndKeyword { get; set; }
        public string Keyword
        {
            get
            {
                return Entry == null ? (NameAndKeyword == null ? null : NameAndKeyword.Value.Keyword) : ((IImplantLibraryEntry)Entry).Keyword;
            }
        }

        public string FullDirectoryNameOrKeyword { get { return Entry == null ? Keyword : Entry.FullDirectoryName; } }
        public System.Collections.Generic.ICollection<string> CategoriesForGrouping
        {
            get
            {
                // Empty entries get an empty-string group. Only the duplicate flag selects the
                // favorites group, so an item with just IsFavorite set still lands under all
                // entries.
                if (IsEmptyEntry) return new List<string>() { "" };
                if (!IsFavoriteDuplicate) return new List<string>() { DentalConfig.ConfigBase.Translation["LibraryFavoritesControl.AllEntries"] };
                return new List<string>() { DentalConfig.ConfigBase.Translation["LibraryFavoritesControl.Favorites"] };
            }
        }
        /// <summary>
        /// Sort keys where 0 puts favorite duplicates, and empty entries, ahead of the rest.
        /// </summary>
        public int CategoryIndex { get { return IsFavoriteDuplicate ? 0 : 1; } }
        public int EmptyIndex { get { return IsEmptyEntry ? 0 : 1; } }
        private bool _isFavorite;
        public bool IsFavorite { get { return _isFavorite; } set { _isFavorite = value; RaisePropertyChanged("IsFavorite"); RaisePropertyChanged("IsFavoriteOrDuplicate"); } }
        private bool _isFavoriteDuplicate;
        public bool IsFavoriteDuplicate { get { return _isFavoriteDuplicate; } set { _isFavoriteDuplicate = value; RaisePropertyChanged("IsFavoriteDuplicate"); RaisePropertyChanged("IsFavoriteOrDuplicate"); } }
        private bool _isEmptyEntry;
        public bool IsEmptyEntry { get { return _isEmptyEntry; } set { _isEmptyEntry = value; RaisePropertyChanged("IsEmptyEntry"); } }
        /// <summary>
        /// True, wenn der Eintrag ein Favoriteneintrag ist oder er duplizierter Favoriteneintrag ist
        /// </summary>
        public bool IsFavoriteOrDuplicate { get { return _isFavorite || _isFavoriteDuplicate; } set { IsFavorite = value; RaisePropertyChanged("IsFavorite"); RaisePropertyChanged("IsFavoriteOrDuplicate"); } }
        public ImplantLibraryEntryItem(ImplantLibraryEntry entry)
        {
            Entry = entry;
            if (entry != null) DisplayInformation = ((IImplantLibraryEntry)entry).DisplayInformation;
        }

        /// <summary>
        /// Builds a copy marked as favorite or not; the duplicate flag is not copied and starts
        /// false. A null item throws when its Entry is read.
        /// </summary>
        public ImplantLibraryEntryItem(ImplantLibraryEntryItem entryitem, bool isFavorite) : this(entryitem.Entry)
        {
            IsFavorite = isFavorite;
            IsEmptyEntry = entryitem.IsEmptyEntry;
            // A missing pair is left as null rather than copied.
            if (entryitem.NameAndKeyword.HasValue) NameAndKeyword = entryitem.NameAndKeyword;
        }

        public ImplantLibraryEntryItem(KeywordAndDisplayInformation entry)
        {
            Entry = null;
            this.NameAndKeyword = entry;
        }

        public override string ToString()
        {
            return DisplayInformation;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // The local copy keeps a handler removed after the null check from being invoked as
            // null.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
