/*
 * Presents a component subtype model to the UI. Its display text comes from the subtype selected
 * on the model's first child config, and its filter-match flag mirrors the model's flag. While a
 * model is loaded, changes to the model's IsMatchingCurrentFilters are passed on as this view
 * model's own change notification, and unloading removes that subscription.
 */
using System.ComponentModel;
using System.Linq;
using DentalConfig.ComponentModel;
using DentalConfig.ViewModels;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using DentalHelperLib;
using DentalProcessors.ViewModels.Interface.Selection;

namespace DentalProcessors.ViewModels.AbutmentMarkerMatching
{
    public class ComponentSubTypeViewModel :
        ViewModelWithModel<ComponentSubTypeModel>,
        IComponentSubTypeViewModel,
        IComponentTypeOrSubTypeViewModel,
        IViewModelWithModel,
        IViewModel,
        INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Empty when the model has no child configs or the first one has no selected subtype.
        /// Later configs are ignored.
        /// </summary>
        public string DisplayName => ModelInternal.ChildConfigs.FirstOrDefault()?.SelectedSubtype?.DisplayInformation ?? string.Empty;

        public bool IsMatchingCurrentFilters => ModelInternal.IsMatchingCurrentFilters;

        #endregion

        #region Initializers

        protected override void OnModelLoaded()
        {
            // Registered with this instance as the key so that UnRegisterPropertyChanged(this) can
            // remove it. Without this forwarding, bound views would keep showing a stale filter
            // state.
            ModelInternal.RegisterOnPropertyChanged(this, (o, args) =>
            {
                RaisePropertyChanged(nameof(IsMatchingCurrentFilters));
            }, 
            nameof(IsMatchingCurrentFilters)
            );
        }

        protected override void OnModelUnloaded(ComponentSubTypeModel oldModel)
        {
            oldModel.UnRegisterPropertyChanged(this);
        }

        #endregion
    }
}
