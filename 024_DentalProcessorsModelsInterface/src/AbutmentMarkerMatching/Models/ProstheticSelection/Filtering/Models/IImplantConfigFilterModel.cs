/*
 * Sets the base contract for implant config filters: a predicate over ImplantConfig, a flag for
 * whether the filter may be switched off, and change notification.
 */
using DentalData;
using System;
using System.ComponentModel;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models
{
    public interface IImplantConfigFilterModel : INotifyPropertyChanged
    {
        Func<ImplantConfig, bool> FilterPredicate { get; }
        bool CanBeDisabled { get; }
    }
}
