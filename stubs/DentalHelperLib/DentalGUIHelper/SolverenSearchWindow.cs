// Stand-in for the CAD host's DentalGUIHelper.SolverenSearchWindow: the searchable popup of menu entries shown in a tool window.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DentalHelperLib;
using Brush = System.Windows.Media.Brush;
using MenuItem = System.Windows.Controls.MenuItem;
using ToolStripItem = System.Windows.Forms.ToolStripItem;
using ToolStripItemCollection = System.Windows.Forms.ToolStripItemCollection;
using UserControl = System.Windows.Controls.UserControl;

namespace DentalGUIHelper
{
    public class SolverenSearchWindow : UserControl
    {
        // The popup shown last, while its tool window is open.
        private static SolverenSearchWindow _current;

        private readonly List<SolverenSearchItem> _items = new List<SolverenSearchItem>();
        private readonly List<ToolStripItem> _toolStripItemsWithTag = new List<ToolStripItem>();
        private DentalToolWindow _toolWindow;

        // The host lays out and colours the popup from these; nothing is laid out here.
        public SolverenSearchWindow(Window mainWindow, SolverenSearchWindowSetting settings, bool wasGenerated,
            SolverenSearchAnchorElement anchorElement)
        {
        }

        // The element the popup is placed at, with a vertical offset.
        public class SolverenSearchAnchorElement
        {
            public SolverenSearchAnchorElement(FrameworkElement element, double offset)
            {
                Element = element;
                Offset = offset;
            }

            public FrameworkElement Element { get; }

            public double Offset { get; }
        }

        public string SolverenSearchWindowHeaderText { get; set; }

        public string SolverenSearchWindowHeaderToolTip { get; set; }

        public ICommand OpenContainingFolderCommand { get; set; }

        public ICommand CopyFileNameCommand { get; set; }

        public Brush CheckedBackgroundBrush { get; set; }

        public bool PlaceSolverenSearchWindowDone { get; private set; }

        // Raised when an entry is picked.
        public event Action SearchItemSelectionChangedEvent;

        // Raised when a submenu of the menu tree opens; the sender is its MenuItem.
        public event RoutedEventHandler SubmenuOpened;

        public void AddItems(IEnumerable<SolverenSearchItem> items)
        {
            _items.AddRange(items);
        }

        public void AddToolStripItemToToolStripItemsWithTagList(ToolStripItem item)
        {
            _toolStripItemsWithTag.Add(item);
        }

        // The host builds a WPF menu tree from the strip's items (under parent or at the top); the stand-in shows no menu.
        public void AddMenuItems(ToolStripItemCollection items, MenuItem parent = null, bool isSubmenu = false)
        {
        }

        // Runs the entry's action and tells that an entry was picked.
        public void ExecuteCommandForMenuItem(SolverenSearchMenuItemInformationTag tag, Action action)
        {
            action?.Invoke();
            SearchItemSelectionChangedEvent?.Invoke();
        }

        public void SetEvents(bool set, DentalToolWindow toolWindow)
        {
            _toolWindow = set ? toolWindow : null;
            if (set)
                _current = this;
            else if (_current == this)
                _current = null;
        }

        public void CalculateWindowPositionUsingMousePosition(DentalToolWindow toolWindow)
        {
        }

        public void PlaceSolverenSearchWindow(DentalToolWindow toolWindow)
        {
            PlaceSolverenSearchWindowDone = true;
        }

        public void CloseThisSolverenSearchWindow(DentalToolWindow toolWindow)
        {
            if (_current == this)
                _current = null;
            (toolWindow ?? _toolWindow)?.Close();
        }

        public static SolverenSearchWindow FindAnySolverenSearchWindow()
        {
            return _current;
        }

        // Closes the open popup; returns it, or null when none was open.
        public static SolverenSearchWindow CloseAnySolverenSearchWindow()
        {
            var window = _current;
            window?.CloseThisSolverenSearchWindow(null);
            return window;
        }
    }
}
