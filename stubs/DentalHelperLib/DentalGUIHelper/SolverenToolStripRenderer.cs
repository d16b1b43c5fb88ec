// Stand-in for the CAD host's DentalGUIHelper.SolverenToolStripRenderer, the renderer and fonts of its Windows Forms menus.
using System.Drawing;
using System.Windows.Forms;

namespace DentalGUIHelper
{
    public class SolverenToolStripRenderer : ToolStripProfessionalRenderer
    {
        public static SolverenToolStripRenderer Instance { get; } = new SolverenToolStripRenderer();

        public static Font DefaultMenuItemFontHeadline { get; set; } = SystemFonts.MenuFont;

        public static Font DefaultMenuItemFontHeadlineBold { get; set; } = new Font(SystemFonts.MenuFont, FontStyle.Bold);

        // The background of a checked menu item.
        public static Color GetBackgroundColorChecked() => Instance.ColorTable.CheckBackground;

        // The Tag of a menu item drawn as a headline.
        public class MenuItemHeadlineTag
        {
        }
    }
}
