/*
 * Presents four filter dropdowns over a FilteringModel: prosthetic component type, connection
 * geometry, screw channel angulation and part angulation. Each list puts a shared "Any" entry in
 * front of option view models that are built lazily from the filter's Options. A filter counts as
 * active only while its model sits in ActiveConfigFilters. Reading a selection returns Any when
 * the filter is inactive, and otherwise the option equal to the filter's SelectedOption. Setting
 * Any removes the filter, and any other choice writes SelectedOption and adds it. Subscriptions
 * made in OnModelLoaded and dropped in OnModelUnloaded keep the bound properties notified, and a
 * command removes every active filter that can be disabled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DentalConfig.ComponentModel;
using DentalConfig.TypeExtensions;
using DentalData.LibraryServices;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models.Generic;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Services;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.Factories;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using DentalProcessors.ViewModels.Interface.Selection;
using DentalProcessors.ViewModels.Selection;

namespace DentalProcessors.ViewModels.AbutmentMarkerMatching;

public class FilteringViewModel : ViewModelWithModel<FilteringModel>, IFilteringViewModel
{
    private readonly IAbutmentMarkerMatchingConfigService _configService;

    private readonly IViewModelWithModelFactoryService _viewModelFactory;

    /// <summary>
    /// Built on first access from the model's filter options and then kept for the life of this
    /// instance, so the option objects stay the same across reads.
    /// </summary>
    private List<FilterOptionViewModel<ProstheticComponentModelType>> _prostheticComponentTypesWithoutAny;

    private List<FilterOptionViewModel<ConnectionGeometryType>> _connectionGeometryTypesWithoutAny;

    private List<FilterOptionViewModel<ScrewChannelAngulationType>> _screwChannelAngulationsWithoutAny;

    private List<FilterOptionViewModel<bool>> _partAngulationsWithoutAny;

    /// <summary>
    /// The one Any entry shared by all four lists; selection checks compare against it by
    /// reference, so every list must contain this same instance.
    /// </summary>
    private readonly AnyFilterOptionViewModel _any;

    private List<FilterOptionViewModel<ProstheticComponentModelType>> ProstheticComponentTypesWithoutAny
    {
        get
        {
            if (_prostheticComponentTypesWithoutAny != null)
            {
                return _prostheticComponentTypesWithoutAny;
            }

            return _prostheticComponentTypesWithoutAny =
                CreateFilterOptionViewModelsFrom(base.ModelInternal.ProstheticComponentTypeFilter);
        }
    }

    /// <summary>
    /// Builds a new list on each read, with Any always first, while the option instances after it
    /// come from the cache.
    /// </summary>
    public IEnumerable<IFilterOptionViewModel> ProstheticComponentTypes =>
        new IFilterOptionViewModel[1] { _any }.Concat(ProstheticComponentTypesWithoutAny).ToList();

    public IFilterOptionViewModel SelectedProstheticComponentType
    {
        get
        {
            return GetFilterOptionViewModel(base.ModelInternal.ProstheticComponentTypeFilter, ProstheticComponentTypesWithoutAny);
        }
        set
        {
            SetModel(base.ModelInternal.ProstheticComponentTypeFilter, value);
        }
    }

    public string SelectedProstheticComponentTypeDescriptionTranslationKey
    {
        get
        {
            // Returns null while Any is selected, so there is no description key to show for an
            // inactive filter.
            if (SelectedProstheticComponentType != _any)
            {
                return SelectedProstheticComponentType.DescriptionTranslationKey;
            }

            return null;
        }
    }

    private List<FilterOptionViewModel<ConnectionGeometryType>> ConnectionGeometryTypesWithoutAny
    {
        get
        {
            if (_connectionGeometryTypesWithoutAny != null)
            {
                return _connectionGeometryTypesWithoutAny;
            }

            return _connectionGeometryTypesWithoutAny =
                CreateFilterOptionViewModelsFrom(base.ModelInternal.ConnectionGeometryTypeFilter);
        }
    }

    public IEnumerable<IFilterOptionViewModel> ConnectionGeometryTypes =>
        new IFilterOptionViewModel[1] { _any }.Concat(ConnectionGeometryTypesWithoutAny).ToList();

    public IFilterOptionViewModel SelectedConnectionGeometryType
    {
        get
        {
            return GetFilterOptionViewModel(base.ModelInternal.ConnectionGeometryTypeFilter, ConnectionGeometryTypesWithoutAny);
        }
        set
        {
            SetModel(base.ModelInternal.ConnectionGeometryTypeFilter, value);
        }
    }

    public string SelectedConnectionGeometryTypeDescriptionTranslationKey
    {
        get
        {
            if (SelectedConnectionGeometryType != _any)
            {
                return SelectedConnectionGeometryType.DescriptionTranslationKey;
            }

            return null;
        }
    }

    private List<FilterOptionViewModel<ScrewChannelAngulationType>> ScrewChannelAngulationsWithoutAny
    {
        get
        {
            if (_screwChannelAngulationsWithoutAny != null)
            {
                return _screwChannelAngulationsWithoutAny;
            }

            return _screwChannelAngulationsWithoutAny =
                CreateFilterOptionViewModelsFrom(base.ModelInternal.ScrewChannelAngulationFilter);
        }
    }

    public IEnumerable<IFilterOptionViewModel> ScrewChannelAngulationTypes =>
        new IFilterOptionViewModel[1] { _any }.Concat(ScrewChannelAngulationsWithoutAny).ToList();

    public IFilterOptionViewModel SelectedScrewChannelAngulationType
    {
        get
        {
            return GetFilterOptionViewModel(base.ModelInternal.ScrewChannelAngulationFilter, ScrewChannelAngulationsWithoutAny);
        }
        set
        {
            SetModel(base.ModelInternal.ScrewChannelAngulationFilter, value);
        }
    }

    public string SelectedScrewChannelAngulationTypeDescriptionTranslationKey
    {
        get
        {
            if (SelectedScrewChannelAngulationType != _any)
            {
                return SelectedScrewChannelAngulationType.DescriptionTranslationKey;
            }

            return null;
        }
    }

    private List<FilterOptionViewModel<bool>> PartAngulationsWithoutAny
    {
        get
        {
            if (_partAngulationsWithoutAny != null)
            {
                return _partAngulationsWithoutAny;
            }

            return _partAngulationsWithoutAny =
                CreateFilterOptionViewModelsFrom(base.ModelInternal.PartAngulationFilter);
        }
    }

    public bool EnablePartAngulationFilter => _configService.EnablePartAngulationFilter;

    public IEnumerable<IFilterOptionViewModel>
        PartAngulations => new IFilterOptionViewModel[1] { _any }.Concat(PartAngulationsWithoutAny).ToList();

    public IFilterOptionViewModel SelectedPartAngulation
    {
        get
        {
            return GetFilterOptionViewModel(base.ModelInternal.PartAngulationFilter, PartAngulationsWithoutAny);
        }
        set
        {
            SetModel(base.ModelInternal.PartAngulationFilter, value);
        }
    }

    public string SelectedPartAngulationDescriptionTranslationKey
    {
        get
        {
            if (SelectedPartAngulation != _any)
            {
                return SelectedPartAngulation.DescriptionTranslationKey;
            }

            return null;
        }
    }

    /// <summary>
    /// Each read creates a new RelayCommand wired to ClearAllFilters and CanClearAllFilters.
    /// </summary>
    public ICommand ClearAllFiltersCommand => new RelayCommand(ClearAllFilters, CanClearAllFilters);

    public FilteringViewModel(IAbutmentMarkerMatchingConfigService ConfigService, IViewModelWithModelFactoryService ViewModelFactory)
    {
        _configService = ConfigService;
        _viewModelFactory = ViewModelFactory;
        // The Any entry needs only a display key; it carries no option value, and SetModel treats
        // it as "deactivate".
        _any = new AnyFilterOptionViewModel
        {
            NameTranslationKey = "AbutmentMarkerMatchingProcessor.LibrarySelection.Filters.Any"
        };
    }

    protected override void OnModelLoaded()
    {
        // Calls Refresh when ActiveConfigFilters changes, because every Selected… getter depends
        // on membership in that collection and not only on the filter's own value.
        base.ModelInternal.RegisterCollectionChangedAsPropertyChanged(this, delegate
        {
            Refresh();
        }, (FilteringModel m) => m.ActiveConfigFilters);
        // A change of a filter's SelectedOption raises only the matching description key; the
        // selection itself is resolved from the cache when it is read.
        base.ModelInternal.ProstheticComponentTypeFilter.RegisterOnPropertyChanged(this, delegate
        {
            RaisePropertyChanged("SelectedProstheticComponentTypeDescriptionTranslationKey");
        }, "SelectedOption");
        base.ModelInternal.ConnectionGeometryTypeFilter.RegisterOnPropertyChanged(this, delegate
        {
            RaisePropertyChanged("SelectedConnectionGeometryTypeDescriptionTranslationKey");
        }, "SelectedOption");
        base.ModelInternal.ScrewChannelAngulationFilter.RegisterOnPropertyChanged(this, delegate
        {
            RaisePropertyChanged("SelectedScrewChannelAngulationTypeDescriptionTranslationKey");
        }, "SelectedOption");
        base.ModelInternal.PartAngulationFilter.RegisterOnPropertyChanged(this, delegate
        {
            RaisePropertyChanged("SelectedPartAngulationDescriptionTranslationKey");
        }, "SelectedOption");
    }

    protected override void OnModelUnloaded(FilteringModel oldModel)
    {
        // Removes this instance's handlers from the model and from each of the four filters,
        // matching the registrations made in OnModelLoaded.
        base.ModelInternal.UnRegisterPropertyChanged(this);
        base.ModelInternal.ProstheticComponentTypeFilter.UnRegisterPropertyChanged(this);
        base.ModelInternal.ConnectionGeometryTypeFilter.UnRegisterPropertyChanged(this);
        base.ModelInternal.ScrewChannelAngulationFilter.UnRegisterPropertyChanged(this);
        base.ModelInternal.PartAngulationFilter.UnRegisterPropertyChanged(this);
    }

    private IFilterOptionViewModel GetFilterOptionViewModel<TFilterOption>(IImplantConfigFilterModel<TFilterOption> filterModel,
        List<FilterOptionViewModel<TFilterOption>> filterOptionViewModelsWithoutAny)
    {
        // A filter outside ActiveConfigFilters reads as Any, even if its SelectedOption still
        // holds an earlier value.
        if (!base.ModelInternal.ActiveConfigFilters.Contains(filterModel))
        {
            return _any;
        }

        // First throws if no cached option equals the filter's SelectedOption, so that value must
        // be one of the filter's Options.
        return filterOptionViewModelsWithoutAny.First((FilterOptionViewModel<TFilterOption> viewModel) =>
            viewModel.SelectedOption.Equals(filterModel.SelectedOption));
    }

    private void SetModel<TFilterOption>(IImplantConfigFilterModel<TFilterOption> filterModel, IFilterOptionViewModel viewModel)
    {
        // Reference check against the shared Any; choosing it deactivates the filter but leaves
        // its SelectedOption untouched.
        if (viewModel == _any)
        {
            base.ModelInternal.ActiveConfigFilters.Remove(filterModel);
            return;
        }

        // The incoming view model must be a FilterOptionViewModel of the same option type, since
        // its SelectedOption is written into the filter.
        filterModel.Set((IImplantConfigFilterModel<TFilterOption> model) => model.SelectedOption, viewModel.As<FilterOptionViewModel<TFilterOption>>().SelectedOption);
        // The value is written before the filter is added, so the Refresh raised by the collection
        // change already sees the new option; the Contains check keeps the filter from being
        // listed twice.
        if (!base.ModelInternal.ActiveConfigFilters.Contains(filterModel))
        {
            base.ModelInternal.ActiveConfigFilters.Add(filterModel);
        }
    }

    /// <summary>
    /// Produces one view model per entry in Options, in the same order.
    /// </summary>
    private List<FilterOptionViewModel<TFilterOption>>
        CreateFilterOptionViewModelsFrom<TFilterOption>(IImplantConfigFilterModel<TFilterOption> filterModel) => filterModel.Options
        .Select(CreateFilterOptionViewModel).ToList();

    private FilterOptionViewModel<TFilterOption> CreateFilterOptionViewModel<TFilterOption>(TFilterOption option)
    {
        // The translation key joins the option's runtime type name and its ToString text; for the
        // bool value true it becomes
        // "AbutmentMarkerMatchingProcessor.LibrarySelection.Filters.Boolean.True".
        TranslationModel<TFilterOption> model = new TranslationModel<TFilterOption>(option,
            $"AbutmentMarkerMatchingProcessor.LibrarySelection.Filters.{option.GetType().Name}.{option}");
        return _viewModelFactory.CreateViewModel<FilterOptionViewModel<TFilterOption>>(model);
    }

    private void ClearAllFilters(object e)
    {
        // ToList takes a snapshot first, because removing items while enumerating the live
        // collection would throw; filters whose CanBeDisabled is false stay active.
        foreach (IImplantConfigFilterModel item in base.ModelInternal.ActiveConfigFilters.Where((IImplantConfigFilterModel filter) =>
                     filter.CanBeDisabled).ToList())
        {
            base.ModelInternal.ActiveConfigFilters.Remove(item);
        }
    }

    /// <summary>
    /// The command is enabled only while at least one active filter can be removed, which is the
    /// same set that ClearAllFilters acts on.
    /// </summary>
    private bool CanClearAllFilters(object e)
    {
        return base.ModelInternal.ActiveConfigFilters.Any((IImplantConfigFilterModel filter) => filter.CanBeDisabled);
    }
}
