// Stand-in for the CAD host's DentalData.ToothCutViewController, the contract of a tooth cut view a jaw hands its cut view to.
using System.Windows.Forms;

namespace DentalData
{
    public interface ToothCutViewController
    {
        void CreateGroupSelectorRotationContextMenu(ToolStripItemCollection menuItems, List<ToothPart> toothParts, List<Tooth> toothRestriction);
    }
}
