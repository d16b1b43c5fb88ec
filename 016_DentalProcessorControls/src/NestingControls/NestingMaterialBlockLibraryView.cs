using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DentalConfig;
using DentalNesting;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// The view of the material block library that NestingGUI shows (and the material block creator shows for its
    /// prototypes): the library's blanks, filtered by machine, material and construction height, and the buttons by
    /// which the selected blank is loaded, marked as current, reverted or destroyed (each told to NestingGUI by its event;
    /// without a listener, as in the creator's prototypes, the library is left as it is).
    /// </summary>
    public class NestingMaterialBlockLibraryView : UserControl
    {
        private readonly ListBox _entries = new ListBox { DisplayMemberPath = nameof(MaterialBlockLibraryEntry.DisplayBlockNameShort), ToolTip = ConfigBase.Translation["Nesting.DoubleClickToLoadBlank"] };
        private readonly StackPanel _buttons = new StackPanel { Orientation = Orientation.Horizontal };
        private List<string> _reconstructionMaterials = new List<string>();

        public NestingMaterialBlockLibraryView(MaterialBlockLibrary library)
        {
            MaterialBlockLibrary = library;
            if (library != null)
                library.MaterialEntries.CollectionChanged += (s, e) => RefreshFilter();
            _entries.SelectionChanged += (s, e) => UpdateButtons();
            _entries.MouseDoubleClick += (s, e) => LoadSelected();
            AddButton("Nesting.LoadMaterialBlock", LoadSelected);
            AddButton("Nesting.MarkMaterialBlockAsCurrent", MarkSelectedAsCurrent);
            AddButton("Nesting.RollBack", RevertSelected);
            AddButton("Nesting.DestroyMaterialBlock", DestroySelected);
            var panel = new DockPanel();
            DockPanel.SetDock(_buttons, Dock.Bottom);
            panel.Children.Add(_buttons);
            panel.Children.Add(_entries);
            Content = panel;
            UpdateButtons();
        }

        public MaterialBlockLibrary MaterialBlockLibrary { get; }

        public MachineDescriptor CurrentMachineDescriptor { get; set; }

        /// <summary>
        /// Only blanks written for the current machine are shown.
        /// </summary>
        public bool FilterByMachine { get; set; }

        /// <summary>
        /// Only blanks nested in the current machine are shown.
        /// </summary>
        public bool FilterByNestedInCurrentMachine { get; set; }

        /// <summary>
        /// Only blanks of this material descriptor are shown (null: all).
        /// </summary>
        public string MaterialTypeFilter { get; set; }

        /// <summary>
        /// The height of the highest reconstruction to place; blanks lower than it are not shown (NaN: no limit).
        /// </summary>
        public double MaxConstructionHeight { get; set; } = double.NaN;

        /// <summary>
        /// The height filter follows MaxConstructionHeight when the reconstructions change.
        /// </summary>
        public bool ActivateMaxConstructionHeightUsedInFilterOnReconstructionHeightChange { get; set; }

        /// <summary>
        /// While set, the list is not refreshed; clearing it filters and shows the library's blanks again.
        /// </summary>
        public bool IgnoreVisualRefreshes
        {
            get { return _ignoreVisualRefreshes; }
            set
            {
                _ignoreVisualRefreshes = value;
                if (!value)
                    RefreshFilter();
            }
        }

        private bool _ignoreVisualRefreshes = true;

        /// <summary>
        /// The blank selected in the list (null: none).
        /// </summary>
        public MaterialBlockLibraryEntry SelectedEntry => _entries.SelectedItem as MaterialBlockLibraryEntry;

        public IReadOnlyList<MaterialBlockLibraryEntry> FilteredEntries { get; private set; } = new List<MaterialBlockLibraryEntry>();

        public event NestingMaterialBlockMarkAsCurrent OnMarkAsCurrent;

        public event NestingMaterialBlockLibraryViewOnDestroy OnDestroyButton;

        public event NestingMaterialBlockLibraryViewOnRevertHistory OnRevertHistory;

        public event NestingMaterialBlockLibraryViewOnLoadEventHandler NestingMaterialBlockLibraryViewOnLoadEvent;

        /// <summary>
        /// The materials of the reconstructions to place; the blanks of these materials are shown.
        /// </summary>
        public void SetReconstructionMaterials(List<Reconstruction> recs, bool updateGUI)
        {
            _reconstructionMaterials = recs == null ? new List<string>() : recs.Select(r => r.MaterialType).Where(m => !string.IsNullOrEmpty(m)).Distinct().ToList();
            if (ActivateMaxConstructionHeightUsedInFilterOnReconstructionHeightChange && recs != null && recs.Count > 0)
                MaxConstructionHeight = recs.Max(r => r.Height);
            if (updateGUI)
                RefreshFilter();
        }

        public void RefreshFilter()
        {
            var entries = MaterialBlockLibrary == null ? new List<MaterialBlockLibraryEntry>() : MaterialBlockLibrary.MaterialEntries.ToList();
            FilteredEntries = Filter(entries, FilterByMachine || FilterByNestedInCurrentMachine ? CurrentMachineDescriptor : null, MaterialTypeFilter, _reconstructionMaterials, MaxConstructionHeight);
            if (!IgnoreVisualRefreshes)
                _entries.ItemsSource = FilteredEntries;
        }

        /// <summary>
        /// The blanks of the machine (when given), of the material filter (when given) or else of one of the
        /// reconstructions' materials (when any), and high enough for the highest reconstruction (when a height is given).
        /// </summary>
        public static List<MaterialBlockLibraryEntry> Filter(IEnumerable<MaterialBlockLibraryEntry> entries, MachineDescriptor machine, string materialType, IList<string> reconstructionMaterials, double maxConstructionHeight)
        {
            return entries.Where(e =>
                (machine == null || ReferenceEquals(e.MachineDescriptorOnWrite, machine)) &&
                (string.IsNullOrEmpty(materialType) ? (reconstructionMaterials == null || reconstructionMaterials.Count == 0 || reconstructionMaterials.Contains(e.MaterialDescriptor)) : e.MaterialDescriptor == materialType) &&
                (double.IsNaN(maxConstructionHeight) || double.IsNaN(e.Height) || e.Height >= maxConstructionHeight)).ToList();
        }

        /// <summary>
        /// Blanks whose production has finished are marked as produced in the library, and the list shows it.
        /// </summary>
        public void AutoProcessProducedBlocks()
        {
            if (MaterialBlockLibrary == null)
                return;
            MaterialBlockLibrary.AutoProcessProducedBlocks();
            RefreshFilter();
        }

        private void AddButton(string textKey, Action action)
        {
            var button = new Button { Content = ConfigBase.Translation[textKey], Margin = new Thickness(2) };
            button.Click += (s, e) => action();
            _buttons.Children.Add(button);
        }

        /// <summary>
        /// The buttons act on the selected blank, so they are enabled only while one is selected.
        /// </summary>
        private void UpdateButtons()
        {
            foreach (UIElement button in _buttons.Children)
                button.IsEnabled = SelectedEntry != null;
        }

        /// <summary>
        /// The selected blank is loaded into the nesting. The view offers no machine choice, so no machine is passed and
        /// the blank's own machine is taken.
        /// </summary>
        private void LoadSelected()
        {
            var entry = SelectedEntry;
            if (entry == null)
                return;
            bool cancel = false;
            NestingMaterialBlockLibraryViewOnLoadEvent?.Invoke(entry, null, ref cancel);
        }

        /// <summary>
        /// The selected state of a blank becomes its current one, the latest of its blank ID. NestingGUI may refuse before;
        /// after, it takes the blank's entries out of the queue and loads this state if the blank is loaded.
        /// </summary>
        private void MarkSelectedAsCurrent()
        {
            var entry = SelectedEntry;
            if (entry == null || OnMarkAsCurrent == null)
                return;
            bool cancel = false;
            OnMarkAsCurrent(entry, true, ref cancel);
            if (cancel)
                return;
            entry.MaterialFileDateUTC = DateTime.UtcNow;
            OnMarkAsCurrent(entry, false, ref cancel);
        }

        /// <summary>
        /// The selected state of a blank is rolled back: it leaves the library, so the state before it is the latest.
        /// NestingGUI asks first; after, it loads the latest state if the rolled back one was loaded.
        /// </summary>
        private void RevertSelected()
        {
            var entry = SelectedEntry;
            if (entry == null || OnRevertHistory == null)
                return;
            bool cancel = false;
            OnRevertHistory(entry, ref cancel, false);
            if (cancel)
                return;
            MaterialBlockLibrary?.MaterialEntries.Remove(entry);
            OnRevertHistory(entry, ref cancel, true);
        }

        /// <summary>
        /// The selected blank leaves the library unless NestingGUI refuses (it asks when the blank is loaded and takes
        /// the blank's queue entries along).
        /// </summary>
        private void DestroySelected()
        {
            var entry = SelectedEntry;
            if (entry == null || OnDestroyButton == null)
                return;
            bool cancel = false;
            OnDestroyButton(entry, false, ref cancel);
            if (cancel)
                return;
            MaterialBlockLibrary?.MaterialEntries.Remove(entry);
        }
    }
}
