// Stand-in for the CAD host's DentalConfig.ViewModels.IViewModel.
namespace DentalConfig.ViewModels;

public interface IViewModel
{
    void Unload();
}
