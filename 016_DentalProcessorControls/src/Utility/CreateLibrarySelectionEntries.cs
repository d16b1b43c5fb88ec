namespace DentalProcessorControls.Utility
{
    /// <summary>
    /// Builds the combo box entries of a library selection.
    /// </summary>
    public static class CreateLibrarySelectionEntries
    {
        /// <summary>
        /// A ToothLibraryComboBoxEntry for a tooth library, a plain LibraryComboBoxEntry for any other library entry,
        /// named after the entry. The entry's preview data is not read here.
        /// </summary>
        public static LibraryComboBoxEntry CreateLibraryComboboxEntry(object libraryEntry, object device, bool skipLoadData)
        {
            if (libraryEntry is ToothLibrary toothLibrary)
            {
                return new ToothLibraryComboBoxEntry { LibraryEntry = toothLibrary, Name = toothLibrary.Name };
            }

            return new LibraryComboBoxEntry { LibraryEntry = libraryEntry, Name = libraryEntry?.ToString() };
        }
    
        /// <summary>
        /// The library entries for the teeth a loader can supply (the library found for them, and the copy-segmented
        /// entries when they are shown), with the entry that fits the parts to edit, else the parts from the libraries,
        /// else the teeth (null when none fits).
        /// </summary>
        public static Tuple<List<ToothLibraryComboBoxEntry>, ToothLibraryComboBoxEntry> CreateEntriesAndSelected(List<Tooth> available, List<Tooth> teeth,
            List<ToothPart> partsToEdit, List<ToothPart> partsFromLibraries, bool showCopySegmentedSelection)
        {
            var libraries = new List<ToothLibrary>();
            var found = ToothLibrary.FindToothLibraryByTeeth(available ?? new List<Tooth>());
            if (found != null)
                libraries.Add(found);
            if (showCopySegmentedSelection)
            {
                libraries.Add(ToothLibrary.ToothLibraryCopySegmentedTooth);
                libraries.Add(ToothLibrary.ToothLibraryCopySegmentedToothAlignment);
            }

            var entries = new System.Collections.ObjectModel.ObservableCollection<ToothLibraryComboBoxEntry>(libraries.Select(l => (ToothLibraryComboBoxEntry)CreateLibraryComboboxEntry(l, device: null, skipLoadData: false)));

            int index = -1;
            if (partsToEdit != null && partsToEdit.Count > 0)
                index = ToothLibraryComboBoxEntry.GetSelectedLibraryIndex(entries, partsToEdit);
            if (index < 0 && partsFromLibraries != null && partsFromLibraries.Count > 0)
                index = ToothLibraryComboBoxEntry.GetSelectedLibraryIndex(entries, partsFromLibraries);
            if (index < 0 && teeth != null && teeth.Count > 0)
                index = ToothLibraryComboBoxEntry.GetSelectedLibraryIndex(entries, teeth);

            return Tuple.Create(entries.ToList(), index >= 0 && index < entries.Count ? entries[index] : null);
        }
}
}
