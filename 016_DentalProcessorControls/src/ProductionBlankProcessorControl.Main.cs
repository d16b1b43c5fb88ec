using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DentalGUIHelper;
using DentalNesting;
using DentalProcessors;
using DentalProcessorControls.NestingControls;

namespace DentalProcessorControls
{
    /// <summary>
    /// The rest of ProductionBlankProcessorControl that no file held: the production units (the parts milled together
    /// from one blank), the current blanks, and the statics with which merge and freeform steps show the blank control.
    /// </summary>
    public partial class ProductionBlankProcessorControl
    {
        /// <summary>
        /// The parts produced together from one blank (a single reconstruction, or the parts of a bridge), with the
        /// blank chosen for them and its production data.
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

        private ObservableCollection<ProductionUnit> ProductionUnitsOrEmpty => _ProductionUnits ?? (_ProductionUnits = new ObservableCollection<ProductionUnit>());

        /// <summary>The production units of the step (an empty list before the control prepared them).</summary>
        public ObservableCollection<ProductionUnit> ProductionUnits => ProductionUnitsOrEmpty;

        /// <summary>The blanks the production units have now.</summary>
        public List<ToothPart> CurrentBlanks => ProductionUnits.Select(pu => pu.CurrentBlank).Where(b => b != null).Distinct().ToList();

        /// <summary>Whether the step has exactly one production unit (its library pop-up then sits at that unit).</summary>
        public bool SingleUnitMode => ProductionUnits.Count == 1;

        /// <summary>The prefix of the material descriptor of a blank made from a construction parameter restriction.</summary>
        public const string ProductionBlankRestrictionTag = "ProductionBlankRestriction";

        public override void PrepareControlAction()
        {
            if (Processor == null)
                return;

            DisposeProductionUnits();
            foreach (var pu in ProductionUnit.CreateProductionUnits(Processor.ApplicableTeeth))
                ProductionUnitsOrEmpty.Add(pu);
            productionUnitListBox.ItemsSource = ProductionUnits;

            if (MaterialBlockLibrary == null && !NeverInitProductionBlankProcessorLibrary && !ApplicationSettings.ProductionBlankProcessorNestingLibraryDisabled
                && !string.IsNullOrEmpty(ApplicationSettings.MaterialBlockLibraryDir))
            {
                MaterialBlockLibrary = new MaterialBlockLibrary(ApplicationSettings.MaterialBlockLibraryDir, false, true, null, false);
                _NestingMaterialBlockLibraryView = new SetProductionBlankMaterialBlockLibraryView();
                _NestingMaterialBlockLibraryView.OnLoadButton += NestingMaterialBlockLibraryView_OnLoadButton;
                _NestingMaterialBlockLibraryView.OnMaterialLibraryGridSelectionChanged += NestingMaterialBlockLibraryView_OnMaterialLibraryGridSelectionChanged;
                panelNestingLibrary.Content = _NestingMaterialBlockLibraryView;
            }

            DentalData.Scene scene = GetScene();
            if (scene != null)
            {
                sceneAllowDrop = scene.AllowDrop;
                scene.AllowDrop = true;
                scene.DragEnter += scene_DragOver;
                scene.DragOver += scene_DragOver;
                scene.DragDrop += scene_DragDrop;
                scene.MouseUp += scene_MouseUp;
                scene.MouseMove += scene_SupportPinEditMode_MouseMove;
                scene.OnMouseDownObject += scene_SupportPinEditMode_OnMouseDownObject;
                scene.OnMouseMoveOverObject += scene_SupportPinEditMode_OnMouseMoveOverObject;
                scene.GetContextMenuStripContent += Viewer_GetContextMenuStripContent;
            }
            RenderEffectProvider.OnCustomRenderEffectHandler += RenderEffectProviderCustomRenderEffectHandler;
            if (GetJaw() != null)
                GetJaw().ToothColorChanged += ProductionBlankProcessorControl_ToothColorsChanged;

            foreach (var pu in ProductionUnits)
            {
                foreach (ToothPart part in pu)
                    part.OnMeshChanged += pRecoVisualization_OnMeshChanged;
                if (VisualizationOnlyMode && VisualizationOnlyModeNeverChangeBlanksOrData)
                    continue;
                UpdateBlank(pu, null);
                if (pu.CurrentBlank != null)
                    pu.CurrentBlank.OnMeshChanged += blank_OnMeshChanged;
            }
        }

