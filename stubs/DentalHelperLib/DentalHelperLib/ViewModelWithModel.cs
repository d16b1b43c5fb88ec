// Stand-in for the CAD host's DentalHelperLib.ViewModelWithModel<T>: a view model that wraps one model at a time.
using DentalConfig.ViewModels;

namespace DentalHelperLib;

public class ViewModelWithModel<T> : ViewModel, IViewModelWithModel
{
    protected T ModelInternal { get; private set; }

    public T Model => ModelInternal;

    object IViewModelWithModel.Model => ModelInternal;

    /// <summary>Unloads the model held so far (if any), then takes the given one; without one the view model loads its own.</summary>
    public void Load(object model)
    {
        if (ModelInternal is not null)
            OnModelUnloaded(ModelInternal);
        ModelInternal = model is null ? OnLoadModel() : (T)model;
        OnModelLoaded();
    }

    public override void Unload()
    {
        if (ModelInternal is null)
            return;
        OnModelUnloaded(ModelInternal);
        ModelInternal = default;
    }

    protected virtual T OnLoadModel()
    {
        return default;
    }

    protected virtual void OnModelLoaded()
    {
    }

    protected virtual void OnModelUnloaded(T oldModel)
    {
    }
}
