// Stand-in for the CAD host's DentalHelperLib.ToolStripHelper: translation and tree helpers of Windows Forms menus.
using System.Collections.Generic;
using DentalConfig;
using MenuItem = System.Windows.Controls.MenuItem;
using ToolStripItem = System.Windows.Forms.ToolStripItem;
using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;

namespace DentalHelperLib
{
    public static class ToolStripHelper
    {
        // Every item below the menu item, each followed by its own children.
        public static List<ToolStripItem> GetAllToolStripMenuItemChildren(this ToolStripMenuItem menuItem)
        {
            var children = new List<ToolStripItem>();
            foreach (ToolStripItem child in menuItem.DropDownItems)
            {
                children.Add(child);
                if (child is ToolStripMenuItem childMenuItem)
                    children.AddRange(childMenuItem.GetAllToolStripMenuItemChildren());
            }
            return children;
        }

        // Gives the item the translation of the line thickness name; true when it was translated.
        public static bool TranslateLineThickness(string name, ToolStripItem item)
        {
            var text = item.Text;
            if (!ConfigBase.Translation.TryTranslate(name, ref text))
                return false;
            item.Text = text;
            return true;
        }

        public static bool TranslateLineThickness(string name, MenuItem item)
        {
            var text = item.Header as string;
            if (!ConfigBase.Translation.TryTranslate(name, ref text))
                return false;
            item.Header = text;
            return true;
        }

        // Gives the item the translation of its plural name, else of its name, else of its header.
        public static void TranslatePluralName(string pluralName, string name, MenuItem item)
        {
            var key = !string.IsNullOrEmpty(pluralName) ? pluralName : !string.IsNullOrEmpty(name) ? name : item.Header?.ToString();
            if (key != null)
                item.Header = ConfigBase.Translation[key];
        }

        // Translates the menu's item texts (their names are translation keys); the host's icons and style are absent.
        public static void ApplyStyleIconsAndTextTranslations(System.Windows.Forms.ToolStrip toolStrip, bool translate, System.Drawing.Point location)
        {
            if (!translate)
                return;
            foreach (ToolStripItem item in toolStrip.Items)
            {
                if (!string.IsNullOrEmpty(item.Text))
                    item.Text = ConfigBase.Translation[item.Text];
            }
        }
    }
}
