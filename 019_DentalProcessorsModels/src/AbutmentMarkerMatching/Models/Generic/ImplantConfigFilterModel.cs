/*
 * Stores one filter's selected option, its fixed option list and a predicate over implant configs.
 * The predicate defaults to accepting every config and can be replaced later. Whether the filter
 * may be disabled is set once in the constructor and exposed read-only.
 */
using DentalConfig.ComponentModel;
using DentalData;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models.Generic;
using System;
using System.Collections.Generic;
#pragma warning disable IDE0130 // Restore compatibility, do not change namespace
namespace DentalProcessors.Models.AbutmentMarkerMatching.Models.Generic;


/// <summary>
/// The default predicate accepts every implant config. CanBeDisabled is fixed at construction.
/// </summary>
internal class ImplantConfigFilterModel<TFilterOption> : NotifyPropertyChangedBase, IImplantConfigFilterModel<TFilterOption>
{
    private readonly bool canBeDisabled = false;

    public ImplantConfigFilterModel(TFilterOption selectedOption, IReadOnlyCollection<TFilterOption> options, bool canBeDisabled)
    {
        SelectedOption = selectedOption;
        Options = options;
        this.canBeDisabled = canBeDisabled;
    }

    public TFilterOption? SelectedOption { get; set; }

    public IReadOnlyCollection<TFilterOption> Options { get; }

    /// <summary>
    /// Callers filter implant configs by invoking this delegate, so assigning a new one changes the
    /// filter's result without replacing the model.
    /// </summary>
    public Func<ImplantConfig, bool> FilterPredicate { get; set; } = _ => true;

    public bool CanBeDisabled { get => this.canBeDisabled; }
}
