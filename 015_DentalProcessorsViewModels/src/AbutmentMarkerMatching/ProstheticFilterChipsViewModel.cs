/*
 * Builds the chips for a prosthetic filtering model. It makes five config filter chips, an
 * optional library regex chip, and two selection chips for supplier and implant connection. On
 * model load it registers property-changed handlers so the selection chips follow the model, then
 * loads every chip. Unloading reverses this: it unloads the chips, unregisters the handlers, then
 * runs the base unload. Removing a selection chip clears the matching selection on the model.
 */
using DentalConfig;
using DentalConfig.ComponentModel;
using DentalConfig.TypeExtensions;
using DentalHelperLib;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using DentalProcessors.ViewModels.Interface.Selection;

namespace DentalProcessors.ViewModels.AbutmentMarkerMatching;

public class ProstheticFilterChipsViewModel : FilterChipsViewModelBase
{
    public ProstheticFilterChipsViewModel(ITranslationProvider TranslationService) : base(TranslationService)
    {
    }

    /// <summary>
    /// Handlers are registered before InitializeChips, so any later change to SelectedSupplier or
    /// SelectedImplantConnection keeps its chip in step.
    /// </summary>
    protected override void OnModelLoaded()
    {
        base.OnModelLoaded();

        // The flag is true when a selection exists and false when it is cleared. For example,
        // setting SelectedSupplier to null calls UpdateSelectionChip with false.
        ModelInternal.RegisterOnPropertyChanged(this, (o, e) => { UpdateSelectionChip(_selectedSupplierChipViewModel, ModelInternal.SelectedSupplier != null); }, nameof(ModelInternal.SelectedSupplier));
        ModelInternal.RegisterOnPropertyChanged(this, (o, e) => { UpdateSelectionChip(SelectedConnectionChipViewModel, ModelInternal.SelectedImplantConnection != null); }, nameof(ModelInternal.SelectedImplantConnection));

        InitializeChips();
    }

    /// <summary>
    /// Maps each model filter to its chip. The library regex filter is optional, so it is mapped
    /// only when the model has one.
    /// </summary>
    protected override void AddSpecificFiltersOnModelLoaded()
    {
        ConfigFiltersToChip.Add(ModelInternal.FullTextFilter, _fullTextFilterChip);
        ConfigFiltersToChip.Add(ModelInternal.PartAngulationFilter, _partAngulationFilterChip);
        ConfigFiltersToChip.Add(ModelInternal.ScrewChannelAngulationFilter, _screwChannelAngulationFilterChip);
        ConfigFiltersToChip.Add(ModelInternal.ProstheticComponentTypeFilter, _prostheticComponentTypeFilterChip);
        ConfigFiltersToChip.Add(ModelInternal.ConnectionGeometryTypeFilter, _connectionGeometryTypeFilterChip);

        var libraryFilter = ModelInternal.LibraryRestrictionRegexFilter;
        if (libraryFilter != null) ConfigFiltersToChip.Add(libraryFilter, _libraryRegexFilterChip);
    }

    /// <summary>
    /// The chips are unloaded first, then the handlers are removed, and only then does the base
    /// unload run.
    /// </summary>
    protected override void OnModelUnloaded(FilteringModel oldModel)
    {
        _connectionGeometryTypeFilterChip.Unload();
        _fullTextFilterChip.Unload();
        _partAngulationFilterChip.Unload();
        _prostheticComponentTypeFilterChip.Unload();
        _screwChannelAngulationFilterChip.Unload();

        _libraryRegexFilterChip.Unload();
        _selectedSupplierChipViewModel.Unload();
        SelectedConnectionChipViewModel.Unload();

        ModelInternal.UnRegisterPropertyChanged(this);
        base.OnModelUnloaded(oldModel);
    }

    /// <summary>
    /// A chip whose CanBeDisabled is false is left untouched. Otherwise the chip leaves ActiveChips
    /// and its selection on the model is set to null.
    /// </summary>
    protected override void DeleteAndResetSelectionFilter(ISelectionChipViewModel chipViewModel)
    {
        if (!chipViewModel.CanBeDisabled) return;
        ActiveChips.Remove(chipViewModel.As<IChipViewModel>());
        if (chipViewModel == _selectedSupplierChipViewModel) ModelInternal.Set(m => m.SelectedSupplier, null);
        if (chipViewModel == SelectedConnectionChipViewModel) ModelInternal.Set(m => m.SelectedImplantConnection, null);
    }
        
    /// <summary>
    /// Config chips load their own filters, while the selection chips load the whole model. The
    /// initial update runs only for selections that are already set.
    /// </summary>
    private void InitializeChips()
    {
        _connectionGeometryTypeFilterChip.Load(ModelInternal.ConnectionGeometryTypeFilter);
        _fullTextFilterChip.Load(ModelInternal.FullTextFilter);
        _partAngulationFilterChip.Load(ModelInternal.PartAngulationFilter);
        _prostheticComponentTypeFilterChip.Load(ModelInternal.ProstheticComponentTypeFilter);
        _screwChannelAngulationFilterChip.Load(ModelInternal.ScrewChannelAngulationFilter);

        if (ModelInternal.LibraryRestrictionRegexFilter != null) _libraryRegexFilterChip.Load(ModelInternal.LibraryRestrictionRegexFilter);

        _selectedSupplierChipViewModel.Load(ModelInternal);
        SelectedConnectionChipViewModel.Load(ModelInternal);

        if (ModelInternal.SelectedSupplier != null) UpdateSelectionChip(_selectedSupplierChipViewModel, true);
        if (ModelInternal.SelectedImplantConnection != null) UpdateSelectionChip(SelectedConnectionChipViewModel, true);
    }

    #region Fields

    /// <summary>
    /// Each chip is created once and reused for every model this view model loads.
    /// </summary>
    private readonly SelectedSupplierChipViewModel _selectedSupplierChipViewModel = new SelectedSupplierChipViewModel();
    private readonly ConfigFilterChipViewModel _connectionGeometryTypeFilterChip = new ConfigFilterChipViewModel();
    private readonly ConfigFilterChipViewModel _fullTextFilterChip = new ConfigFilterChipViewModel();
    private readonly ConfigFilterChipViewModel _partAngulationFilterChip = new ConfigFilterChipViewModel();
    private readonly ConfigFilterChipViewModel _prostheticComponentTypeFilterChip = new ConfigFilterChipViewModel();
    private readonly ConfigFilterChipViewModel _screwChannelAngulationFilterChip = new ConfigFilterChipViewModel();
    private readonly ConfigFilterChipViewModel _libraryRegexFilterChip = new ConfigFilterChipViewModel();

    #endregion
}
