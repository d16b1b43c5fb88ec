// Stand-in for the CAD host's DentalHelperLib.ViewModelWithModel: a view model that shows one model object.
namespace DentalHelperLib
{
    public class ViewModelWithModel<T> : ViewModel, DentalConfig.ViewModels.IViewModelWithModel
    {
        public T Model => ModelInternal;

        protected T ModelInternal { get; private set; }

        // Loads the given model; without one the view model loads its own.
        public void Load(object model)
        {
            ModelInternal = model is T given ? given : OnLoadModel();
            OnModelLoaded();
        }

        // Lets go of the model.
        public void Unload()
        {
            ModelInternal = default;
        }

        protected virtual T OnLoadModel()
        {
            return default;
        }

        protected virtual void OnModelLoaded()
        {
        }
    }
}
