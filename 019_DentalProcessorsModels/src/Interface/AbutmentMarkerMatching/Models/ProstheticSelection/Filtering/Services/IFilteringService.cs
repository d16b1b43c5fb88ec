/*
 * Filters entries by a set of predicates, with a cancellation token that can end the filtering
 * early.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Services
{
    public interface IFilteringService
    {
        IEnumerable<TEntry> FilterEntries<TEntry>(IEnumerable<TEntry> entries, IEnumerable<Func<TEntry, Boolean>> activeFilters, CancellationToken cancellationToken);
    }
}
