// Stand-in for the CAD host's DentalBaseDotNet.GetContextMenuStripContentEvent: asks the handlers for the items of a viewer's context menu.
namespace DentalBaseDotNet
{
    public delegate void GetContextMenuStripContentEvent(System.Windows.Forms.ToolStripItemCollection items, ObjectPartInfo objectPartInfo);
}
