using DentalConfig.ComponentModel;
using DentalData;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models.Generic;
using System;
using System.Collections.Generic;
#pragma warning disable IDE0130 // Restore compatibility, do not change namespace
namespace DentalProcessors.Models.AbutmentMarkerMatching.Models.Generic;


/// <summary>
/// The default predicate accepts every implant config. CanBeDisabled is always false because its
/// field is readonly and set to false.
/// </summary>
internal class ImplantConfigFilterModel<TFilterOption> : NotifyPropertyChangedBase, IImplantConfigFilterModel<TFilterOption>
{
    private readonly bool canBeDisabled = false;

    public TFilterOption? SelectedOption { get; set; }

    public IReadOnlyCollection<TFilterOption> Options { get; }

    public Func<ImplantConfig, bool> FilterPredicate { get; set; } = _ => true;

    public bool CanBeDisabled { get => this.canBeDisabled; }
}
