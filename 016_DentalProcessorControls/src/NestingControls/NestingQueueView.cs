using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DentalConfig;
using DentalNesting;

namespace DentalProcessorControls.NestingControls
{
    public delegate void NestingQueueViewEntriesEventHandler(List<NestingQueueEntry> entries, bool load);

    public delegate void NestingQueueViewAutoLoadEventHandler(List<NestingQueueEntry> entries);

    public delegate void NestingQueueViewEntryEventHandler(NestingQueueEntry entry);

    /// <summary>
    /// The view of the nesting queue that NestingGUI shows: the queue's entries, and the buttons (and events) by which
    /// NestingGUI loads, unloads, shows and produces the selected ones, imports files into the queue and closes the view;
    /// in the automatic queue mode the entries that can be nested by their imported placement are loaded by themselves.
    /// </summary>
    public class NestingQueueView : UserControl
    {
        /// <summary>
        /// While a lock lives (an import is running), the automatic queue mode loads nothing.
        /// </summary>
        public sealed class NestingAutoQueueLock : IDisposable
        {
            private NestingQueueView _view;

            public NestingAutoQueueLock(NestingQueueView view)
            {
                _view = view;
                if (_view != null)
                    _view._autoQueueLockCount++;
            }

            public void Dispose()
            {
                if (_view != null)
                    _view._autoQueueLockCount--;
                _view = null;
            }
        }

        private int _autoQueueLockCount;
        private readonly ListBox _entries = new ListBox { SelectionMode = SelectionMode.Extended, DisplayMemberPath = nameof(NestingQueueEntry.FileName) };
        private readonly StackPanel _buttons = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly CheckBox _autoQueueMode = new CheckBox { Content = ConfigBase.Translation["Nesting.AutoNestingQueueMode"], Visibility = Visibility.Collapsed };

        public NestingQueueView(NestingQueue queue)
        {
            NestingQueue = queue;
            AllowDrop = true;
            Drop += (s, e) => NestingQueueDropEvent?.Invoke(this, e);
            _entries.SelectionChanged += (s, e) => UpdateButtons();
            AddButton("Nesting.LoadQueueEntries", true, () => RaiseForSelection(entries => OnLoadUnloadButton?.Invoke(entries, true)));
            AddButton("Nesting.UnloadQueueEntries", true, () => RaiseForSelection(entries => OnLoadUnloadButton?.Invoke(entries, false)));
            AddButton("Nesting.ShowNestingOfQueueEntry", true, () => RaiseForSelection(entries => OnShowNestingForNesting?.Invoke(entries[0])));
            AddButton("Nesting.ProduceQueueEntry", true, () => RaiseForSelection(entries => OnProductionButton?.Invoke(entries[0])));
            AddButton("Nesting.ImportConstructionButton", false, () => NestingQueueViewShowImportDialog?.Invoke(this, EventArgs.Empty));
            AddButton("Close", false, () => OnCloseButton?.Invoke(this, EventArgs.Empty));
            _autoQueueMode.Click += (s, e) => LoadByAutoNestingQueueIfPossible();
            var panel = new DockPanel();
            DockPanel.SetDock(_buttons, Dock.Bottom);
            DockPanel.SetDock(_autoQueueMode, Dock.Top);
            panel.Children.Add(_buttons);
            panel.Children.Add(_autoQueueMode);
            panel.Children.Add(_entries);
            Content = panel;
            UpdateButtons();
        }

        public NestingQueue NestingQueue { get; }

        /// <summary>
        /// Only the entries of this project are listed (null: all).
        /// </summary>
        public string ProjectFilter
        {
            get { return _projectFilter; }
            set
            {
                _projectFilter = value;
                if (!IgnoreVisualRefreshes)
                    Refresh();
            }
        }

        private string _projectFilter;

        /// <summary>
        /// The entries of the project (all when no project is given).
        /// </summary>
        public static List<NestingQueueEntry> VisibleEntries(IEnumerable<NestingQueueEntry> entries, string projectName)
        {
            if (entries == null)
                return new List<NestingQueueEntry>();
            return entries.Where(e => string.IsNullOrEmpty(projectName) || e.ProjectName == projectName).ToList();
        }

