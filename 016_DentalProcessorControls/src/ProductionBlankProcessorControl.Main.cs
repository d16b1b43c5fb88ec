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
        private void Viewer_GetContextMenuStripContent(System.Windows.Forms.ToolStripItemCollection items, DentalBaseDotNet.ObjectPartInfo objectPartInfo)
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
