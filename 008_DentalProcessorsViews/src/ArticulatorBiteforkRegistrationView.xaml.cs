/*
 * The constructor sets up the XAML components and the async helper, then saves the scene's
 * visibility and transparency/mouse-collider flags.
 */
using DentalConfig.TypeExtensions;
using DentalHelperLib;
using DentalProcessors.ViewModels.Interface.Articulator;

namespace DentalProcessors.Views;

public partial class ArticulatorBiteforkRegistrationView
{
    public ArticulatorBiteforkRegistrationView(IArticulatorBiteforkRegistrationViewModel viewModel)
        : base(viewModel)
    {
        InitializeComponent();
        InitializeAsyncHelper();

        SaveVisibilityFlags();
        SaveTransparencyAndMouseColliderFlag();
    }
}