        public override bool Accept()
        {
            if (Processor == null || !AcceptDoAllWorkBeforeFinish(false))
                return false;
            return base.Accept();
        }

        /// <summary>
        /// Shows the blank control for the parts (in visualization-only mode, in the window's right grid) when one of their teeth
        /// already has a blank. Returns null when nothing is shown, true when the control is open, false when the user cancelled
        /// at the warning that parts lie outside their blank. showProductionBlankAsNextWizardStep is set when a part needs a
        /// blank by its construction parameters and has none yet.
        /// </summary>
        public static bool? ShowProductionBlankProcessorControlIfRequired(DentalCADWindow window, ref ProductionBlankProcessorControl control, List<ToothPart> parts,
            bool visualizationOnlyModeNeverChangeBlanksOrData, bool notificationInsteadOfMessageBox, out bool showProductionBlankAsNextWizardStep)
        {
            CloseProductionBlankProcessorControl(window, ref control);
            showProductionBlankAsNextWizardStep = false;
            if (parts == null || parts.Count == 0)
                return null;

            var teeth = parts.SelectMany(p => p.Teeth).Distinct().ToList();
            var units = ProductionUnit.CreateProductionUnits(teeth);
            if (!units.Any(pu => pu.CurrentBlank != null))
            {
                showProductionBlankAsNextWizardStep = units.Any(pu => pu.BlankIsRequiredByConstructionParam);
                return null;
            }

            var processor = new ProductionBlankProcessor { ApplicableTeeth = teeth };
            if (window?.CurrentScene != null)
                processor.SetScene(window.CurrentScene);
            control = new ProductionBlankProcessorControl
            {
                VisualizationOnlyMode = true,
                VisualizationOnlyModeNeverChangeBlanksOrData = visualizationOnlyModeNeverChangeBlanksOrData,
                NeverInitProductionBlankProcessorLibrary = true,
            };
            control.Processor = processor;
            control.PrepareControlAction();
            window?.ExtraGridRight.Children.Add(control);

            if (!control.VisualizePartsOutsideBlank())
            {
                if (notificationInsteadOfMessageBox)
                    SolverenNotification.Show("ProductionBlankOutsideBlankWarning", control.Title, MessageBoxImage.Warning);
                else if (SolverenMessageBox.Show(ConfigBase.Translation["ProductionBlankOutsideBlankWarning"], control.Title, MessageBoxButton.OKCancel, MessageBoxImage.Error) == MessageBoxResult.Cancel)
                    return false;
            }
            return true;
        }

        /// <summary>Removes the control shown by ShowProductionBlankProcessorControlIfRequired from the window and disposes it.</summary>
        public static void CloseProductionBlankProcessorControl(DentalCADWindow window, ref ProductionBlankProcessorControl control)
        {
            if (control == null)
                return;
            window?.ExtraGridRight.Children.Remove(control);
            control.Dispose();
            control = null;
        }

        private ProductionUnit GetProductionUnitForBlank(ToothPart blank) => blank == null ? null : ProductionUnits.FirstOrDefault(pu => pu.CurrentBlank == blank);

        /// <summary>The units in the given order, those with a blank first.</summary>
        private static List<ProductionUnit> GetProductionUnitsWithExistingBlanksBeforeMissingBlanks(List<ProductionUnit> units) => units.OrderBy(pu => pu.CurrentBlank == null).ToList();

        /// <summary>The units in the given order, those without a blank first.</summary>
        private static List<ProductionUnit> GetProductionUnitsWithMissingBlanksBeforeExistingBlanks(List<ProductionUnit> units) => units.OrderBy(pu => pu.CurrentBlank != null).ToList();

        /// <summary>The machine the blank was made for (its stored long machine name), when that machine is known here.</summary>
        private MachineDescriptor GetMachineOfExistingBlank(ToothPart blank)
        {
            string name = blank?.GetMeshData_String("BlankMachineDescriptorLong");
            if (string.IsNullOrWhiteSpace(name) || _NestingMaterialBlockLibraryView?.AllMachinesIfCurrentMachineDescriptorFilterDisabled == null)
                return null;
            return _NestingMaterialBlockLibraryView.AllMachinesIfCurrentMachineDescriptorFilterDisabled.FirstOrDefault(m => m.LongDescriptorName == name);
        }

