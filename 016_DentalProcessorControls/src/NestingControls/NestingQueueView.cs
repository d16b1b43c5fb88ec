using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DentalNesting;

namespace DentalProcessorControls.NestingControls
{
    public delegate void NestingQueueViewEntriesEventHandler(List<NestingQueueEntry> entries, bool load);

    public delegate void NestingQueueViewAutoLoadEventHandler(List<NestingQueueEntry> entries);

    public delegate void NestingQueueViewEntryEventHandler(NestingQueueEntry entry);

    /// <summary>
    /// The view of the nesting queue that NestingGUI shows: the queue's entries, and the events by which NestingGUI
    /// loads, unloads, shows and produces them.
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
        private readonly ListBox _entries = new ListBox { SelectionMode = SelectionMode.Extended };

        public NestingQueueView(NestingQueue queue)
        {
            NestingQueue = queue;
            AllowDrop = true;
            Drop += (s, e) => NestingQueueDropEvent?.Invoke(this, e);
            Content = _entries;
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
                    _entries.ItemsSource = VisibleEntries(NestingQueue?.Entries, value);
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

        public bool NestingAutoQueueModeAllowed { get; set; }

        public bool NestingAutoQueueModeAllowedAtAll { get; set; }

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
                    _entries.ItemsSource = VisibleEntries(NestingQueue?.Entries, _projectFilter);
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

        public event DragEventHandler NestingQueueDropEvent;

        public event NestingQueueViewEntriesEventHandler OnLoadUnloadButton;

        public event NestingQueueViewAutoLoadEventHandler OnLoadByAutoNestingQueue;

        public event NestingQueueViewEntryEventHandler OnShowNestingForNesting;

        public event NestingQueueViewEntryEventHandler OnProductionButton;

        public event EventHandler NestingQueueViewShowImportDialog;

        public event EventHandler OnCloseButton;
    }
}
