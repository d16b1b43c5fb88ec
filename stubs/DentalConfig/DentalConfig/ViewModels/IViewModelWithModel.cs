// Stand-in for the CAD host's DentalConfig.ViewModels.IViewModelWithModel.
namespace DentalConfig.ViewModels;

public interface IViewModelWithModel : IViewModel
{
    void Load(object model);
}
