using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Services;

namespace DentalProcessors.Models.AbutmentMarkerMatching.Services
{
    public class FilteringService : IFilteringService
    {
        public IEnumerable<TEntry> FilterEntries<TEntry>(IEnumerable<TEntry> entries, IEnumerable<Func<TEntry, Boolean>> activeFilters, CancellationToken cancellationToken)
        {
            // For abstraction reasons have to do it like this despite the code somewhere else checking prior to it to save performance.
            if (!activeFilters.Any())
            {
                return entries;
            }

            // The filters run here, before the check below. After cancellation every remaining
            // entry fails, and nothing is thrown.
            IEnumerable<TEntry> filteredEntries = entries.Where(entry => activeFilters.All(filter => cancellationToken.IsCancellationRequested ? false : filter(entry))).ToList();

            // Let's not apply any updates early, i.e. with just 50% of the full result.
            return cancellationToken.IsCancellationRequested ? Array.Empty<TEntry>() : filteredEntries;
        }
    }
}
