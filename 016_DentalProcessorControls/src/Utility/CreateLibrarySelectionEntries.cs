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
    }
}