        /// <summary>Removes the support parts of the unit's blank and forgets the support result.</summary>
        private void RemoveCurrentBlankSupports(ProductionUnit pu)
        {
            if (pu == null)
                return;
            foreach (var tooth in pu.SelectMany(p => p.Teeth).Distinct())
            {
                foreach (var support in tooth.GetAllPartsByType(pu.ProductionBlankSupportType))
                {
                    tooth.RemovePart(support);
                    support.Dispose();
                }
            }
            pu.CreateSupportFailed = null;
        }

        /// <summary>Deletes the unit's blank with its supports, decoration and allowed area marker.</summary>
        private void DeleteBlank(ProductionUnit pu)
        {
            RemoveCurrentBlankSupports(pu);
            foreach (var part in pu.CurrentBlankAndSupportsAndDecorationsEtc)
                DeleteBlank(part);
            if (_ProductionUnitNestings != null && _ProductionUnitNestings.TryGetValue(pu, out var nesting))
            {
                nesting?.Dispose();
                _ProductionUnitNestings.Remove(pu);
            }
        }

        /// <summary>Removes the blank part from its teeth and the scene.</summary>
        private void DeleteBlank(ToothPart blank)
        {
            if (blank == null)
                return;
            editInterfaceCoordinator?.RemoveEditInterface(blank, this);
            blank.OnMeshChanged -= blank_OnMeshChanged;
            MyRenderEffectParts?.Remove(blank);
            foreach (var tooth in blank.Teeth.ToList())
                tooth.RemovePart(blank);
            blank.Dispose();
        }

        /// <summary>Shows the blank as the step shows it: visible, with the opacity its material block asks for.</summary>
        private void UpdateBlankRendering(ToothPart blank, bool refreshRenderEffects = true)
        {
            if (blank == null || blank.IsDisposedViewerObject)
                return;
            blank.Visible = _ignoreVisibilityUpdates == 0 || blank.Visible;
            MyRenderEffectParts?.Add(blank);
            if (refreshRenderEffects)
                RenderEffectProvider.RefreshSollaDor(blank, true);
        }

        /// <summary>
        /// Checks that the parts of each unit (of the given blank only, when given) lie within their blank, by their bounding
        /// boxes; the parts outside are remembered for the outside visualization. True when every part is inside.
        /// </summary>
        private bool VisualizePartsOutsideBlank(ToothPart onlyThisBlank = null)
        {
            bool allInside = true;
            foreach (var pu in ProductionUnits)
            {
                ToothPart blank = pu.CurrentBlank;
                if (blank == null || (onlyThisBlank != null && blank != onlyThisBlank))
                    continue;
                foreach (ToothPart part in pu)
                {
                    bool inside = part.BoundingBox.IsEmpty || part.BoundingBox.Corners.All(c => blank.BoundingBox.Contains(c));
                    if (inside)
                        MyPartsThatHaveTexturesForVisualizeOutside?.Remove(part);
                    else
                    {
                        allInside = false;
                        MyPartsThatHaveTexturesForVisualizeOutside?.Add(part);
                    }
                }
            }
            if (onlyThisBlank == null)
                _VisualizePartsOutsideBlankForAllLastResult = allInside;
            return allInside;
        }

        /// <summary>Ends the outside visualization of the blank's unit (of every unit when null).</summary>
        private void DisableVisualizePartsOutsideBlank(ToothPart blank)
        {
            if (MyPartsThatHaveTexturesForVisualizeOutside == null)
                return;
            if (blank == null)
                MyPartsThatHaveTexturesForVisualizeOutside.Clear();
            else
            {
                var pu = GetProductionUnitForBlank(blank);
                if (pu != null)
                    MyPartsThatHaveTexturesForVisualizeOutside.RemoveWhere(p => pu.Contains(p as ToothPart));
            }
        }

        /// <summary>
        /// Checks that the blank keeps its allowed distance ("BlankAllowedDistance") around the parts of its unit, by bounding
        /// boxes; moving the blank to keep it is the host's placement. True when the distance is kept (or not set).
        /// </summary>
        private bool EnforceDistanceToBlank(ToothPart blank, bool userSelectedPositionFound, bool? showMessage, bool waitForDistanceToAntagonistToFinish)
        {
            var pu = GetProductionUnitForBlank(blank);
            double distance = blank?.GetMeshData_Double("BlankAllowedDistance") ?? double.NaN;
            if (pu == null || double.IsNaN(distance))
                return true;
            return pu.All(p => p.BoundingBox.IsEmpty || p.BoundingBox.Corners.All(c => blank.BoundingBox.GetNearestPoint(c, true).distanceTo(c) >= distance && blank.BoundingBox.Contains(c)));
        }

