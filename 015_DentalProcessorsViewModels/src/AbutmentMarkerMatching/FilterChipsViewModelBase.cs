/*
 * Keeps a collection of filter chips in step with the active configuration filters of a loaded
 * filtering model. On load, a subclass registers its own filter-to-chip pairs, and the base adds
 * the connection pair and builds a reverse map from chip to filter. Filters added to or removed
 * from the model's active list then add or remove their chips. Property changes on a mapped filter
 * refresh its chip's label. Deleting a chip through a command removes its filter from the model,
 * and the collection-change handler then drops the chip; selection chips are handed to the
 * subclass instead.
 */
using DentalConfig;
using DentalConfig.ComponentModel;
using DentalData.LibraryServices;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models.Generic;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Services;
using DentalProcessors.ViewModels.Interface;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using DentalConfig.TypeExtensions;
using DentalProcessors.ViewModels.Interface.Selection;
using DentalGUIHelper;
using DentalHelperLib;
using GalaSoft.MvvmLight;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace DentalProcessors.ViewModels.AbutmentMarkerMatching;

/// <summary>
/// A base class to create filter chip viewmodels, based on the <see cref="FilteringModel"/>.
/// The <see cref="OnModelLoaded"/> creates the static chips and indexes the filter models.
/// The DeleteFilterChipCommand is bound to the view and hands the chip back to the specific ViewModel, which is responsible for removing any filters from the model again.
/// All observable collections exposed must be bound to the view.
/// </summary>
public abstract class FilterChipsViewModelBase : ViewModelWithModel<FilteringModel>, IFilterChipsViewModel
{
	internal ITranslationProvider TranslationService { get; }
	/// <summary>
	/// Chips currently shown; any change here re-raises CanReset.
	/// </summary>
	public ObservableCollection<IChipViewModel> ActiveChips { get; } = new ObservableCollection<IChipViewModel>();

	private ICommand _resetAllChipsCommand;
	private ICommand _deleteFilterChipCommand;

	private readonly SelectedConnectionChipViewModel _selectedConnectionChipViewModel = new SelectedConnectionChipViewModel();

	/// <summary>
	/// Maps each known filter to the chip that displays it; a filter with no entry never gets a
	/// chip.
	/// </summary>
	protected Dictionary<IImplantConfigFilterModel, IConfigFilterChipViewModel> ConfigFiltersToChip { get; } = new Dictionary<IImplantConfigFilterModel, IConfigFilterChipViewModel>();
	/// <summary>
	/// Reverse of ConfigFiltersToChip, rebuilt in OnModelLoaded and used to find the filter behind
	/// a deleted chip.
	/// </summary>
	private Dictionary<IConfigFilterChipViewModel, IImplantConfigFilterModel> _chipsToConfigFilters = new Dictionary<IConfigFilterChipViewModel, IImplantConfigFilterModel>();

	protected FilterChipsViewModelBase(ITranslationProvider translationService)
	{
		TranslationService = translationService;
	}

	public bool CanReset => ActiveChips.Any();

