/*
 * Declares one generic filtering call that takes entries, a sequence of predicates and an optional
 * cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Services
{
    public interface IFilteringService
    {
        /// <summary>
        /// The token defaults to none when omitted, and returning IEnumerable leaves open whether
        /// filtering runs eagerly or deferred.
        /// </summary>
        IEnumerable<TEntry> FilterEntries<TEntry>(IEnumerable<TEntry> entries, IEnumerable<Func<TEntry, bool>> activeFilters, CancellationToken cancellationToken = default);
    }
}
