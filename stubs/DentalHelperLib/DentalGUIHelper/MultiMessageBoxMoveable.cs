// Stand-in for the CAD host's movable message box with several options (DentalGUIHelper.MultiMessageBoxMoveable): no dialog can be shown here, so it answers ChosenOption (-1, closed, unless the caller sets it).
namespace DentalGUIHelper
{
    public static class MultiMessageBoxMoveable
    {
        public static int ChosenOption { get; set; } = -1;

        public static int Show(string title, string description, List<DentalConfig.MultiMessageBoxItemData> items) => ChosenOption;
    }
}