	protected override void OnModelLoaded()
	{
		ModelInternal.ActiveConfigFilters.CollectionChanged += ActiveConfigFilters_CollectionChanged;

		ActiveChips.CollectionChanged += ActiveChips_CollectionChanged;

		_selectedConnectionChipViewModel.Load(ModelInternal);
		
		// The subclass must add its pairs before the reverse map is built below. Dictionary.Add
		// throws if it has already registered ConnectionIDFilter.
		AddSpecificFiltersOnModelLoaded();
		ConfigFiltersToChip.Add(ModelInternal.ConnectionIDFilter, _selectedConnectionChipViewModel);

		// ToDictionary throws if two filters share one chip, so each chip must map to a single
		// filter.
		_chipsToConfigFilters = ConfigFiltersToChip.ToDictionary(x => x.Value, x => x.Key);
		foreach (IImplantConfigFilterModel filterModel in _chipsToConfigFilters.Values)
		{
			// Each registered filter relabels its own chip on any property change, even while the
			// chip is not in ActiveChips.
			filterModel.RegisterOnPropertyChanged(this, (o, e) => ConfigFiltersToChip[filterModel].DisplayInformation = FilterModelToString(filterModel));
		}

		// Filters that were already active before loading raise no Add event, so their chips are
		// seeded here.
		foreach (IImplantConfigFilterModel configFilter in ModelInternal.ActiveConfigFilters)
		{
			if (!ConfigFiltersToChip.TryGetValue(configFilter, out IConfigFilterChipViewModel chipViewModel) || chipViewModel is null)
			{
				continue;
			}

			chipViewModel.DisplayInformation = FilterModelToString(configFilter);
			if (!ActiveChips.Contains(chipViewModel))
			{
				ActiveChips.Add(chipViewModel);	
			}
		}
	}

	[SuppressMessage("Roslynator", "RCS1169:Make field read-only", Justification = "Decorator pattern must be able to be expanded with more filters")]
	private string FilterModelToString(IImplantConfigFilterModel filterModel)
	{
		// The first matching arm wins, so the concrete ConnectionFilterModel and
		// FullTextFilterModel are tested before the generic interfaces. An unmatched type throws
		// rather than showing an empty label.
		return filterModel switch
		{
			ConnectionFilterModel connectionFilterModel => ConnectionFilterModelToString(connectionFilterModel),
			FullTextFilterModel fullTextFilterModel => $"\"{fullTextFilterModel.AppliedSearchString}\"",
			IImplantConfigFilterModel<bool> partAngulationFilterModel => PartAngulationFilterToString(partAngulationFilterModel),
			IImplantConfigFilterModel<ScrewChannelAngulationType> screwChannelFilterModel => ScrewChannelAngulationFilterToString(screwChannelFilterModel),
			IImplantConfigFilterModel<ProstheticComponentModelType> prostheticComponentModelTypeImplantConfigFilterModel => FilterSelectedOptionToString(prostheticComponentModelTypeImplantConfigFilterModel),
			IImplantConfigFilterModel<ConnectionGeometryType> connectionGeometryTypeImplantConfigFilterModel => FilterSelectedOptionToString(connectionGeometryTypeImplantConfigFilterModel),
			LibraryRestrictionRegexFilterModel _ => TranslationService["AbutmentMarkerMatchingProcessor.LibrarySelection.Filters.LibraryRestrictionRegex"],
			_ => throw new ArgumentException($@"Unexpected type of {nameof(IImplantConfigFilterModel)} that was not handled: {filterModel.GetType()}. If a new {nameof(IImplantConfigFilterModel)} was added, please make sure the logic is updated.", nameof(filterModel)) // one should  never go here.
		};
	}

	private string ConnectionFilterModelToString(ConnectionFilterModel connectionFilterModel)
	{
		// With display names "Conical" and "4.3", the label is "Conical 4.3"; with no platform
		// size it is just "Conical".
		string platformSize = connectionFilterModel.PlatformSize?.PlatformSizeDisplayName;
		if (platformSize != null)
		{
			return connectionFilterModel.ImplantConnection.ConnectionDisplayName + " " + platformSize;
		}

		return connectionFilterModel.ImplantConnection.ConnectionDisplayName;
	}

	private string FilterSelectedOptionToString<TFilterOption>(IImplantConfigFilterModel<TFilterOption> filterModel)
	{
		// The key is built from the option type's name and the selected value. For a bool filter
		// set to true, the key is
		// "AbutmentMarkerMatchingProcessor.LibrarySelection.Filters.Boolean.True".
		return TranslationService[$"AbutmentMarkerMatchingProcessor.LibrarySelection.Filters.{typeof(TFilterOption).Name}.{filterModel.SelectedOption}"];
	}