        public bool CloseNestingButtonVisible { get; set; }

        /// <summary>
        /// The automatic queue mode is on (its check box).
        /// </summary>
        public bool NestingAutoQueueModeAllowed
        {
            get { return _autoQueueMode.IsChecked == true; }
            set { _autoQueueMode.IsChecked = value; }
        }

        /// <summary>
        /// The automatic queue mode is offered at all (its check box is shown).
        /// </summary>
        public bool NestingAutoQueueModeAllowedAtAll
        {
            get { return _autoQueueMode.Visibility == Visibility.Visible; }
            set { _autoQueueMode.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// The automatic queue mode may load now: it is allowed and no import holds it back.
        /// </summary>
        public bool IsAutoQueueLoadPossible => NestingAutoQueueModeAllowedAtAll && NestingAutoQueueModeAllowed && _autoQueueLockCount == 0;

        /// <summary>
        /// While set, the list is not refreshed; clearing it shows the queue's entries again.
        /// </summary>
        public bool IgnoreVisualRefreshes
        {
            get { return _ignoreVisualRefreshes; }
            set
            {
                _ignoreVisualRefreshes = value;
                if (!value)
                    Refresh();
            }
        }

        private bool _ignoreVisualRefreshes = true;

        /// <summary>
        /// Selects the entries in the list and scrolls to the first (select: they become the selection).
        /// </summary>
        public void BringIntoView(List<NestingQueueEntry> entries, bool select)
        {
            if (entries == null || entries.Count == 0)
                return;
            IgnoreVisualRefreshes = false;
            if (select)
            {
                _entries.SelectedItems.Clear();
                foreach (var entry in entries)
                    _entries.SelectedItems.Add(entry);
            }
            _entries.ScrollIntoView(entries[0]);
        }

        /// <summary>
        /// Shows the project's entries again; in the automatic queue mode those that can be nested are loaded.
        /// </summary>
        private void Refresh()
        {
            _entries.ItemsSource = VisibleEntries(NestingQueue?.Entries, _projectFilter);
            LoadByAutoNestingQueueIfPossible();
        }

        /// <summary>
        /// The automatic queue mode loads the shown entries that their imported placement can nest and that are neither
        /// in use nor nested yet.
        /// </summary>
        private void LoadByAutoNestingQueueIfPossible()
        {
            if (!IsAutoQueueLoadPossible)
                return;
            var entries = VisibleEntries(NestingQueue?.Entries, _projectFilter).Where(e => e.IsAutoNestingPossibleUsingExternalNestingInformation && !e.IsCurrentlyUsed
                && (e.Status == NestingQueueEntryStatus.None || e.Status == NestingQueueEntryStatus.Scanned)).ToList();
            if (entries.Count > 0)
                OnLoadByAutoNestingQueue?.Invoke(entries);
        }

        private void AddButton(string textKey, bool needsSelection, Action action)
        {
            var button = new Button { Content = ConfigBase.Translation[textKey], Margin = new Thickness(2), Tag = needsSelection };
            button.Click += (s, e) => action();
            _buttons.Children.Add(button);
        }

        /// <summary>
        /// The buttons for the selected entries are enabled only while entries are selected.
        /// </summary>
        private void UpdateButtons()
        {
            foreach (Button button in _buttons.Children)
                button.IsEnabled = !(bool)button.Tag || _entries.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Tells the selected entries (in list order) to the action; nothing when none is selected.
        /// </summary>
        private void RaiseForSelection(Action<List<NestingQueueEntry>> raise)
        {
            var entries = _entries.Items.Cast<NestingQueueEntry>().Where(e => _entries.SelectedItems.Contains(e)).ToList();
            if (entries.Count > 0)
                raise(entries);
        }

        public event DragEventHandler NestingQueueDropEvent;

        public event NestingQueueViewEntriesEventHandler OnLoadUnloadButton;

        public event NestingQueueViewAutoLoadEventHandler OnLoadByAutoNestingQueue;

        public event NestingQueueViewEntryEventHandler OnShowNestingForNesting;

        public event NestingQueueViewEntryEventHandler OnProductionButton;

        public event EventHandler NestingQueueViewShowImportDialog;

        public event EventHandler OnCloseButton;
    }
}
