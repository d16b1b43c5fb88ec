// Stand-in for the CAD host's DentalConfig.ViewModels.IViewModelWithModel.
namespace DentalConfig.ViewModels;

public interface IViewModelWithModel : IViewModel
{
    object Model { get; }

    void Load(object model);
}
