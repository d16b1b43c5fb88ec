// Stand-in for the CAD host's DentalHelperLib.ViewModelWithModel<T>: a view model that wraps one model at a time.
using DentalConfig.ViewModels;

namespace DentalHelperLib;

public class ViewModelWithModel<T> : ViewModel, IViewModelWithModel
{
    protected T ModelInternal { get; private set; }

    public object Model => ModelInternal;

    /// <summary>Unloads the model held so far (if any), then takes the given one.</summary>
    public void Load(object model)
    {
        if (ModelInternal is not null)
            OnModelUnloaded(ModelInternal);
        ModelInternal = (T)model;
        OnModelLoaded();
    }

    public override void Unload()
    {
        if (ModelInternal is null)
            return;
        OnModelUnloaded(ModelInternal);
        ModelInternal = default;
    }

    // The model the view model would load by itself; none unless a derived class gives one.
    protected virtual T OnLoadModel() => default;

    protected virtual void OnModelLoaded()
    {
    }

    protected virtual void OnModelUnloaded(T oldModel)
    {
    }
}
