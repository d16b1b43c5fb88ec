// Stand-in for the CAD host's contract of tool window content that confirms or requests closing (DentalConfig.IDentalToolWindowConfirmOrRequestClosing).
namespace DentalConfig
{
    public interface IDentalToolWindowConfirmOrRequestClosing
    {
        event RequestClosingEvent RequestClosing;

        bool ConfirmClosing();
    }
}
