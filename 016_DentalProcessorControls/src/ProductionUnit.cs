using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using DentalNesting;
using DentalProcessors;
using DentalProcessorControls.NestingControls;

namespace DentalProcessorControls
{
    /// <summary>
    /// The parts produced together from one blank (a single reconstruction, or the parts of a bridge), with the
    /// blank chosen for them and its production data: the production unit of ProductionBlankProcessorControl (no file held it;
    /// it stands beside the control so that its rules need no WPF).
    /// </summary>
    public class ProductionUnit : List<ToothPart>, IProductionUnit, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ProductionUnit(IEnumerable<ToothPart> parts)
            : base(parts)
        {
        }

        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public ToothPartType ProductionBlankType => ToothPartType.ProductionBlank;
        public ToothPartType ProductionBlankDecorationType => ToothPartType.ProductionBlankDecoration;
        public ToothPartType ProductionBlankAllowedAreaMarkerType => ToothPartType.ProductionBlankAllowedAreaMarker;
        public ToothPartType ProductionBlankSupportType => ToothPartType.ProductionBlankSupport;

        /// <summary>
        /// Groups the parts of the teeth into production units: each merged part is one unit (its source parts go with it),
        /// and each reconstruction that no merged part holds is a unit of its own.
        /// </summary>
        public static List<ProductionUnit> CreateProductionUnits(IEnumerable<Tooth> teeth)
        {
            var units = new List<ProductionUnit>();
            var merged = teeth.SelectMany(t => t.GetAllPartsByType(ToothPartTypeCollection.MergedParts)).Distinct().ToList();
            foreach (var part in merged)
                units.Add(new ProductionUnit(new[] { part }));
            foreach (var part in teeth.SelectMany(t => t.GetAllPartsByType(ToothPartTypeCollection.Reconstructions)).Distinct())
            {
                if (merged.Contains(part) || merged.Any(m => m.MergedPartSourceToothParts.Contains(part)))
                    continue;
                units.Add(new ProductionUnit(new[] { part }));
            }
            return units;
        }

        private IEnumerable<Tooth> Teeth => this.SelectMany(p => p.Teeth).Distinct();

        /// <summary>The unit as shown to the user: its teeth, e.g. "11, 12".</summary>
        public string UnitName => ToothList.ToothNumbersForDisplay(this, true);

        private ToothPart PartOfType(ToothPartType type) => Teeth.Select(t => t[type]).FirstOrDefault(b => b != null);

        /// <summary>The blank of the unit: the blank part on the first of its teeth that has one.</summary>
        public ToothPart CurrentBlank => PartOfType(ProductionBlankType);

        public ToothPart CurrentBlankSupport => PartOfType(ProductionBlankSupportType);

        /// <summary>The blank, its support, decoration and allowed area marker, each once.</summary>
        public List<ToothPart> CurrentBlankAndSupportsAndDecorationsEtc =>
            new[] { ProductionBlankType, ProductionBlankSupportType, ProductionBlankDecorationType, ProductionBlankAllowedAreaMarkerType }
                .SelectMany(type => Teeth.Select(t => t[type])).Where(p => p != null).Distinct().ToList();

        private SetProductionBlankMaterialBlockLibraryView.MaterialBlockLibraryEntryView _materialBlockLibraryEntryView;

        public SetProductionBlankMaterialBlockLibraryView.MaterialBlockLibraryEntryView MaterialBlockLibraryEntryView
        {
            get => _materialBlockLibraryEntryView;
            set
            {
                _materialBlockLibraryEntryView = value;
                OnPropertyChanged(nameof(MaterialBlockLibraryEntryView));
                OnPropertyChanged(nameof(MaterialBlockLibraryEntry));
            }
        }

        public MaterialBlockLibraryEntry MaterialBlockLibraryEntry => MaterialBlockLibraryEntryView?.MaterialBlockLibraryEntry;

        /// <summary>The material descriptor of the chosen library entry.</summary>
        public MaterialBlockTypeDescriptor SelectedMaterialBlockTypeDescriptor =>
            MaterialBlockLibraryEntry?.MaterialDescriptor == null ? null : Nesting.MaterialBlockTypeProvider?.GetMaterialDescriptorByName(MaterialBlockLibraryEntry.MaterialDescriptor);

        /// <summary>The name under which a library file dragged onto the unit is known (its full path).</summary>
        public string DragDropName => MaterialBlockLibraryEntry?.FullPath;

        public string MaterialType => MaterialBlockLibraryEntryView?.MaterialType;

        public string MaterialDescriptorForDisplay => MaterialBlockLibraryEntry?.MaterialDescriptor;

        private IEnumerable<string> PartMaterials => this.SelectMany(p => new[] { p.Material, p.MaterialName }).Where(m => !string.IsNullOrWhiteSpace(m)).Distinct();

        /// <summary>The materials of the parts as shown to the user, e.g. "Zr, PMMA".</summary>
        public string MaterialDisplayNames => string.Join(", ", PartMaterials);

        /// <summary>The construction materials of the parts, each once.</summary>
        public List<ConstructionMaterial> ConstructionMaterials =>
            this.Where(p => !string.IsNullOrWhiteSpace(p.Material)).GroupBy(p => p.Material)
                .Select(g => new ConstructionMaterial { Name = g.Key, MaterialDisplayName = g.First().MaterialName ?? g.Key }).ToList();

        /// <summary>Whether the chosen block's material type is none of the parts' materials (parts without materials never mismatch).</summary>
        public bool IsMaterialTypeMismatch =>
            !string.IsNullOrWhiteSpace(MaterialType) && PartMaterials.Any() && !PartMaterials.Contains(MaterialType, StringComparer.OrdinalIgnoreCase);