        /// <summary>
        /// Brings the unit's support up to date: without support creation its supports go; with it, the support the nesting made
        /// is checked (a missing or empty support counts as failed).
        /// </summary>
        private void UpdateProductionUnitNesting(ProductionUnit pu, bool exportNestingData, bool showPendingProgressMessage = false, bool forceUpdateEvenIfInputNotChanged = false)
        {
            if (pu == null)
                return;
            CreateSupportTasksRunningFinishThis(pu, false);
            if (!pu.ProductionBlankCreateSupport)
            {
                RemoveCurrentBlankSupports(pu);
                return;
            }
            if (_ProductionUnitNestings == null || !_ProductionUnitNestings.ContainsKey(pu))
                return;
            ToothPart support = pu.CurrentBlankSupport;
            pu.CreateSupportFailed = support == null || support.TriangleCount == 0;
        }

        /// <summary>The nesting axes of the unit: the view direction it is shown from, the blank's z axis and its distal axis.</summary>
        private void CalculateNestingDirections(ProductionUnit pu, out Vec3 displayedVector, out Vec3 nestingAxis, out Vec3 distalAxis)
        {
            var teeth = pu.SelectMany(p => p.Teeth).Distinct().ToList();
            nestingAxis = Tooth.AxisInsertionForBridge(teeth).GetNormalized();
            distalAxis = pu[0].AxisMesial * -1;
            displayedVector = pu[0].AxisOcclusal;
        }

        private void CreateOrUpdateSprueEditorModel(ProductionUnit pu, Nesting nesting)
        {
            _sprueEditorModel ??= SprueEditorService.CreateModel();
            SprueEditorService.UpdateModel(_sprueEditorModel, pu, nesting);
        }

        /// <summary>Opens the sprue editor for the unit (its model brought up to date with the unit's nesting).</summary>
        private void ShowSprueEditorForProductionUnit(ProductionUnit pu)
        {
            Nesting nesting = null;
            _ProductionUnitNestings?.TryGetValue(pu, out nesting);
            CreateOrUpdateSprueEditorModel(pu, nesting);
            _SprueEditorCurrentProductionUnit = pu;
            _SupportPinEditMode = true;
            UpdateSupportPinEditModeDisplayForProductionUnit(pu);
        }

        private void UpdateSupportPinEditModeDisplayForProductionUnit(ProductionUnit pu)
        {
            if (_SupportPinEditModeLast == _SupportPinEditMode && pu == _SprueEditorCurrentProductionUnit)
                return;
            _SupportPinEditModeLast = _SupportPinEditMode;
            ToothPart support = pu?.CurrentBlankSupport;
            if (support != null)
                support.Visible = _SupportPinEditMode;
        }

        /// <summary>Shows each unit's blank with the visibility of its parts.</summary>
        private void UpdateSlidersAndGUIFromScene()
        {
            if (_ignoreVisibilityUpdates > 0)
                return;
            foreach (var pu in ProductionUnits)
                if (pu.CurrentBlank != null)
                    pu.CurrentBlank.Visible = pu.Any(p => p.Visible);
        }

        /// <summary>Gives the edit interface to the new blank, and listens to its changes.</summary>
        private void InitEditInterface(ToothPart blank)
        {
            blank.OnMeshChanged -= blank_OnMeshChanged;
            blank.OnMeshChanged += blank_OnMeshChanged;
        }

        /// <summary>The color warnings of the units whose parts' colors the chosen block color is not: one line each.</summary>
        private static string GetProductionBlankColorWarningMessages(IEnumerable<ProductionUnit> units)
        {
            var lines = new List<string>();
            foreach (var pu in units)
            {
                string color = pu.SelectedColor?.ColorName;
                if (string.IsNullOrWhiteSpace(color))
                    continue;
                var toothColors = pu.Where(p => p.Tooth != null && !string.IsNullOrWhiteSpace(p.Tooth.ToothColor)).Select(p => p.Tooth.ToothColor).Distinct().ToList();
                if (toothColors.Count > 0 && !toothColors.Contains(color, StringComparer.OrdinalIgnoreCase))
                    lines.Add(ConfigBase.Translation.StringFormat("ProductionBlankIncompatibleMaterialColorWarning", pu.UnitName, color, string.Join(", ", toothColors)));
            }
            return string.Join(Environment.NewLine, lines);
        }

