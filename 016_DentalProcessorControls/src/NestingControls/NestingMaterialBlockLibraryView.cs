using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using DentalNesting;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// The view of the material block library that NestingGUI shows (and the material block creator shows for its
    /// prototypes): the library's blanks, filtered by machine, material and construction height, and the events by
    /// which NestingGUI loads, marks, reverts and destroys them.
    /// </summary>
    public class NestingMaterialBlockLibraryView : UserControl
    {
        private readonly ListBox _entries = new ListBox();
        private List<string> _reconstructionMaterials = new List<string>();

        public NestingMaterialBlockLibraryView(MaterialBlockLibrary library)
        {
            MaterialBlockLibrary = library;
            Content = _entries;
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

        public bool IgnoreVisualRefreshes { get; set; } = true;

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
    }
}
