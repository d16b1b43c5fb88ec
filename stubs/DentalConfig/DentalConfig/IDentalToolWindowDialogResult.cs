// Stand-in for the CAD host's contract of tool window content that hands back a dialog result (DentalConfig.IDentalToolWindowDialogResult).
namespace DentalConfig
{
    public interface IDentalToolWindowDialogResult
    {
        bool? DialogResult { get; }
    }
}
