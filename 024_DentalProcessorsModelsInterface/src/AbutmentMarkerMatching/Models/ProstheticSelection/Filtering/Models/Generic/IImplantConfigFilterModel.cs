/*
 * Extends the non-generic filter model with a typed option set and a settable selected option, so
 * a caller can offer choices and store the pick while still using the shared predicate contract.
 */
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Services;
using System.Collections.Generic;
using System.ComponentModel;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models.Generic
{
    public interface IImplantConfigFilterModel<TFilterOption> : IImplantConfigFilterModel, INotifyPropertyChanged
    {
        TFilterOption SelectedOption { get; set; }
        /// <summary>
        /// Read-only, so callers choose through SelectedOption but cannot add or remove options
        /// through this interface.
        /// </summary>
        IReadOnlyCollection<TFilterOption> Options { get; }
    }
}