	private string ScrewChannelAngulationFilterToString(IImplantConfigFilterModel<ScrewChannelAngulationType> screwChannelFilterModel)
	{
		return TranslationService.StringFormat("AbutmentMarkerMatchingProcessor.LibrarySelection.Filters.ScrewChannelAngulation", FilterSelectedOptionToString(screwChannelFilterModel));
	}

	private string PartAngulationFilterToString(IImplantConfigFilterModel<bool> partAngulationFilterModel)
	{
		return TranslationService.StringFormat("AbutmentMarkerMatchingProcessor.LibrarySelection.Filters.PartAngulation", FilterSelectedOptionToString(partAngulationFilterModel));
	}

	/// <summary>
	/// Only Add and Remove are handled, and only the first item of each event is used. Replace and
	/// Reset events leave ActiveChips unchanged.
	/// </summary>
	private void ActiveConfigFilters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		if (e is null)
		{
			return;
		}

		if (e.Action == NotifyCollectionChangedAction.Add)
		{
			if (e.NewItems is null || e.NewItems.Count is 0 || e.NewItems[0] is null)
			{
				return;
			}
			// A filter not found in ConfigFiltersToChip is ignored, so its change shows no chip.
			IImplantConfigFilterModel newFilterModel = e.NewItems[0].As<IImplantConfigFilterModel>();
			if (!ConfigFiltersToChip.TryGetValue(newFilterModel, out IConfigFilterChipViewModel newChipViewModel))
			{
				return;
			}

			// The label is refreshed before showing, because the filter may have changed while
			// inactive. The Contains check stops a duplicate chip when the filter is added twice.
			newChipViewModel.DisplayInformation = FilterModelToString(newFilterModel);
			if (!ActiveChips.Contains(newChipViewModel))
			{
				ActiveChips.Add(newChipViewModel);	
			}

			return;
		}

