// Stand-in for the CAD host's DentalBaseDotNet.OnContextMenuImmediatlyBeforeShowEvent: a viewer's context menu is about to be shown at a point.
namespace DentalBaseDotNet;

public delegate void OnContextMenuImmediatlyBeforeShowEvent(object sender, System.Windows.Forms.ContextMenuStrip contextMenu, ref System.Drawing.Point in_out_point_where_it_will_be_shown);
