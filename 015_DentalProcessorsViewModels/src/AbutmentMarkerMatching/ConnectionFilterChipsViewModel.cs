/*
 * Keeps the active filter chips for connection selection in step with a filtering model, using a
 * supplier chip, a connection chip and a free-text chip. On load it subscribes to the selected
 * supplier, the selected connection and the full-text search string, loads the three chips with
 * their models, and adds chips for filters that are already set. Removing a disableable chip
 * clears the matching model value. Unloading unloads the chips and drops both subscriptions before
 * the base class unloads.
 */
using DentalConfig;
using DentalConfig.ComponentModel;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using DentalProcessors.ViewModels.Interface.Selection;
using System.Collections.Generic;
using DentalConfig.TypeExtensions;

namespace DentalProcessors.ViewModels.AbutmentMarkerMatching
{
    public class ConnectionFilterChipsViewModel : FilterChipsViewModelBase 
    {
        /// <summary>
        /// Created once and reused across model loads. The connection chip itself comes from the
        /// base class.
        /// </summary>
        private readonly SelectedImplantSupplierChipViewModel _selectedConnectionSupplierChipViewModel = new();
        private readonly FullTextConnectionFilterChipViewModel _fullTextConnectionFilterChipViewModel = new();

        public ConnectionFilterChipsViewModel(ITranslationProvider translationService) : base(translationService)
        {
        }

        #region Initializers

        protected override void OnModelLoaded()
        {
            base.OnModelLoaded();

            // Each handler tells UpdateSelectionChip whether the value is currently set, so both
            // setting and clearing a selection reach the chip.
            ModelInternal.RegisterOnPropertyChanged(this, (o, e) => {
                UpdateSelectionChip(_selectedConnectionSupplierChipViewModel, ModelInternal.SelectedImplantSupplier is not null);
            }, nameof(ModelInternal.SelectedImplantSupplier));

            ModelInternal.RegisterOnPropertyChanged(this, (o, e) => {
                UpdateSelectionChip(SelectedConnectionChipViewModel, ModelInternal.SelectedImplantConnection is not null);
            }, nameof(ModelInternal.SelectedImplantConnection));

            // The full-text filter is a separate model, so its search string needs its own
            // subscription and its own unregistration on unload.
            ModelInternal.FullTextConnectionFilter.RegisterOnPropertyChanged(this, (o, e) => {
                UpdateChipsViewModelWithFullTextConnectionFilter();
            }, nameof(ModelInternal.FullTextConnectionFilter.SearchString));

            // Runs after the subscriptions so the chips reflect the state present at load time.
            // Later changes arrive through the handlers.
            InitializeChips();
        }

        /// <summary>
        /// Connections add nothing here; their three chips are set up in InitializeChips.
        /// </summary>
        protected override void AddSpecificFiltersOnModelLoaded()
        {
            
        }

        protected override void OnModelUnloaded(FilteringModel oldModel)
        {
            SelectedConnectionChipViewModel.Unload();
            _selectedConnectionSupplierChipViewModel.Unload();
            _fullTextConnectionFilterChipViewModel.Unload();

            // The full-text filter subscription is removed separately, because unregistering from
            // ModelInternal does not cover the nested model.
            ModelInternal.FullTextConnectionFilter.UnRegisterPropertyChanged(this);
            ModelInternal.UnRegisterPropertyChanged(this);
            base.OnModelUnloaded(oldModel);
        }

        #endregion

        #region Methods

        protected override void DeleteAndResetSelectionFilter(ISelectionChipViewModel chipViewModel)
        {
            // A chip that cannot be disabled stays in place, and its filter stays set.
            if (!chipViewModel.CanBeDisabled)
            {
                return;
            }

            // Any chip passed in is removed, but only the three known chips then clear a model
            // value. Any other chip is just removed.
            ActiveChips.Remove(chipViewModel.As<IChipViewModel>());

            if (chipViewModel == _selectedConnectionSupplierChipViewModel)
            {
                ModelInternal.Set(m => m.SelectedImplantSupplier, null);
            }
            else if (chipViewModel == SelectedConnectionChipViewModel)
            {
                ModelInternal.Set(m => m.SelectedImplantConnection, null);
            }
            else if (chipViewModel == _fullTextConnectionFilterChipViewModel)
            {
                ModelInternal.FullTextConnectionFilter.Set(m => m.SearchString, null);
            }
        }

        private void InitializeChips()
        {
            // Each chip is bound to the model it reads: the two selection chips to the filtering
            // model, and the text chip to its full-text filter.
            SelectedConnectionChipViewModel.Load(ModelInternal);
            _selectedConnectionSupplierChipViewModel.Load(ModelInternal);
            _fullTextConnectionFilterChipViewModel.Load(ModelInternal.FullTextConnectionFilter);

            // Only values that are already set add chips here; unset values leave those chips out.
            if (ModelInternal.SelectedImplantConnection is not null)
            {
                UpdateSelectionChip(SelectedConnectionChipViewModel, true);
            }

            if (ModelInternal.SelectedImplantSupplier is not null)
            {
                UpdateSelectionChip(_selectedConnectionSupplierChipViewModel, true);
            }

            UpdateChipsViewModelWithFullTextConnectionFilter();
        }

        /// <summary>
        /// An empty or null search removes the chip, and a non-empty one adds it only if it is
        /// absent. Repeated edits therefore never duplicate the chip.
        /// </summary>
        private void UpdateChipsViewModelWithFullTextConnectionFilter()
        {
            if (string.IsNullOrEmpty(ModelInternal.FullTextConnectionFilter.SearchString))
            {
                ActiveChips.Remove(_fullTextConnectionFilterChipViewModel);
            }
            else if (!ActiveChips.Contains(_fullTextConnectionFilterChipViewModel))
            {
                ActiveChips.Add(_fullTextConnectionFilterChipViewModel);
            }
        }

        #endregion
    }
}
