/*
 * Lets the user pick which tooth's implant-parts selection is current, mapping between per-tooth
 * child view models and the main model's per-tooth models. Selecting a tooth is routed through the
 * main model service, not written to the model directly. It also reports whether any tooth has a
 * connection or prosthetic selection in progress. On unload it detaches from the main model and
 * every per-tooth model, then unloads each child view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalData;
using DentalHelperLib;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.Factories;
using DentalConfig.ComponentModel;
using System.ComponentModel;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using DentalConfig.ViewModels;
using DentalConfig.TypeExtensions;
using EnumerableExtensions;


namespace DentalProcessors.ViewModels.AbutmentMarkerMatching
{
  public partial class ToothSelectionViewModel : ViewModelWithModel<MarkerMatchingMainModel>, IToothSelectionViewModel
  {
    private IViewModelWithModelFactoryService ViewModelWithModelFactory { get; }
    private IMarkerMatchingMainModelService MainModelService { get; }

    public IEnumerable<IImplantPartsSelectionForToothViewModel> ComponentsForTeeth { get; private set; }

    public ToothSelectionViewModel(IViewModelWithModelFactoryService ViewModelWithModelFactory, IMarkerMatchingMainModelService MainModelService)
    {
      this.ViewModelWithModelFactory = ViewModelWithModelFactory;
      this.MainModelService = MainModelService;
      // Starts empty, so SelectedTooth throws until the collection holds items.
      this.ComponentsForTeeth = Array.Empty<IImplantPartsSelectionForToothViewModel>();
    }

    /// <summary>
    /// Matches by model reference to the current tooth's model, else takes the first item. First
    /// throws if nothing matches or the collection is empty.
    /// </summary>
    public IImplantPartsSelectionForToothViewModel SelectedTooth {
      get {
        if (this.ModelInternal.ImplantPartsSelectionForCurrentTooth is not null)
          return this.ComponentsForTeeth.First(vm => vm.Model == this.ModelInternal.ImplantPartsSelectionForCurrentTooth);
        else
          return this.ComponentsForTeeth.First();
      }
      // The value must wrap an ImplantPartsSelectionForToothModel with a non-null Tooth, otherwise
      // ArgumentNullException is thrown.
      set {
        var toothSelectedInUI = value?.Model.As<ImplantPartsSelectionForToothModel>()?.Tooth;
        if (toothSelectedInUI is null) throw new ArgumentNullException(nameof(value));
        this.MainModelService.SetSubModelsForCurrentToothTo(toothSelectedInUI, this.ModelInternal);
      }
    }

    /// <summary>
    /// The connection model may be null and then counts as not ongoing.
    /// </summary>
    public bool AnySelectionOngoing => this.ModelInternal.ImplantPartsSelectionForTeeth.Any(m => m.ImplantConnectionSelectionModel?.IsSelectionOngoing == true || m.ProstheticSelectionModel.IsSelectionOngoing == true);

    protected override void OnModelUnloaded(MarkerMatchingMainModel oldModel)
    {
      oldModel.UnRegisterPropertyChanged(this);
      foreach (var model in this.ModelInternal.ImplantPartsSelectionForTeeth)
      {
        model.UnRegisterPropertyChanged(this);
        model.ProstheticSelectionModel.UnRegisterPropertyChanged(this);
        model.ImplantConnectionSelectionModel?.UnRegisterPropertyChanged(this);
      }
      // Child view models are unloaded after the model registrations are removed.
      this.ComponentsForTeeth.ForEach(component => component.Unload());
    }

    /// <summary>
    /// These handlers only re-raise change notifications so bindings re-read SelectedTooth or
    /// AnySelectionOngoing.
    /// </summary>
    private void imselNotSelectedToothModifiedHandler(object o, PropertyChangedEventArgs e)
    => RaisePropertyChanged(nameof(this.SelectedTooth));

    private void imselPartModifiedHandler(object o, PropertyChangedEventArgs e)
    => RaisePropertyChanged(nameof(this.AnySelectionOngoing));

    private void imselConnectionModifiedHandler(object o, PropertyChangedEventArgs e)
    => RaisePropertyChanged(nameof(this.AnySelectionOngoing));
  }
}