        public bool IsAbutment => this.Any(p => p.Tooth != null && p.Tooth.IsAbutmentTooth);

        /// <summary>Whether the parts went through the nesting (production) already.</summary>
        public bool IsPartAlreadyProduced => Count > 0 && this.All(p => p.GetProcessorsUsed(typeof(NestingProcessor)));

        /// <summary>Whether a tooth of the unit asks for a blank (restriction) by its construction parameters.</summary>
        public bool BlankIsRequiredByConstructionParam => Teeth.Any(t => t.GetConstructionParam(ConstructionParam.ProductionBlankRestrictionType) > 0);

        public string LotNo { get; set; }
        public bool IsLotNoEnabled { get; set; }
        public bool IsLotNoRequired { get; set; }
        public bool ShowLotNoFieldInThisStep => IsLotNoEnabled;

        public bool AllowBlankSelection { get; set; } = true;

        public bool ProductionBlankCreateSupport { get; set; }
        public bool ProductionBlankCreateSupportButOnlyAtAccept { get; set; }
        public bool ToolPathCalculationPossible { get; set; }
        public bool AllowSprueEditor => ProductionBlankCreateSupport;

        /// <summary>The support creation result: null before it ran, true when it failed.</summary>
        public bool? CreateSupportFailed { get; set; }

        public bool UpdateBlankIsCurrentlyRunningForThisProductionUnit { get; set; }

        public CancellationTokenSource UpdateProductionUnitNestingTaskCancellationTokenSource { get; set; }

        public BackgroundWorker UpdateProductionUnitNestingWatchDog { get; } = new BackgroundWorker { WorkerSupportsCancellation = true };

        /// <summary>The holder configuration of the chosen slot (the block's own, or one of its other holder configurations).</summary>
        public MaterialBlockTypeDescriptor SelectedSlotHolder { get; private set; }

        public MaterialBlockSlot SelectedSlot { get; private set; }

        public void SetSelectedSlot(MaterialBlockSlot slot)
        {
            SelectedSlot = slot;
            var descriptor = SelectedMaterialBlockTypeDescriptor;
            SelectedSlotHolder = slot == null || descriptor == null ? null
                : new[] { descriptor }.Concat(descriptor.OtherPossibleHolderConfigurations ?? new List<MaterialBlockTypeDescriptor>()).FirstOrDefault(d => d.Slots != null && d.Slots.Contains(slot));
            OnPropertyChanged(nameof(SelectedSlot));
        }

        public MaterialBlockColorType SelectedColor { get; private set; }

        public void SetSelectedColor(MaterialBlockColorType color)
        {
            SelectedColor = color;
            OnPropertyChanged(nameof(SelectedColor));
        }

        /// <summary>A production strategy of the machine, by its id.</summary>
        public class ProductionStrategy
        {
            public string Id { get; set; }
        }

        public ProductionStrategy SelectedProductionStrategy { get; private set; }

        public void SetSelectedProductionStrategy(string id)
        {
            SelectedProductionStrategy = string.IsNullOrWhiteSpace(id) ? null : new ProductionStrategy { Id = id };
            OnPropertyChanged(nameof(SelectedProductionStrategy));
        }

        /// <summary>User-entered scale factor notifications that are still shown.</summary>
        public List<string> ScaleFactorOldSolverenNotifications { get; set; }

        private double _scaleFactorSystemIndependent = double.NaN;

        /// <summary>The blank's scale factor (NaN: none).</summary>
        public double ScaleFactorSystemIndependent => _scaleFactorSystemIndependent;

        public bool ScaleFactorWasDefinedByUser { get; private set; }

        public NestingScaleFactorDisplayType ScaleFactorTypeSelected { get; set; }

        /// <summary>Sets the scale factor; wasDefinedByUser tells whether the user entered it.</summary>
        public void ScaleFactorSystemIndependendOverride(double scaleFactor, bool wasDefinedByUser = false)
        {
            _scaleFactorSystemIndependent = scaleFactor;
            ScaleFactorWasDefinedByUser = wasDefinedByUser;
            OnPropertyChanged(nameof(ScaleFactorSystemIndependent));
        }

        /// <summary>Whether the chosen block needs a scale factor.</summary>
        public bool IsScaleFactorRequired => SelectedMaterialBlockTypeDescriptor?.HasScaleFactor == true;

        public bool ShowScaleFactorInThisStep => IsScaleFactorRequired && !Nesting.HideScaleFactors;

        /// <summary>The descriptor the scale factor is converted for display with (the chosen block's, when it scales).</summary>
        public MaterialBlockTypeDescriptor Scaling_SelectedEntryDescriptor => IsScaleFactorRequired ? SelectedMaterialBlockTypeDescriptor : null;

        /// <summary>The value the scale factor slider holds and has not applied yet.</summary>
        public double? ScaleFactorPendingValue { get; set; }

        /// <summary>Applies the slider's pending value as a user-entered scale factor.</summary>
        public void sliderUnitIndependentScaleFactor_PendingValueChangedInvokeHandler()
        {
            if (ScaleFactorPendingValue is double value)
            {
                ScaleFactorPendingValue = null;
                ScaleFactorSystemIndependendOverride(value, true);
            }
        }

        /// <summary>Null when no scale factor is required; false when one is required and missing (NaN or not positive).</summary>
        public bool? UpdateScaleFactorValidator()
        {
            if (!IsScaleFactorRequired)
                return null;
            return !double.IsNaN(ScaleFactorSystemIndependent) && ScaleFactorSystemIndependent > 0;
        }

        public double? SupportDisconnectAfterMillingPercentageFromMaterialDescriptor => null;

        public double? SupportDisconnectAfterMillingPercentage { get; set; }
    }
}
