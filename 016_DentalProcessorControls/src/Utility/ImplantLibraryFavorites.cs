/*
 * Keeps one process-wide cache of favourite implants read from an XML file in the user settings
 * directory. On load, the cache is dropped and reread when the file's UTC last write time differs
 * from the time recorded at the last load or save. Save writes the cache and records the new time,
 * so the program's own writes do not cause a reload. ImplantLibraryEntryItemSorter orders library
 * items by EmptyIndex, then CategoryIndex, then a chosen key.
 */
using DentalConfig;
using DentalData;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;

namespace DentalProcessorControls.Utility
{
    /// <summary>
    /// a singleton class to store the favourite implants. Not for serialization!
    /// </summary>
    internal class ImplantLibraryFavorites
    {
        /// <summary>
        /// Static datastructure of ImplantLibraryFavorites
        /// </summary>
        public static ProjectFileXML.ImplantLibraryFavourites _implantLibraryFavorites = null; //lazy loaded

        /// <summary>
        /// Files last write time stamp
        /// </summary>
        public static DateTime _implantLibraryFavoritesLastWriteTimeUTC = DateTime.MinValue;

        /// <summary>
        /// Filename of the favorites storage
        /// </summary>
        private static string ImplantLibraryFavoriteFilename
        {
            get
            {
                // The path is joined with a backslash, so the directory setting is expected
                // without a trailing separator.
                return Config.ApplicationSettings.UserSettingsStorageDir + "\\ImplantLibraryFavourites.xml";
            }
        }

        /// <summary>
        /// Load Implant Library Favorites
        /// </summary>
        public static void LoadImplantLibraryFavorites()
        {
            // Holds the previous cache so it can be restored if the reread fails or the file is
            // gone.
            var newData = _implantLibraryFavorites;

            if (_implantLibraryFavorites != null)
            {
                // Errors while checking the file time are swallowed and the current cache is kept.
                try
                {
                    if (System.IO.File.Exists(ImplantLibraryFavoriteFilename))
                    {
                        var fileTimestamp = System.IO.File.GetLastWriteTimeUtc(ImplantLibraryFavoriteFilename);
                        // Any difference counts as a change, including the DateTime.MinValue start
                        // value.
                        if (fileTimestamp != _implantLibraryFavoritesLastWriteTimeUTC)
                        {
                            //file have changed, need to reload, nulify current cache
                            _implantLibraryFavorites = null;
                        }
                    }
                }
                catch { }
            }

            if (_implantLibraryFavorites == null)
            {
                // ^ in case that the cache is null we need to load the data
                try
                {
                    if (System.IO.File.Exists(ImplantLibraryFavoriteFilename))
                    {
                        var afd = ConfigBase.GetXmlSerializer(typeof(ProjectFileXML.ImplantLibraryFavourites));
                        using (System.IO.FileStream sr = new System.IO.FileStream(ImplantLibraryFavoriteFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                        {
                            // The time is recorded before deserializing; if deserializing throws,
                            // the old cache is restored but keeps this new time, so the file is
                            // not retried until it changes again.
                            _implantLibraryFavoritesLastWriteTimeUTC = System.IO.File.GetLastWriteTimeUtc(ImplantLibraryFavoriteFilename);
                            _implantLibraryFavorites = (ProjectFileXML.ImplantLibraryFavourites)afd.Deserialize(sr);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorReporting.HandleException(new Exception("Error loading ImplantLibraryFavouriteFilename", ex), true);
                }
                // After this block the cache is never null: it holds either the old data or a new
                // empty object when no file exists yet.
                if (_implantLibraryFavorites == null)
                {
                    if (newData != null)
                    {
                        //there is an existing map (from before) but it might have changed => reuse it
                        _implantLibraryFavorites = newData;
                    }
                    else
                    {
                        //new map must be created
                        _implantLibraryFavorites = new ProjectFileXML.ImplantLibraryFavourites();
                    }
                }
            }
        }

        /// <summary>
        /// save Implant Library Favorites
        /// </summary>
        public static void SaveImplantLibraryFavorites()
        {
            // Nothing is written before a load has filled the cache.
            if (_implantLibraryFavorites == null)
            {
                return;
            }
            try
            {
                var xssc = ConfigBase.GetXmlSerializer(typeof(ProjectFileXML.ImplantLibraryFavourites));
                // FileMode.Create replaces an existing file or creates a new one.
                using (var fs = new FileStream(ImplantLibraryFavoriteFilename, FileMode.Create))
                {
                    xssc.Serialize(fs, _implantLibraryFavorites);
                }
                _implantLibraryFavoritesLastWriteTimeUTC = System.IO.File.GetLastWriteTimeUtc(ImplantLibraryFavoriteFilename);
            }
            catch (Exception e)
            {
                // A failed write is reported and the recorded time is left unchanged.
                ErrorReporting.HandleException(e, true);
            }
        }
    }

    /// <summary>
    /// only temporary for implant Library... some extra handling requred to sort numbers correctly
    /// </summary>
    public class ImplantLibraryEntryItemSorter : IComparer
    {
        public enum SortBy
        {
            DisplayInformation,
            DirectoryNameOrKeywordOrdinalIgnoreCase
        }

        private SortBy _sortBy;

        public ImplantLibraryEntryItemSorter(SortBy method)
        {
            _sortBy = method;
        }


        public int Compare(object x, object y)
        {
            if (x is ImplantLibraryEntryItem && y is ImplantLibraryEntryItem)
            {
                // Items are ordered by EmptyIndex first and CategoryIndex second, so categories 1
                // and 2 give -1 whatever their names are; the chosen key only breaks ties.
                var a = x as ImplantLibraryEntryItem;
                var b = y as ImplantLibraryEntryItem;
                if (a != null && b != null)
                {
                    //category sorting has priority
                    int ret = a.EmptyIndex.CompareTo(b.EmptyIndex);

                    if (ret == 0)
                    {
                        //category sorting has priority
                        ret = a.CategoryIndex.CompareTo(b.CategoryIndex);

                        if (ret == 0)
                        {
                            // A SortBy value outside the two cases leaves ret at 0, so such items
                            // compare equal.
                            switch (_sortBy)
                            {
                                case SortBy.DisplayInformation:
                                    ret = a.DisplayInformation.CompareTo(b.DisplayInformation);
                                    break;
                                case SortBy.DirectoryNameOrKeywordOrdinalIgnoreCase:
                                    // Only the last path segment is compared, e.g. "C:\a\Zeta" and
                                    // "D:\Alpha" put Alpha first.
                                    var nameA = Path.GetFileName(a.FullDirectoryNameOrKeyword);
                                    var nameB = Path.GetFileName(b.FullDirectoryNameOrKeyword);
                                    ret = StringComparer.OrdinalIgnoreCase.Compare(nameA, nameB);
                                    break;
                            }
                        }
                    }
                    return ret;
                }
            }
            // Items of other types, or a mix of types, fall back to StringComparer's object
            // comparison, which compares two strings ordinally and ignores case.
            return StringComparer.OrdinalIgnoreCase.Compare(x, y);
        }
    }
}
