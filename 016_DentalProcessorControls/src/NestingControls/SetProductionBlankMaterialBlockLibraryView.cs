using System;
using System.Collections.Generic;
using System.Windows.Controls;
using DentalNesting;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// The material block library as the production blank step shows it (no file declares it; its members are the ones
    /// ProductionBlankProcessorControl calls): one entry view per library entry, the machines the library offers when the
    /// machine filter is off, and the load and selection events.
    /// </summary>
    public class SetProductionBlankMaterialBlockLibraryView : UserControl, IDisposable
    {
        /// <summary>
        /// One library entry as offered for a production unit: the entry, the machine it is filtered to, and the slot and
        /// color selected for it.
        /// </summary>
        public class MaterialBlockLibraryEntryView
        {
            public MaterialBlockLibraryEntryView(MaterialBlockLibraryEntry entry)
            {
                MaterialBlockLibraryEntry = entry;
            }

            public MaterialBlockLibraryEntryView(MaterialBlockLibraryEntry entry, MachineDescriptor machine, MaterialBlockSlot slot, MaterialBlockColorType color)
                : this(entry)
            {
                CurrentMachineDescriptorFilter = machine;
                UpdateMaterialBlockTypeDescriptor(slot, color);
            }

            public MaterialBlockLibraryEntry MaterialBlockLibraryEntry { get; }

            public MachineDescriptor CurrentMachineDescriptorFilter { get; set; }

            public string MaterialType => MaterialBlockLibraryEntry?.MaterialType;

            /// <summary>The slot chosen for the entry, with the machine it sits in.</summary>
            public SlotSelection SelectedSlot { get; private set; }

            /// <summary>The color chosen for the entry.</summary>
            public ColorSelection SelectedColor { get; private set; }

            /// <summary>Takes the slot (on the view's machine) and the color; a null one clears its choice.</summary>
            public void UpdateMaterialBlockTypeDescriptor(MaterialBlockSlot slot, MaterialBlockColorType color)
            {
                SelectedSlot = slot == null ? null : new SlotSelection { MaterialBlockSlot = slot, MachineDescriptor = CurrentMachineDescriptorFilter };
                SelectedColor = color == null ? null : new ColorSelection { MaterialBlockColorType = color };
            }
        }

        public class SlotSelection
        {
            public MaterialBlockSlot MaterialBlockSlot { get; set; }
            public MachineDescriptor MachineDescriptor { get; set; }
        }

        public class ColorSelection
        {
            public MaterialBlockColorType MaterialBlockColorType { get; set; }
        }

        private readonly Dictionary<MaterialBlockLibraryEntry, MaterialBlockLibraryEntryView> _entryViews = new Dictionary<MaterialBlockLibraryEntry, MaterialBlockLibraryEntryView>();

        /// <summary>The entry view a drag from the library carries (set while the library drags one); null otherwise.</summary>
        public static MaterialBlockLibraryEntryView MaterialBlockLibraryEntryViewWithColorForUsageInDrop { get; set; }

        public event EventHandler OnLoadButton;
        public event EventHandler OnMaterialLibraryGridSelectionChanged;

        /// <summary>The machines to try when the view's machine filter is off.</summary>
        public List<MachineDescriptor> AllMachinesIfCurrentMachineDescriptorFilterDisabled { get; set; }

        /// <summary>The view of the entry, made once per entry.</summary>
        public MaterialBlockLibraryEntryView GetEntryView(MaterialBlockLibraryEntry entry)
        {
            if (entry == null)
                return null;
            if (!_entryViews.TryGetValue(entry, out var view))
                _entryViews[entry] = view = new MaterialBlockLibraryEntryView(entry);
            return view;
        }

        public void Dispose()
        {
            _entryViews.Clear();
            OnLoadButton = null;
            OnMaterialLibraryGridSelectionChanged = null;
        }
    }
}