        private void DisposeProductionUnits()
        {
            if (_createSupportTasksRunning != null)
                CreateSupportTasksRunningFinishAll(cancel: true);
            if (_ProductionUnits == null)
                return;
            foreach (var pu in _ProductionUnits)
            {
                foreach (ToothPart part in pu)
                    part.OnMeshChanged -= pRecoVisualization_OnMeshChanged;
                pu.UpdateProductionUnitNestingTaskCancellationTokenSource?.Dispose();
                pu.UpdateProductionUnitNestingTaskCancellationTokenSource = null;
            }
            _ProductionUnits.Clear();
        }

        private void NestingMaterialBlockLibraryView_OnLoadButton(object sender, EventArgs e)
        {
            var pu = panelNestingLibraryPopUp.Tag as ProductionUnit ?? (SingleUnitMode ? ProductionUnits[0] : null);
            var entryView = sender as SetProductionBlankMaterialBlockLibraryView.MaterialBlockLibraryEntryView;
            if (entryView == null)
                return;
            foreach (var unit in pu != null ? new List<ProductionUnit> { pu } : ProductionUnits.ToList())
                UpdateBlank(unit, entryView, true, true, false, null, true);
            panelNestingLibraryPopUp.IsOpen = false;
        }

        private void NestingMaterialBlockLibraryView_OnMaterialLibraryGridSelectionChanged(object sender, EventArgs e)
        {
            showBlankLibraryForAllButton.IsEnabled = sender != null;
        }

        private void ProductionBlankProcessorControl_ToothColorsChanged(Tooth tooth)
        {
            if (Processor == null || !Processor.ApplicableTeeth.Contains(tooth))
                return;
            foreach (var pu in ProductionUnits.Where(u => u.Any(p => p.Tooth == tooth)))
                if (pu.CurrentBlank != null)
                    UpdateBlankRendering(pu.CurrentBlank);
        }

        private void RenderEffectProviderCustomRenderEffectHandler(ToothPart part)
        {
            if (Processor == null || MyPartsThatHaveTexturesForVisualizeOutside == null)
                return;
            if (MyPartsThatHaveTexturesForVisualizeOutside.Contains(part))
                MyRenderEffectParts?.Add(part);
        }

        private void pRecoVisualization_OnMeshChanged(ViewerObject objThatChanged, bool MeshCoordinateSystemTransformationChanged, bool VertexPositionDataChanged, bool TriangleIndexDataChanged, int MeshChangeIdentifier, ref bool sendLaterAgainPlease)
        {
            if (Processor == null || !(objThatChanged is ToothPart part))
                return;
            var pu = ProductionUnits.FirstOrDefault(u => u.Contains(part));
            if (pu?.CurrentBlank != null)
                VisualizePartsOutsideBlank(pu.CurrentBlank);
        }

        private void scene_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            dragStarted = null;
            dragedElement = null;
            _DragLastSupportDockingPoinMarker_ProductionUnit = null;
        }

        private void scene_SupportPinEditMode_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (Processor == null || !_SupportPinEditMode)
                return;
            if (_DragLastSupportDockingPoinMarker_ProductionUnit != null)
                UpdateSupportPinEditModeDisplayForProductionUnit(_DragLastSupportDockingPoinMarker_ProductionUnit);
        }

        private void scene_SupportPinEditMode_OnMouseDownObject(ViewerMouseEventArgs args)
        {
            if (Processor == null || !_SupportPinEditMode)
                return;
            _DragLastSupportDockingPoinMarker_ProductionUnit = CurrentProductionUnitUnderMouseIn3DGUI;
        }

        private void scene_SupportPinEditMode_OnMouseMoveOverObject(ViewerMouseEventArgs args)
        {
            if (Processor == null || !_SupportPinEditMode)
                return;
            var pu = CurrentProductionUnitUnderMouseIn3DGUI;
            if (pu != null && pu != _SprueEditorCurrentProductionUnit)
                UpdateSupportPinEditModeDisplayForProductionUnit(pu);
        }

        /// <summary>Offers to delete the blank of the unit under the mouse.</summary>
        private void Viewer_GetContextMenuStripContent(object sender, System.Windows.Forms.ToolStripItemCollection items)
        {
            if (Processor == null || VisualizationOnlyModeNeverChangeBlanksOrData)
                return;
            var pu = CurrentProductionUnitUnderMouseIn3DGUI;
            if (pu?.CurrentBlank == null)
                return;
            items.Add(ConfigBase.Translation["ProductionBlankDeleteBlank"], null, (s, e) => DeleteBlank(pu));
        }
    }
}
