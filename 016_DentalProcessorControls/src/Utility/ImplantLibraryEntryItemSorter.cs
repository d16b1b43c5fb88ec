/*
 * Orders ImplantLibraryEntryItem objects for a list view: empty placeholders first, then favorite
 * duplicates, then the rest. Ties are broken by the SortBy mode chosen at construction.
 */
using System;
using System.Collections;
using System.IO;

namespace DentalProcessorControls.Utility;

public class ImplantLibraryEntryItemSorter : IComparer
{
	private SortBy _sortBy;

	public ImplantLibraryEntryItemSorter( SortBy method )
	{
		_sortBy = method;
	}

	public int Compare( object x, object y )
	{
		var ilei1 = x as ImplantLibraryEntryItem;
		var ilei2 = y as ImplantLibraryEntryItem;

		if( ilei1 != null && ilei2 != null )
		{
			// Lower index sorts first, so an empty entry (0) precedes a normal one (1) before
			// categories are compared.
			int cmp = ilei1.EmptyIndex.CompareTo( ilei2.EmptyIndex);
			if( cmp == 0 )
			{
				cmp = ilei1.CategoryIndex.CompareTo( ilei2.CategoryIndex );
                if (cmp == 0)
                {
                    switch (_sortBy)
                    {
                        case SortBy.DisplayInformation:
                            {
                                // Culture-sensitive comparison; the first item's
                                // DisplayInformation must not be null.
                                cmp = ilei1.DisplayInformation.CompareTo(ilei2.DisplayInformation);
                                break;
                            }
                        case SortBy.DirectoryNameOrKeywordOrdinalIgnoreCase:
                            {
                                // Only the last path segment counts, so "Implants\Straight"
                                // compares as "Straight", while a keyword without separators
                                // compares whole. Any other SortBy value leaves cmp at 0.
                                string p1 = Path.GetFileName(ilei1.FullDirectoryNameOrKeyword);
                                string p2 = Path.GetFileName(ilei2.FullDirectoryNameOrKeyword);
                                cmp = StringComparer.OrdinalIgnoreCase.Compare(p1, p2);
                                break;
                            }
                    }
                }
			}

			return cmp;
		}

		// When either object is not an item, this falls back to a case-insensitive ordinal
		// comparison.
		return StringComparer.OrdinalIgnoreCase.Compare( x, y );
	}

	public enum SortBy { DisplayInformation = 0, DirectoryNameOrKeywordOrdinalIgnoreCase = 1};
}
