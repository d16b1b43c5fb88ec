/*
 * Builds and manages a searchable popup over a WinForms context menu. When no menu is given, it
 * uses a toolbox menu generated by the main window plus the visible expert-toolbar buttons.
 * ShowSolverenSearchWindow flattens the menu into SolverenSearchItem entries, assigns recoloured
 * icons, wraps item tags and picks a translated header, then opens the popup inside a
 * DentalToolWindow and hooks its closing and selection events. Weak references to the last popup,
 * its source menu and its tool window let a repeated request for the same menu act as a toggle
 * through CloseSolverenSearchWindow. The search toggle button is unchecked when the tracked tool
 * window closes, when an entry is selected and when a close call succeeds.
 * OnPreviewMouseLeftDownUp closes an open popup when the user clicks buttons, text boxes, combo
 * boxes or popups elsewhere.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Extensions;
using DentalConfig.Utils;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using welnodor.Maintenance;
using FontStyle = System.Drawing.FontStyle;
using MenuItem = System.Windows.Controls.MenuItem;
using ToolStrip = System.Windows.Forms.ToolStrip;
using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;

namespace DentalProcessorControls;

/// <summary>
/// Holds the popup state for one main window and one search toggle button.
/// </summary>
public class DentalCADSolverenSearchWindow
{
    /// <summary>
    /// Weak references keep this helper from holding a closed popup, its tool window or its source
    /// menu alive; all three are cleared together when the tracked tool window closes.
    /// </summary>
    private WeakReference<DentalToolWindow>? _solverenSearchWindowLastToolWindowReference;
    /// <summary>
    /// Last search popup created by ShowSolverenSearchWindow.
    /// </summary>
    private WeakReference<SolverenSearchWindow>? _solverenSearchWindowLast;
    /// <summary>
    /// Menu the last popup was built from, or null when it was built from a generated toolbox menu;
    /// it is compared by reference to detect a repeated request for the same menu.
    /// </summary>
    private WeakReference<ContextMenuStrip>? _solverenSearchWindowLastContextMenuStrip;
    private readonly DentalCADWindow _mainWindow;
    /// <summary>
    /// Toggle button that opens the popup in toolbar mode; its checked state decides the default
    /// anchor and is reset on close.
    /// </summary>
    private readonly ToggleButton _actionButtonSearch;
    /// <summary>
    /// Lock that disables the viewer's auto-focus on mouse move while a popup is shown; it is
    /// replaced on each show and disposed on close or on a failed show.
    /// </summary>
    private IDisposable? _viewerAutoFocusOnMouseMoveDisabledLock;

    public DentalCADSolverenSearchWindow(DentalCADWindow mainWindow, ToggleButton actionButtonSearch)
    {
        _mainWindow = mainWindow;
        _actionButtonSearch = actionButtonSearch;
    }

    /// <summary>
    /// Opens the search popup for the given context menu, or for a generated toolbox menu when none
    /// is given, after closing any open popup. Entries are collected into a flat list, with
    /// expert-toolbar buttons first and then menu entries. For a caller-supplied menu, the entries
    /// are also mirrored as nested menu items. anchorElement is passed to the popup for placement;
    /// for a caller-supplied menu, the tool window is instead positioned from the mouse and cannot
    /// dock.
    /// </summary>
    public void ShowSolverenSearchWindow(ContextMenuStrip? contextMenuStrip = null,
        SolverenSearchWindow.SolverenSearchAnchorElement? anchorElement = null)
    {
        // A supplied menu with no items shows nothing; a null menu is allowed and switches to
        // generated toolbar mode.
        if (contextMenuStrip?.Items.Count == 0) return;
        using var bt = new BenchmarkToken("SolverenSearchWindow: ShowSolverenSearchWindow executed");
        // Keeps the wait cursor up for the whole build; a second hourglass at the end extends it
        // until the dispatcher reaches input priority.
        using var hw = new HourGlassHolder();
        SolverenAppInfo.StatisticsLogUsage("SolverenSearchWindow.Show");
        ErrorReporting.AddSessionEvent("SolverenSearchWindow.CreateStrip");
        var previousContextMenuStrip = default(ContextMenuStrip);
        // Flat list of search entries; in generated mode it can hold the same Name more than once
        // and is deduplicated before being handed to the popup.
        var itemsPrivateList = new List<SolverenSearchItem>();
        // True when the menu comes from GenerateToolBoxContextMenu rather than the caller; this
        // decides docking, positioning, whether toolbar items are added and how entries reach the
        // popup.
        var wasGenerated = false;
        var solverenSearchWindow = default(SolverenSearchWindow);
        using var bt1 = new BenchmarkToken("SolverenSearchWindow: Setup WeakReference _solverenSearchWindowLastContextMenuStrip");
        {
            // The previous menu must be read before CloseSolverenSearchWindow runs, because
            // closing clears this weak reference.
            _solverenSearchWindowLastContextMenuStrip?.TryGetTarget(out previousContextMenuStrip);
            // CloseSolverenSearchWindow is the first operand, so it runs on every call; asking
            // again for the menu already shown only closes it, which makes the request a toggle.
            if (CloseSolverenSearchWindow() && previousContextMenuStrip is not null && contextMenuStrip is not null &&
                contextMenuStrip == previousContextMenuStrip)
                return;
            // Stored even when null, so a later generated-mode request never matches a remembered
            // menu.
            _solverenSearchWindowLastContextMenuStrip = new WeakReference<ContextMenuStrip?>(contextMenuStrip);
            if (contextMenuStrip is null)
            {
                using var bt2 = new BenchmarkToken("SolverenSearchWindow: GenerateToolBoxContextMenu executed");
                // No menu was passed, so the main window supplies its toolbox menu and the popup
                // runs in toolbar mode.
                contextMenuStrip = _mainWindow.GenerateToolBoxContextMenu();
                wasGenerated = true;
                // When the search button is checked and no anchor was given, the popup is anchored
                // to that button, with -10 as the second argument.
                if (_actionButtonSearch.IsChecked.GetValueOrDefault() && anchorElement is null)
                    anchorElement = new SolverenSearchWindow.SolverenSearchAnchorElement(_actionButtonSearch, -10);
                SolverenAppInfo.StatisticsLogUsage("SolverenSearchWindow.ToolBarMode");
                ErrorReporting.AddSessionEvent("SolverenSearchWindow.ToolBarModeEvent");
            }
        }

        using (new BenchmarkToken("SolverenSearchWindow: SolverenSearchWindow & DentalToolWindow initialized"))
        {
            // Menu styling settings are copied into the popup settings, together with the DPI
            // scale of the screen that holds the main window.
            var solverenSearchWindowSettings = new SolverenSearchWindowSetting
            {
                ColorizeMenuIconFrames = ApplicationSettings.ColorizeMenuIconFrames,
                ColorizeMenuIcons = ApplicationSettings.ColorizeMenuIcons,
                RecolorMenuIcons = ApplicationSettings.RecolorMenuIcons,
                MenuIconFrameColorCount = ApplicationSettings.MenuIconFrameColorCount,
                InvertIconsInMenu = ApplicationSettings.InvertIconsInMenu,
                MenuIconFrameWidth = ApplicationSettings.MenuIconFrameWidth,
                MenuColorsDarkThemeTargetContrast = ApplicationSettings.MenuColorsDarkThemeTargetContrast,
                MenuItemImageUseCache = ApplicationSettings.MenuItemImageUseCache,
                MenuItemDropdownPostponeTranslationAndStyle = ApplicationSettings.MenuItemDropdownPostponeTranslationAndStyle,
                DpiScaleOfScreen = WPFScreen.GetScreenFrom(Window.GetWindow(_mainWindow))?.DpiScaleFactor,
                ToolStripDropDownBackground =
                    SolverenToolStripRenderer.Instance.ColorTable.ToolStripDropDownBackground
            };
            // wasGenerated and the anchor go to the popup, so its own placement logic knows which
            // mode it is in.
            solverenSearchWindow = new SolverenSearchWindow(_mainWindow, solverenSearchWindowSettings, wasGenerated, anchorElement);
            _solverenSearchWindowLast = new WeakReference<SolverenSearchWindow>(solverenSearchWindow);
            // The header text comes from the first of these labels that exists, searched
            // recursively by name: ObjectName, then ObjectNameWithToolTip (which also supplies a
            // tooltip), then NoProjectLoaded, then ProjectName.
            if (contextMenuStrip.Items.Find("ObjectName", true).FirstOrDefault() is ToolStripLabel contextMenuName)
            {
                solverenSearchWindow.SolverenSearchWindowHeaderText = contextMenuName.Text;
            }
            else if (contextMenuStrip.Items.Find("ObjectNameWithToolTip", true).FirstOrDefault() is ToolStripLabel
                     contextMenuNameWithToolTip)
            {
                solverenSearchWindow.SolverenSearchWindowHeaderText = contextMenuNameWithToolTip.Text;
                solverenSearchWindow.SolverenSearchWindowHeaderToolTip = contextMenuNameWithToolTip.ToolTipText;
            }
            else if (contextMenuStrip.Items["NoProjectLoaded"] is ToolStripLabel contextMenuNoProjectLoaded)
            {
                // Unlike the other lookups, this indexer checks only top-level items, and this
                // label's text is passed through the translation table.
                solverenSearchWindow.SolverenSearchWindowHeaderText =
                    ConfigBase.Translation[contextMenuNoProjectLoaded.Text];
            }
            else if (contextMenuStrip.Items.Find("ProjectName", true).FirstOrDefault() is ToolStripLabel
                         contextMenuProjectNameStripLabel)
            {
                solverenSearchWindow.SolverenSearchWindowHeaderText = contextMenuProjectNameStripLabel.Text;
            }

            // A drop-down menu item named ObjectNameDropDown overrides whatever header the label
            // chain chose.
            if (contextMenuStrip.Items.Find("ObjectNameDropDown", true).FirstOrDefault() is ToolStripMenuItem
                     contextMenuNameDropDown)
            {
                solverenSearchWindow.SolverenSearchWindowHeaderText = contextMenuNameDropDown.Text;
            }

            ErrorReporting.AddSessionEvent($"SolverenSearchWindow.CreateWindow(MenuItemsToShow={contextMenuStrip?.Items.Count})");
            // The popup is hosted in a tool window styled by the
            // SolverenSearchWindowToolWindowBaseStyle resource; if that resource is not found,
            // null is passed as the style.
            var toolWindow = _mainWindow.OpenToolWindow(new DentalToolWindowParameters(solverenSearchWindow!, "",
                false, true,
                _mainWindow.TryFindResource("SolverenSearchWindowToolWindowBaseStyle") as Style, false));
            // The window sizes itself to the popup content and is placed manually;
            // remembered-position reload is turned off so a saved position does not replace the
            // computed one.
            toolWindow.SizeToContent = SizeToContent.WidthAndHeight;
            toolWindow.PositionRememberingWindow_AutoReloadOnInitialize = false;
            toolWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            toolWindow.SnapsToDevicePixels = true;
            // For a caller-supplied context menu, the window behaves like a popup at the cursor:
            // it cannot dock and takes its position from the mouse.
            if (!wasGenerated)
            {
                toolWindow.DockingAllowed = false;
                solverenSearchWindow.CalculateWindowPositionUsingMousePosition(toolWindow);
            }
            // Remembered so the Closing handler can tell this window apart from earlier tool
            // windows that also raise Closing.
            _solverenSearchWindowLastToolWindowReference = new WeakReference<DentalToolWindow>(toolWindow);
            toolWindow.Closing += solverenSearchWindow_Closing;
            // Removing before adding keeps the handler attached only once, even if this runs again
            // on the same popup instance.
            solverenSearchWindow.SearchItemSelectionChangedEvent -= SolverenSearchWindow_OnSelectionChanged;
            solverenSearchWindow.SearchItemSelectionChangedEvent += SolverenSearchWindow_OnSelectionChanged;
            using var processedToken = new BenchmarkToken(
                       "SolverenSearchWindow: Items from contextMenuStrip & ExpertToolBar processed and added to the list");
            {
                // Entries are collected only from a non-empty menu; an empty generated menu leaves
                // the list empty.
                if (contextMenuStrip?.Items.Count > 0)
                {
                    //add contextMenu items
                    if (wasGenerated)
                    {
                        // In toolbar mode, the main window appends its additional entries to the
                        // generated menu before the menu is flattened.
                        _mainWindow.AddItemsToContextMenu(contextMenuStrip.Items);
                    }
                    //add expert ToolBar items
                    if (_mainWindow.ExpertModeToolbarEnabled && wasGenerated == true &&
                        _mainWindow.ExpertModeToolbarWindow?.Visibility == Visibility.Visible)
                    {
                        var toolbarItems = new List<SolverenSearchItem>();
                        // Button visibility is refreshed first, so the Visible filter below
                        // reflects the current state.
                        _mainWindow.ExpertToolbarManager.UpdateVisibilityOfButtons(false);
                        var toolbarButtons = _mainWindow.ExpertToolbarManager.ProcessorButtons
                            .Where(item => item.Visibility == Visibility.Visible);
                        if (toolbarButtons != null && toolbarButtons.Count() > 0)
                        {
                            var toolStripItemsFromToolbarManager = new ContextMenuStrip().Items;
                            foreach (var button in toolbarButtons)
                            {
                                // Each visible expert-toolbar button becomes an entry whose
                                // command calls the button's click handler; its ID is
                                // DentalCADExpertToolbarButton. followed by the button's function
                                // identifier.
                                var item = new SolverenSearchItem(button.ButtonText, button.ButtonText, null,
                                    new RelayCommand(_ => button.OnClick()), "", 0, false, true, false,
                                    "DentalCADExpertToolbarButton." + button.InternalIdentifierOfFunction);
                                // The highest-priority processor is marked as the current item.
                                if (button.IsHighestPriorityProcessor)
                                {
                                    item.IsCurrentItem = true;
                                }
                                toolbarItems.Add(item);
                            }

                            foreach (var cmItem in toolStripItemsFromToolbarManager)
                            {
                                if (cmItem is ToolStripMenuItem stripMenuItem)
                                {
                                    toolbarItems.Add(new SolverenSearchItem(
                                        string.IsNullOrWhiteSpace(stripMenuItem.Name)
                                            ? stripMenuItem.Text
                                            : stripMenuItem.Name, stripMenuItem.Text,
                                        stripMenuItem.Image, new RelayCommand(_ => stripMenuItem.PerformClick()), "", 0,
                                        false, true, false,
                                        "DentalCADContextMenu." + (string.IsNullOrWhiteSpace(stripMenuItem.Name)
                                            ? stripMenuItem.Text
                                            : stripMenuItem.Name)));
                                }
                            }
                        }

                        // Toolbar entries go in before menu entries, so when names collide in the
                        // generated-mode deduplication, the toolbar entry is kept.
                        itemsPrivateList.AddRange(toolbarItems);
                        //header for toolbar actions
                        if (_mainWindow.CurrentJaw.SelectedTeeth.Count > 0)
                        {
                            // With teeth selected, the toolbar's label becomes the header, with
                            // the translated additional-teeth text removed from it.
                            solverenSearchWindow.SolverenSearchWindowHeaderText = _mainWindow.ExpertToolbarManager.LabelContent
                                .Replace(ConfigBase.Translation["ExpertToolbar.SelectedTeethToolbar.AdditionalTeeth.Text"],
                                    string.Empty);
                        }
                    }

                    // Flattens the menu: top-level menu items are expanded into their children,
                    // other enabled items with text become plain entries, and labels are skipped.
                    foreach (var _item in contextMenuStrip.Items)
                    {
                        if (_item is ToolStripLabel) continue;
                        if (_item is ToolStripMenuItem stripMenuItem)
                        {
                            // A first drop-down label named ObjectNameInDropDown supplies the
                            // header tooltip, unless ObjectNameWithToolTip already set one.
                            if (stripMenuItem.HasDropDownItems && stripMenuItem.DropDownItems[0] is ToolStripLabel
                                {
                                    Name: "ObjectNameInDropDown"
                                } &&
                                solverenSearchWindow.SolverenSearchWindowHeaderToolTip is null)
                            {
                                // If the label text names an existing path, the tooltip shows its
                                // full path; otherwise the text is used as it is.
                                solverenSearchWindow.SolverenSearchWindowHeaderToolTip =
                                    !string.IsNullOrWhiteSpace(stripMenuItem.DropDownItems[0].Text) &&
                                    System.IO.Path.Exists(stripMenuItem.DropDownItems[0].Text)
                                        ? System.IO.Path.GetFullPath(stripMenuItem.DropDownItems[0].Text)
                                        : stripMenuItem.DropDownItems[0].Text;
                            }

                            // Children are whatever GetAllToolStripMenuItemChildren returns for
                            // this top-level item; submenus and leaves are told apart below by
                            // HasDropDownItems.
                            var subItems = stripMenuItem.GetAllToolStripMenuItemChildren();
                            var subItemWasAdded = false;
                            // Declared outside the child loop, so the combined name built for a
                            // submenu carries over to the leaves that follow it.
                            var nameForNewItem = string.Empty;
                            foreach (var subItem in subItems)
                            {
                                // Reset for each child; submenus set it to false so they are
                                // listed under their own combined text, while leaves keep true.
                                var newNameForItems = true;
                                var isInsideHiddenObjectsMenu = false;
                                // Empty or disabled children are skipped entirely and do not count
                                // as added.
                                if (!subItem.Text.IsNullOrEmpty() && subItem.Enabled)
                                {
                                    // A child with its own drop-down is a submenu; it starts a new
                                    // combined name that later leaves reuse.
                                    if (subItem is ToolStripMenuItem { HasDropDownItems: true })
                                    {
                                        newNameForItems = false;
                                        // The hidden-objects menu, while it still has its
                                        // untranslated default text, gets the translated caption
                                        // before the combined name is built from it.
                                        if (stripMenuItem.Name == "HiddenObjects" &&
                                            stripMenuItem.Text == "Hidden Objects ...")
                                        {
                                            stripMenuItem.Text = ConfigBase.Translation["HiddenObjects"];
                                            isInsideHiddenObjectsMenu = true;
                                        }

                                        nameForNewItem = TranslateToolStripItemAndSubItemText(stripMenuItem, subItem);
                                    }
                                    else
                                    {
                                        // For a leaf, the combined name is rebuilt from its direct
                                        // owner when the current name does not contain the owner's
                                        // Name, or does contain the owner's Text. Example: after
                                        // submenu A under parent P set the name, a leaf whose
                                        // owner has Name B, which is not in that name, gets a name
                                        // built from B and the leaf.
                                        if (subItem.OwnerItem != null &&
                                            (nameForNewItem.IsNotNullNorEmpty() &&
                                             subItem.OwnerItem.Name.IsNotNullNorEmpty() &&
                                             !nameForNewItem.Contains(subItem.OwnerItem.Name) ||
                                             nameForNewItem.IsNotNullNorEmpty() &&
                                             subItem.OwnerItem.Text.IsNotNullNorEmpty() &&
                                             nameForNewItem.Contains(subItem.OwnerItem.Text)))
                                        {
                                            nameForNewItem =
                                                TranslateToolStripItemAndSubItemText(subItem.OwnerItem, subItem);
                                            // A leaf counts as inside the hidden-objects menu when
                                            // its owner's owner is named HiddenObjects.
                                            isInsideHiddenObjectsMenu =
                                                subItem.OwnerItem.OwnerItem?.Name == "HiddenObjects";
                                        }
                                        else if (subItem.OwnerItem?.OwnerItem is not null &&
                                                 subItem.OwnerItem.OwnerItem.Name == "HiddenObjects")
                                        {
                                            isInsideHiddenObjectsMenu = true;
                                        }
                                    }

                                    // Set for any non-empty enabled child, including the two file
                                    // commands below, which do not become list entries.
                                    subItemWasAdded = true;
                                    // OpenContainingFolder and CopyFileName become dedicated
                                    // commands on the popup instead of search entries; both run
                                    // the original item's click through ExecuteCommandForMenuItem.
                                    if (subItem.Name == "OpenContainingFolder")
                                    {
                                        solverenSearchWindow.OpenContainingFolderCommand = new RelayCommand(_ =>
                                        {
                                            solverenSearchWindow.ExecuteCommandForMenuItem(
                                                new SolverenSearchMenuItemInformationTag(true, subItem.Name!,
                                                    subItem.Name), () => subItem.PerformClick());
                                        });
                                    }
                                    else if (subItem.Name == "CopyFileName")
                                    {
                                        solverenSearchWindow.CopyFileNameCommand = new RelayCommand(_ =>
                                        {
                                            solverenSearchWindow.ExecuteCommandForMenuItem(
                                                new SolverenSearchMenuItemInformationTag(true, subItem.Name!,
                                                    subItem.Name), () => subItem.PerformClick());
                                        });
                                    }
                                    else
                                    {
                                        var hasActualIcon = false;
                                        // The frame colour comes from the item's name and the
                                        // dark-theme contrast setting; GetValueOrDefault gives the
                                        // default colour when none is returned.
                                        var color = ColorParams.GetIconColor(subItem.Name,
                                            ApplicationSettings.MenuIconFrameColorCount,
                                            ApplicationSettings.MenuColorsDarkThemeTargetContrast,
                                            SolverenToolStripRenderer.Instance.ColorTable
                                                .ToolStripDropDownBackground).GetValueOrDefault();
                                        // First case: an icon is registered under the item's own
                                        // name. It is recoloured and, if recolouring yields null,
                                        // the parent's image is used instead.
                                        if (ConfigBase.Icon
                                                .GetBitmap(subItem.Name, false) is not null)
                                        {
                                            subItem.Image = ConfigBase.Icon
                                                                .RecolorIcon(
                                                                    ConfigBase.Icon
                                                                        .GetBitmap(subItem.Name, false),
                                                                    color)
                                                            ?? stripMenuItem.Image;
                                            // Only icons that come from the icon registry count as
                                            // actual icons; an image merely inherited from the
                                            // parent leaves this false.
                                            hasActualIcon = subItem.Image is not null;
                                            // The original Tag is wrapped, not replaced.
                                            // LoadSolverenSearchItemOriginalTag unwraps it again.
                                            subItem.Tag =
                                                new SolverenSearchMenuItemInformationTag(hasActualIcon, subItem.Name,
                                                    subItem.Tag);
                                            solverenSearchWindow.AddToolStripItemToToolStripItemsWithTagList(subItem);
                                        }
                                        else
                                        {
                                            // Second case: no icon exists under the item's name.
                                            // When neither the item nor its parent has an image,
                                            // the colour is recomputed from the parent's name,
                                            // because the parent's icon may be used next.
                                            if (subItem.Image is null && stripMenuItem.Image is null)
                                            {
                                                color = ColorParams.GetIconColor(stripMenuItem.Name,
                                                    ApplicationSettings.MenuIconFrameColorCount,
                                                    ApplicationSettings.MenuColorsDarkThemeTargetContrast,
                                                    SolverenToolStripRenderer.Instance.ColorTable
                                                        .ToolStripDropDownBackground).GetValueOrDefault();
                                            }

                                            // An image already on the item is kept; otherwise the
                                            // parent's image is inherited.
                                            subItem.Image = subItem.Image ?? stripMenuItem.Image;
                                            // If there is still no image, the parent's registered
                                            // icon is recoloured and used, and only then is the
                                            // tag wrapped and registered.
                                            if (subItem.Image is null &&
                                                ConfigBase.Icon.GetBitmap(stripMenuItem.Name,
                                                    false) is not null)
                                            {
                                                subItem.Image = ConfigBase.Icon.RecolorIcon(
                                                    ConfigBase.Icon.GetBitmap(stripMenuItem.Name, false), color);
                                                hasActualIcon = subItem.Image is not null;
                                                subItem.Tag =
                                                    new SolverenSearchMenuItemInformationTag(hasActualIcon, subItem.Name,
                                                        subItem.Tag);
                                                solverenSearchWindow.AddToolStripItemToToolStripItemsWithTagList(subItem);
                                            }
                                        }

                                        // An ObjectName item whose tag is still a raw
                                        // ObjectPartInfo and whose owner is the hidden-objects
                                        // menu gets a wrapped tag. That tag also keeps the item's
                                        // drop-down items, so the SubmenuOpened handler can fill
                                        // them on demand.
                                        if (subItem.Name == "ObjectName" &&
                                            subItem.Tag is ObjectPartInfo &&
                                            subItem is System.Windows.Forms.ToolStripMenuItem stripSubMenuItem)
                                        {
                                            if (subItem.OwnerItem?.Name == "HiddenObjects")
                                            {
                                                isInsideHiddenObjectsMenu = true;
                                                subItem.Tag = new SolverenSearchMenuItemInformationTag(false, subItem.Name,
                                                    subItem.Tag)
                                                { DropDownItems = stripSubMenuItem.DropDownItems, IsInsideHiddenObjectsMenu = isInsideHiddenObjectsMenu };
                                            }
                                        }

                                        // Items inside the hidden-objects menu are not added as
                                        // flat entries.
                                        if (!isInsideHiddenObjectsMenu)
                                        {
                                            // A leaf on a drop-down that follows a submenu is
                                            // listed under the combined submenu name. Its own Text
                                            // is translated only after the entry is created, so
                                            // the entry keeps the combined name.
                                            if (newNameForItems && nameForNewItem.IsNotNullNorEmpty() &&
                                                subItem.IsOnDropDown)
                                            {
                                                itemsPrivateList.Add(new SolverenSearchItem(subItem.Name!,
                                                    nameForNewItem, subItem.Image,
                                                    new RelayCommand(_ => subItem.PerformClick()), "", 0,
                                                    hasActualIcon, newNameForItems, false,
                                                    "DentalCADContextMenuEntry." + subItem.Name));
                                                subItem.Text = ConfigBase.Translation[subItem.Text];
                                            }
                                            else
                                            {
                                                // Submenus, and leaves without a combined name, get
                                                // a combined parent-and-child text written back into
                                                // the item before the entry is created from it.
                                                subItem.Text = TranslateToolStripItemAndSubItemText(stripMenuItem,
                                                    subItem);
                                                itemsPrivateList.Add(new SolverenSearchItem(subItem.Name!,
                                                    subItem.Text, subItem.Image,
                                                    new RelayCommand(_ => subItem.PerformClick()), "", 0,
                                                    hasActualIcon, newNameForItems, false,
                                                    "DentalCADContextMenuEntry." + subItem.Name));
                                            }
                                        }
                                    }
                                }
                            }

                            //check for active menus in case of a icon name missmatch
                            if (subItemWasAdded == false)
                            {
                                // A top-level item with no usable children is listed by itself; a
                                // bold font marks it, and a bold item also gets a wrapped tag that
                                // carries that flag.
                                var isBold = false;
                                var font = stripMenuItem.Font;
                                if (font is not null && font.Bold)
                                {
                                    isBold = font.Bold;
                                    stripMenuItem.Tag = new SolverenSearchMenuItemInformationTag(false, stripMenuItem.Name,
                                        stripMenuItem.Tag, font.Bold);
                                    solverenSearchWindow.AddToolStripItemToToolStripItemsWithTagList(stripMenuItem);
                                }

                                // The entry's Name falls back to Text when the item has no Name,
                                // and the same value forms the ID suffix.
                                itemsPrivateList.Add(new SolverenSearchItem(
                                    string.IsNullOrWhiteSpace(stripMenuItem.Name)
                                        ? stripMenuItem.Text
                                        : stripMenuItem.Name, stripMenuItem.Text, stripMenuItem.Image,
                                    new RelayCommand(_ => stripMenuItem.PerformClick()), "", 0, false, true, isBold,
                                    "DentalCADContextMenu." + (string.IsNullOrWhiteSpace(stripMenuItem.Name)
                                        ? stripMenuItem.Text
                                        : stripMenuItem.Name)));
                            }
                        }
                        else if (_item is ToolStripItem stripItem && !stripItem.Text.IsNullOrEmpty() &&
                                 stripItem.Enabled &&
                                 stripItem.Tag is not SolverenToolStripRenderer.MenuItemHeadlineTag)
                        {
                            // Other top-level items are listed when they are enabled and have
                            // text, except headline rows marked by a MenuItemHeadlineTag.
                            itemsPrivateList.Add(new SolverenSearchItem(
                                string.IsNullOrWhiteSpace(stripItem.Name) ? stripItem.Text : stripItem.Name,
                                stripItem.Text, stripItem.Image,
                                new RelayCommand(_ => stripItem.PerformClick()), "", 0, false, true, false,
                                "DentalCADContextMenu." + (string.IsNullOrWhiteSpace(stripItem.Name)
                                    ? stripItem.Text
                                    : stripItem.Name)));
                        }
                    }
                }
            }

            using var addedToken = new BenchmarkToken(
                       "SolverenSearchWindow: Items from contextMenuStrip & ExpertToolBar added to the SolverenSearchWindow");
            {
                // Checked items use the same background colour as the WinForms renderer.
                solverenSearchWindow.CheckedBackgroundBrush = new SolidColorBrush(ColorUtil.ToWPFColor(
                    SolverenToolStripRenderer.GetBackgroundColorChecked()));
                // Runs each time a WPF submenu opens in the popup and translates or fills that
                // submenu's children at that point.
                solverenSearchWindow.SubmenuOpened += (sender, _) =>
                {
                    if (sender is MenuItem parentMenuItem)
                    {
                        foreach (var menuItemSender in parentMenuItem.Items)
                        {
                            if (menuItemSender is MenuItem menuItem)
                            {
                                // Tags wrapped during flattening arrive here; ObjectPartInfo tags
                                // flagged as inside the hidden-objects menu are handled separately
                                // and skip the translation below.
                                var tag = menuItem.Tag as SolverenSearchMenuItemInformationTag;
                                if (tag is not null)
                                {
                                    var objectPartInfo = tag.OriginalTag as ObjectPartInfo;
                                    if (objectPartInfo is not null &&
                                        tag.IsInsideHiddenObjectsMenu)
                                    {
                                        // Hidden-object entries show the viewer object's name as
                                        // their header.
                                        menuItem.Header = objectPartInfo.ViewerObject.Name;

                                        // Content is built only for the child under the mouse, so
                                        // opening the submenu does not build menus for every
                                        // hidden object.
                                        if (!menuItem.IsMouseOver) continue;

                                        // The viewer fills the stored WinForms drop-down
                                        // collection with the object's context menu content.
                                        objectPartInfo.Viewer
                                            ?.CreateContextMenuContent(tag.DropDownItems, objectPartInfo);
                                        // Only the first NoOptions placeholder is removed from the
                                        // WinForms items, and the loop below removes only the
                                        // first WPF child whose header is NoOptions.
                                        for (int i = 0; i < tag.DropDownItems.Count; i++)
                                        {
                                            if (tag.DropDownItems[i].Name == "NoOptions")
                                            {
                                                tag.DropDownItems.RemoveAt(i);
                                                break;
                                            }
                                        }

                                        //handle hidden options
                                        for (int i = 0; i < menuItem.Items.Count; i++)
                                        {
                                            if (menuItem.Items[i] is MenuItem menuItemSubItem &&
                                                menuItemSubItem.Header.ToString() == "NoOptions")
                                            {
                                                menuItem.Items.RemoveAt(i);
                                                break;
                                            }
                                        }

                                        // If the WPF submenu still has children, they are kept;
                                        // otherwise it is filled from the WinForms items.
                                        if (menuItem.Items.Count > 0) continue;
                                        solverenSearchWindow.AddMenuItems(tag.DropDownItems, menuItem, true);

                                        continue;
                                    }
                                }

                                // Line-thickness entries are translated by TranslateLineThickness;
                                // when it returns true, nothing else is done for that entry.
                                if (menuItem.Header is not null &&
                                    menuItem.Header.ToString()!.StartsWith("LineThickness.") &&
                                    ToolStripHelper.TranslateLineThickness(menuItem.Header.ToString(), menuItem))
                                {
                                }
                                else
                                {
                                    // For other entries, a Name ending in .Plural is cut back to
                                    // its base key; for example, Tooth.Plural loses its last seven
                                    // characters and becomes Tooth.
                                    var pluralName = (string?)null;
                                    if (menuItem.Name is not null && menuItem.Name.EndsWith(".Plural"))
                                    {
                                        pluralName = menuItem.Name.Substring(0, menuItem.Name.Length - 7);
                                    }

                                    //Dynamic translation
                                    if (pluralName.IsNullOrEmpty() == false || menuItem.Name.IsNullOrEmpty() == false || menuItem.Header is not null)
                                    {
                                        // Translation runs when there is a plural key, a Name or a
                                        // header to work from.
                                        ToolStripHelper.TranslatePluralName(pluralName, menuItem.Name, menuItem);
                                    }
                                }
                            }
                        }
                    }
                };

                // In toolbar mode, entries are deduplicated by Name and the first is kept, so
                // toolbar entries win. With a supplied menu, the full list is used and the menu is
                // also mirrored as nested WPF menu items.
                if (wasGenerated)
                {
                    solverenSearchWindow.AddItems(itemsPrivateList.GroupBy(t => t.Name)
                        .Select(group => group.First()).ToList());
                }
                else
                {
                    solverenSearchWindow.AddItems(itemsPrivateList);
                    solverenSearchWindow.AddMenuItems(contextMenuStrip!.Items);
                }

                solverenSearchWindow.SetEvents(true, toolWindow);
                ErrorReporting.AddSessionEvent("SolverenSearchWindowShowing.ShowWindow");
                try
                {
                    // A tool window disposed during setup is not shown; the focus lock is released
                    // and the method ends.
                    if (toolWindow.IsDisposed)
                    {
                        _viewerAutoFocusOnMouseMoveDisabledLock?.Dispose();
                        return;
                    }

                    toolWindow.Show();
                }
                catch (Exception ex)
                {
                    // A failure in Show is reported and ends the call after the focus lock is
                    // released.
                    ErrorReporting.HandleException(
                        new Exception("SolverenSearchWindowShowing.ShowWindow.Exception", ex), true);
                    _viewerAutoFocusOnMouseMoveDisabledLock?.Dispose();
                    return;
                }

                // Placement runs here only if the popup has not placed itself during Show.
                if (!solverenSearchWindow.PlaceSolverenSearchWindowDone)
                {
                    solverenSearchWindow.PlaceSolverenSearchWindow(toolWindow);
                }
            }

            // Any lock left from a previous show is released before a new one is taken; the new
            // lock lives until a tool window closes or the next show.
            _viewerAutoFocusOnMouseMoveDisabledLock?.Dispose();
            _viewerAutoFocusOnMouseMoveDisabledLock = new AutoFocusOnMouseMoveDisabledLock();
            // These are not in a using block; the callback at input priority disposes them, so the
            // wait cursor and the timing last until the window can take input.
            var hToShow = new HourGlassHolder();
            var btToShow = new BenchmarkToken("SolverenSearchWindow: ShowSolverenSearchWindow End to Input");
            toolWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
            {
                hToShow.Dispose();
                btToShow.Dispose();
                ErrorReporting.AddSessionEvent("SolverenSearchWindowShowing.ShowWindowFinished");
            }));
        }
    }

    /// <summary>
    /// Builds the display text "Parent S Child", where S is the
    /// SolverenSearchItemAndSubItemCharacterSeparator setting and each part goes through the
    /// translation table. A parent whose Text already contains S keeps that Text; otherwise Names
    /// are preferred, then Texts, then a translated placeholder.
    /// </summary>
    public string TranslateToolStripItemAndSubItemText(ToolStripItem parentItem, ToolStripItem subItem)
    {
        // The parent text already holds the separator, so it was combined earlier and its Text is
        // reused as the parent part.
        if (parentItem.Text.IsNotNullNorEmpty() &&
            parentItem.Text.Contains(ApplicationSettings.SolverenSearchItemAndSubItemCharacterSeparator))
        {
            // When TranslateLineThickness accepts a LineThickness item, the child's Text is used
            // as the child part.
            if (subItem.Name.IsNotNullNorEmpty() && subItem.Name.StartsWith("LineThickness.") &&
                ToolStripHelper.TranslateLineThickness(subItem.Name, subItem))
            {
                return
                    $"{ConfigBase.Translation[parentItem.Text]} {ApplicationSettings.SolverenSearchItemAndSubItemCharacterSeparator} {ConfigBase.Translation[subItem.Text]}";
            }

            // A child without a Name falls back to its Text; otherwise its Name is the translation
            // key.
            if (!subItem.Name.IsNotNullNorEmpty())
            {
                return
                    $"{ConfigBase.Translation[parentItem.Text]} {ApplicationSettings.SolverenSearchItemAndSubItemCharacterSeparator} {ConfigBase.Translation[subItem.Text]}";
            }

            return
                $"{ConfigBase.Translation[parentItem.Text]} {ApplicationSettings.SolverenSearchItemAndSubItemCharacterSeparator} {ConfigBase.Translation[subItem.Name]}";
        }

        // When both Names are set, the Names are the keys, unless the child's Name carries the
        // _ToolStripHelperTranslateTextInsteadOfName marker, which sends it on to the Text case.
        // Example: parent Name Color and child Name Red give the translations of Color and Red
        // with S between them, joined by spaces.
        if (parentItem.Name.IsNotNullNorEmpty() && subItem.Name.IsNotNullNorEmpty() &&
            subItem.Name.Contains("_ToolStripHelperTranslateTextInsteadOfName") == false)
        {
            return
                $"{ConfigBase.Translation[parentItem.Name]} {ApplicationSettings.SolverenSearchItemAndSubItemCharacterSeparator} {ConfigBase.Translation[subItem.Name]}";
        }

        // Texts are the last usable source, and both must be non-empty.
        if (parentItem.Text.IsNotNullNorEmpty() && subItem.Text.IsNotNullNorEmpty())
        {
            return
                $"{ConfigBase.Translation[parentItem.Text]} {ApplicationSettings.SolverenSearchItemAndSubItemCharacterSeparator} {ConfigBase.Translation[subItem.Text]}";
        }

        // Neither pair is usable, so a translated placeholder is returned instead of an empty
        // string.
        return ConfigBase.Translation["SolverenSearchWindow.NoNameNorText.Item"];
    }

    /// <summary>
    /// Reverses one level of the tag wrapping done during flattening; items whose tag is not
    /// wrapped are left unchanged.
    /// </summary>
    public void LoadSolverenSearchItemOriginalTag(ToolStripItem item)
    {
        if (item.Tag is SolverenSearchMenuItemInformationTag tag)
        {
            item.Tag = tag.OriginalTag;
        }
    }

    #region ["SolverenSearchWindow"]

    /// <summary>
    /// Handles Closing for every tool window it was attached to. The focus lock is released in
    /// every case, but state is reset only for the window recorded by the last show.
    /// </summary>
    private void solverenSearchWindow_Closing(object? sender, CancelEventArgs e)
    {
        _viewerAutoFocusOnMouseMoveDisabledLock?.Dispose();
        if (_solverenSearchWindowLastToolWindowReference is not null)
        {
            _solverenSearchWindowLastToolWindowReference.TryGetTarget(out var win);
            // A Closing event from an earlier tool window, raised after a newer popup was opened,
            // must not clear the references held for the newer one.
            if (win is not null && sender is not null && ReferenceEquals(sender, win))
            {
                ErrorReporting.AddSessionEvent("SolverenSearchWindowClosingEvent");
                SolverenAppInfo.StatisticsLogUsage("SolverenSearchWindow.Closing");
                _solverenSearchWindowLast = null;
                _solverenSearchWindowLastContextMenuStrip = null;
                _solverenSearchWindowLastToolWindowReference = null;
                // The search toggle button is unchecked so that it matches the closed popup.
                if (_actionButtonSearch is not null)
                {
                    if (_actionButtonSearch.IsChecked.GetValueOrDefault(false))
                    {
                        _actionButtonSearch.IsChecked = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true when some popup was closed. ShowSolverenSearchWindow relies on this for its
    /// toggle.
    /// </summary>
    public bool CloseSolverenSearchWindow()
    {
        _solverenSearchWindowLast = null;
        _solverenSearchWindowLastContextMenuStrip = null;
        DentalToolWindow? window = null;
        _solverenSearchWindowLastToolWindowReference?.TryGetTarget(out window);
        if (_solverenSearchWindowLast?.TryGetTarget(out var solverenSearchWindow) == true && solverenSearchWindow is not null)
        {
            solverenSearchWindow.CloseThisSolverenSearchWindow(window);
            _solverenSearchWindowLast = null;
            _solverenSearchWindowLastContextMenuStrip = null;
            _solverenSearchWindowLastToolWindowReference = null;
            _actionButtonSearch.IsChecked = false;
            return true;
        }

        // Static fallback that closes whichever search popup is open, whether or not this instance
        // opened it; a non-null result counts as a close, so the toggle button is unchecked to
        // match.
        if (SolverenSearchWindow.CloseAnySolverenSearchWindow() is not null)
        {
            _actionButtonSearch.IsChecked = false;
            return true;
        }

        // Nothing was closed, so ShowSolverenSearchWindow goes on to open a new popup.
        return false;
    }

    /// <summary>
    /// Picking an entry closes the popup and resets the search button, whether or not a popup was
    /// found to close.
    /// </summary>
    private void SolverenSearchWindow_OnSelectionChanged()
    {
        CloseSolverenSearchWindow();
        _actionButtonSearch.IsChecked = false;
    }

    /// <summary>
    /// While a search popup is open, a click on a button with a context menu, a text box, a combo
    /// box or a popup element elsewhere closes the search popup and carries out the intended
    /// action. The method is async void because it waits before closing on popup clicks, and
    /// callers cannot await it.
    /// </summary>
    public async void OnPreviewMouseLeftDownUp(MouseButtonEventArgs e)
    {
        if (SolverenSearchWindow.FindAnySolverenSearchWindow() is not null)
        {
            // Only clicks inside tool windows or user controls other than the search popup are
            // handled; clicks in the popup itself are left to the popup.
            if (e.OriginalSource is FrameworkElement clickedElement &&
                (e.Source is DentalToolWindowBase || e.Source is System.Windows.Controls.UserControl) &&
                e.Source is not SolverenSearchWindow)
            {
                if (clickedElement is System.Windows.Controls.Button clickedButton)
                {
                    // For a button with its own context menu, the search popup is closed, the
                    // button's window is activated and the context menu is opened at the button.
                    var contextMenu = clickedButton.ContextMenu;
                    if (contextMenu is not null)
                    {
                        SolverenSearchWindow.CloseAnySolverenSearchWindow();
                        ActivateParentWindow(clickedButton);
                        contextMenu.PlacementTarget = clickedButton;
                        contextMenu.UpdateLayout();
                        contextMenu.IsOpen = true;
                    }
                }
                else if (clickedElement is System.Windows.Controls.TextBox clickedTextBox)
                {
                    // A click on a text box closes the popup and gives the box focus in its
                    // activated window.
                    SolverenSearchWindow.CloseAnySolverenSearchWindow();
                    ActivateParentWindow(clickedTextBox);
                    clickedTextBox?.Focus();
                }
                else
                {
                    // Other elements are checked for an enclosing combo box, which is then opened,
                    // and separately for an enclosing popup; both checks can apply to the same
                    // click.
                    var clickedComboBox = clickedElement.FindVisualOrLogicalAncestor<System.Windows.Controls.ComboBox>();
                    if (clickedComboBox is not null)
                    {
                        SolverenSearchWindow.CloseAnySolverenSearchWindow();
                        ActivateParentWindow(clickedComboBox);
                        clickedComboBox.IsDropDownOpen = true;
                    }

                    // Inside another popup, the search popup is closed only after the configured
                    // delay.
                    if (clickedElement.FindVisualOrLogicalAncestor<System.Windows.Controls.Primitives.Popup>() is not null)
                    {
                        //Has to be done, so the click action is executed
                        await Task.Delay(ApplicationSettings.SolverenSearchWindowClickInteractionCloseWindowDelay);

                        SolverenSearchWindow.CloseAnySolverenSearchWindow();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Activates the window that contains the element before that element's own UI opens; does
    /// nothing for a null element or for one that is not in a window.
    /// </summary>
    private void ActivateParentWindow(FrameworkElement? element)
    {
        if (element == null)
        {
            return;
        }

        var window = Window.GetWindow(element);
        if (window is not null)
        {
            window.Activate();
        }
    }

    #endregion
}
