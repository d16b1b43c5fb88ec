// Stand-in for the CAD host's ArticulatorRepeatManually (the main window's manual articulator repeat control).
namespace DentalHelperLib
{
    public class ArticulatorRepeatManually
    {
    }
}