		if (e.Action == NotifyCollectionChangedAction.Remove)
		{

			if (e.OldItems is null || e.OldItems.Count is 0 || e.OldItems[0] is null)
			{
				return;
			}

			IImplantConfigFilterModel oldFilterModel = e.OldItems[0].As<IImplantConfigFilterModel>();
			if (!ConfigFiltersToChip.TryGetValue(oldFilterModel, out IConfigFilterChipViewModel oldChipViewModel))
			{
				return;
			}

			ActiveChips.Remove(oldChipViewModel);
		}
	}

	private void ActiveChips_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		RaisePropertyChanged(nameof(CanReset));
	}

	/// <summary>
	/// Both commands are created on first access and then reused.
	/// </summary>
	public ICommand ResetAllChipsCommand => _resetAllChipsCommand ?? (_resetAllChipsCommand = new RelayCommand(ResetAllChips));

	public ICommand DeleteFilterChipCommand => _deleteFilterChipCommand ?? (_deleteFilterChipCommand = new RelayCommand(DeleteAndResetFilter));

	protected SelectedConnectionChipViewModel SelectedConnectionChipViewModel => _selectedConnectionChipViewModel;

	protected void ResetSelectionFilters()
	{
		// Copied to a list first because the subclass may remove chips from ActiveChips while this
		// loop runs.
		List<ISelectionChipViewModel> selectionFilterChipModels = ActiveChips.OfType<ISelectionChipViewModel>().ToList();
		
		foreach (ISelectionChipViewModel selectionChipViewModel in selectionFilterChipModels)
		{
			DeleteAndResetSelectionFilter(selectionChipViewModel);
		}
	}
	
	/// <summary>
	/// Config chips disappear indirectly: removing their filters from the model fires the Remove
	/// branch above. The full-text chip is not reached through that path, so it is cleared and
	/// removed here directly.
	/// </summary>
	private void ResetAllChips(object obj)
	{
		ResetSelectionFilters();
		ResetAllConfigFilters();
		FullTextConnectionFilterChipViewModel fullTextConnectionFilterChipViewModel = ActiveChips.OfType<FullTextConnectionFilterChipViewModel>().FirstOrDefault();
		if (fullTextConnectionFilterChipViewModel is not null && fullTextConnectionFilterChipViewModel.CanBeDisabled)
		{
			fullTextConnectionFilterChipViewModel.ResetSearchString();
			ActiveChips.Remove(fullTextConnectionFilterChipViewModel);
		}
	}

	private void ResetAllConfigFilters()
	{
		// Snapshot taken because removing from ActiveConfigFilters while enumerating it would
		// throw. Filters that cannot be disabled stay active, and so do their chips.
		List<IImplantConfigFilterModel> canBeDisabledFilters = ModelInternal.ActiveConfigFilters.Where(filter => filter.CanBeDisabled).ToList();

		foreach (IImplantConfigFilterModel filter in canBeDisabledFilters)
		{
			ModelInternal.ActiveConfigFilters.Remove(filter);
		}
	}

	[SuppressMessage("Roslynator", "RCS1073:Convert 'if (x is T) { x.Y(); }' to 'if (x is T t) { t.Y(); }'", Justification = "Tried this, its more cumbersome")]
	private void DeleteAndResetFilter(object obj)
	{
		if (obj is IConfigFilterChipViewModel chipViewModel && chipViewModel.CanBeDisabled)
		{
			// The indexer throws KeyNotFoundException for a chip that is absent from the reverse
			// map. The chip itself is removed by the collection-change handler.
			ModelInternal.ActiveConfigFilters.Remove(_chipsToConfigFilters[chipViewModel]);
		}

		if (obj is ISelectionChipViewModel selectionChipViewModel)
		{
			DeleteAndResetSelectionFilter(selectionChipViewModel);
		}

		if (obj is FullTextConnectionFilterChipViewModel fullTextConnectionFilterChipViewModel && fullTextConnectionFilterChipViewModel.CanBeDisabled)
		{
			fullTextConnectionFilterChipViewModel.ResetSearchString();
			ActiveChips.Remove(fullTextConnectionFilterChipViewModel);
		}
	}

	protected override void OnModelUnloaded(FilteringModel oldModel)
	{
		// Clearing before unsubscribing lets CanReset be raised one last time, so the view sees
		// that reset is unavailable.
		ActiveChips.Clear();
		ActiveChips.CollectionChanged -= ActiveChips_CollectionChanged;
		ModelInternal.ActiveConfigFilters.CollectionChanged -= ActiveConfigFilters_CollectionChanged;
		// Every filter registered in OnModelLoaded is unregistered here, which releases the
		// label-refresh handlers.
		foreach (IImplantConfigFilterModel filterModel in _chipsToConfigFilters.Values)
		{
			filterModel.UnRegisterPropertyChanged(this);
		}
		ConfigFiltersToChip.Clear();
		_chipsToConfigFilters.Clear();
	}

	/// <summary>
	/// Adding is idempotent. Removal happens only when the chip can be disabled, so a fixed chip
	/// stays visible when its selection is cleared.
	/// </summary>
	protected void UpdateSelectionChip(IChipViewModel filterChipsViewModel, bool addElseRemove)
	{
		if (addElseRemove)
		{
			if (!ActiveChips.Contains(filterChipsViewModel))
			{
				ActiveChips.Add(filterChipsViewModel);
			}
			return;
		}

		if (filterChipsViewModel.CanBeDisabled)
		{
			ActiveChips.Remove(filterChipsViewModel);
		}
	}

	/// <summary>
	/// Called during load, before the connection mapping is added. Implementations fill
	/// ConfigFiltersToChip here.
	/// </summary>
	protected abstract void AddSpecificFiltersOnModelLoaded();
	/// <summary>
	/// Must clear the selection behind the chip. Both single deletes and ResetSelectionFilters use
	/// it.
	/// </summary>
	protected abstract void DeleteAndResetSelectionFilter(ISelectionChipViewModel chipViewModel);
}
