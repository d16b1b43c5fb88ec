// Stand-in for the CAD host's DentalGUIHelper.SolverenSearchMenuItemInformationTag: what the search popup keeps in a menu item's Tag.
using System.Windows.Forms;

namespace DentalGUIHelper
{
    public class SolverenSearchMenuItemInformationTag
    {
        public SolverenSearchMenuItemInformationTag(bool hasActualIcon, string name, object originalTag, bool isBold = false)
        {
            HasActualIcon = hasActualIcon;
            Name = name;
            OriginalTag = originalTag;
            IsBold = isBold;
        }

        public bool HasActualIcon { get; }

        public string Name { get; }

        // The Tag the item had before.
        public object OriginalTag { get; }

        public bool IsBold { get; }

        public ToolStripItemCollection DropDownItems { get; set; }

        public bool IsInsideHiddenObjectsMenu { get; set; }
    }
}
