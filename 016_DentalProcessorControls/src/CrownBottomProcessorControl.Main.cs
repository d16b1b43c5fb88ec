namespace DentalProcessorControls
{
    using DentalBaseDotNet;
    using DentalConfig;
    using DentalData;
    using DentalHelperLib;
    using DentalProcessors;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Threading;

    /// <summary>
    /// The rest of the crown bottom control: its processor, the slider timers, the brushes and the undercut tab.
    /// </summary>
    public partial class CrownBottomProcessorControl
    {
        /// <summary>
        /// Cement gap brush used last, activated again when the control opens.
        /// </summary>
        private static string s_lastUsedBrushName;

        /// <summary>
        /// Whether the undercut tab was open when the control was closed last.
        /// </summary>
        private static bool s_lastUndercutTabSelected;

        private const string LastUsedBrushMeshDataKey = "CrownBottomProcessorControl.LastUsedBrush";

        private CrownBottomProcessor m_processor;

        /// <summary>
        /// m_Timer stores the spacing sliders, m_Timer2 the undercut angle sliders, each a moment after the last change.
        /// </summary>
        private DispatcherTimer m_Timer;
        private DispatcherTimer m_Timer2;

        private bool m_IsHoveringAngleObject;
        private AngleUpdateType m_updateAngleRelativeTo;
        private bool m_IsEditActionPending;
        private bool m_ignoreMouseDown;
        private bool m_IsInitialized;
        private CrownBottomInsertionDirectionEditor m_insertionEditor;
        private InsertionDirectionProcessorVisualizer m_visualizer;
        private bool showed_undercuts;
        private TabItem _lastUsedTabItem;
        private bool _BrushFeatureIsDisabled;

        /// <summary>
        /// Undercut parameters when the undercut tab was entered or last applied.
        /// </summary>
        private Dictionary<ConstructionParam, double?> _undercutTabBackup = new Dictionary<ConstructionParam, double?>();

        private static readonly ConstructionParam[] UndercutTabParams =
        {
            ConstructionParam.MaxUndercut,
            ConstructionParam.UndercutOffset,
            ConstructionParam.UntouchableAngle,
            ConstructionParam.CrownBottomAngleBetweenTeethLimit,
            ConstructionParam.CrownBottomAngleToAverageLimit
        };

        public CrownBottomProcessorControl()
        {
            this.InitializeComponent();

            this.m_Timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            this.m_Timer.Tick += this.m_Timer_Tick;
            this.m_Timer2 = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            this.m_Timer2.Tick += this.m_Timer_Tick2;

            foreach (DentalGUIHelper.ValueSlider slider in new[] { this.AdditionalSpacingSliderO, this.AdditionalSpacingSliderM, this.AdditionalSpacingSliderB, this.AdditionalGapSlider, this.PreparationMarginDownExtensionSlider })
            {
                slider.ValueChanged += (s, e) => this.RestartTimer(this.m_Timer);
            }

            foreach (DentalGUIHelper.ValueSlider slider in new[] { this.UntouchableSlider, this.undercutAngleSlider, this.AngleBetweenTeethLimitSlider, this.AngleToAverageLimitSlider, this.DiameterSlider, this.sliderFlatToolPercentage })
            {
                slider.ValueChanged += (s, e) => this.RestartTimer(this.m_Timer2);
            }

            this.cbLockAxialRadial.Click += (s, e) => this.RestartTimer(this.m_Timer);
            this.checkBoxAnticipateMilling.Click += (s, e) => this.RestartTimer(this.m_Timer2);
        }

        public override IProcessor Processor
        {
            get { return this.m_processor; }
            // Any processor other than a crown bottom processor throws InvalidCastException; null is accepted.
            set { this.m_processor = (CrownBottomProcessor)value; }
        }

        public override Task PrepareControlActionAsync()
        {
            return this.InitAsync();
        }

        public override async Task<bool> AcceptAsync()
        {
            if (!await this._ApplyCurrentChanges(true, null, null))
            {
                return false;
            }

            this.CloseEditing();
            return true;
        }

        public override Task<bool> RejectAsync()
        {
            this.m_Timer.Stop();
            this.m_Timer2.Stop();
            this.m_processor.UndoAction();
            this.m_processor.CleanUpAfterProcessorControlClosed();
            this.CloseEditing();
            return Task.FromResult(true);
        }

        /// <summary>
        /// Unhooks the handlers InitAsync hooked, switches off the undercut display and puts the saved part states back.
        /// </summary>
        private void CloseEditing()
        {
            s_lastUndercutTabSelected = this.undercutTabItem.IsSelected;
            InsertionDirectionProcessor.InsertionDirectionProcessorChanged -= this.InsertionDirectionProcessor_InsertionDirectionProcessorChanged;
            InsertionDirectionProcessor.InsertionDirectionEditActionFinished -= this.InsertionDirectionProcessor_InsertionDirectionEditActionFinished;
            Scene scene = this.GetScene();
            if (scene != null)
            {
                scene.GetContextMenuStripContent -= this.CrownBottomProcessorControl_GetContextMenuStripContent;
                scene.OnMouseDownObject -= this.Scene_OnMouseDownObject;
                scene.MouseDown -= this.Scene_MouseDown;
            }

            foreach (Tooth tooth in this.m_processor.ApplicableTeeth)
            {
                ToothPart crownBottom = this.m_processor.GetCrownBottom(tooth);
                if (crownBottom != null)
                {
                    crownBottom.OnMouseDownObject -= this.ToothPart_OnMouseDownObject;
                }
            }

            if (this.showed_undercuts)
            {
                UndercutVisualization.DisableUndercutVisualizationForTeeth(this.m_processor.ApplicableTeeth, this.m_processor.GetCrownBottomTypesOfApplicableTeeth());
                this.showed_undercuts = false;
            }

            this.RestoreVisibilityFlags();
            this.RestoreTransparencyAndMouseColliderFlag();
            this.m_IsInitialized = false;
        }

        private void RestartTimer(DispatcherTimer timer)
        {
            if (!this.m_IsInitialized)
            {
                return;
            }

            timer.Stop();
            timer.Start();
        }

        /// <summary>
        /// Stores the spacing and margin sliders into the construction parameters; applying them is left to Apply.
        /// </summary>
        private void m_Timer_Tick(object sender, EventArgs e)
        {
            this.m_Timer.Stop();
            if (this.cbLockAxialRadial.IsChecked == true && this.AdditionalSpacingSliderO.Value != this.AdditionalSpacingSliderM.Value)
            {
                this.AdditionalSpacingSliderM.Value = this.AdditionalSpacingSliderO.Value;
            }

            bool lockXY = this.m_processor.CrownAdditionalSpacingLockXY ?? Config.ApplicationSettings.CrownAdditionalSpacingLockXY;
            this.m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.CrownAdditionalSpacingZ, this.AdditionalSpacingSliderO.Value);
            this.m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.CrownAdditionalSpacingX, this.AdditionalSpacingSliderM.Value);
            this.m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.CrownAdditionalSpacingY, lockXY ? this.AdditionalSpacingSliderM.Value : this.AdditionalSpacingSliderB.Value);
            if (this.AdditionalGapSlider.Visibility == Visibility.Visible)
            {
                this.m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.CementGapFromSlider, this.AdditionalGapSlider.Value);
            }

            if (this.PreparationMarginDownExtensionSlider.IsEnabled)
            {
                this.m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.PreparationMarginDownExtension, this.PreparationMarginDownExtensionSlider.Value);
            }

            this.ApplyButton.IsEnabled = true;
        }

        /// <summary>
        /// Stores the angle limits of the undercut tab; the other undercut sliders are stored by ApplyCurrentChanges.
        /// </summary>
        private void m_Timer_Tick2(object sender, EventArgs e)
        {
            this.m_Timer2.Stop();
            this.m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.CrownBottomAngleBetweenTeethLimit, this.AngleBetweenTeethLimitSlider.Value);
            this.m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.CrownBottomAngleToAverageLimit, this.AngleToAverageLimitSlider.Value);
            if (this.checkBoxAnticipateMilling.IsChecked.HasValue)
            {
                this.m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.AnticipateMilling, this.checkBoxAnticipateMilling.IsChecked.Value ? 1 : 0);
            }

            this.ApplyButton.IsEnabled = true;
        }

        /// <summary>
        /// Shows the common value of the applicable teeth in each slider; teeth that differ leave the slider empty.
        /// </summary>
        private void LoadParameters2Sliders()
        {
            List<Tooth> teeth = this.m_processor.ApplicableTeeth;
            this.ConfigureValueSliderFromParam(teeth, ConstructionParam.CrownAdditionalSpacingZ, this.AdditionalSpacingSliderO);
            this.ConfigureValueSliderFromParam(teeth, ConstructionParam.CrownAdditionalSpacingX, this.AdditionalSpacingSliderM);
            this.ConfigureValueSliderFromParam(teeth, ConstructionParam.CrownAdditionalSpacingY, this.AdditionalSpacingSliderB);
            this.ConfigureValueSliderFromParam(teeth, ConstructionParam.CementGapFromSlider, this.AdditionalGapSlider);
            this.ConfigureValueSliderFromParam(teeth, ConstructionParam.PreparationMarginDownExtension, this.PreparationMarginDownExtensionSlider);
            this.ConfigureValueSliderFromParam(teeth, ConstructionParam.MaxUndercut, this.DiameterSlider);
            this.ConfigureValueSliderFromParam(teeth, ConstructionParam.USER_FlatToolPercentage, this.sliderFlatToolPercentage);
        }

        /// <summary>
        /// Sets the anticipate-milling checkbox from the teeth: checked or unchecked when all agree, indeterminate when they
        /// differ; the milling diameter follows it.
        /// </summary>
        private void SetMillingModeAndBlockoutMode(List<Tooth> teeth)
        {
            List<bool> milling = teeth.Select(t => this.m_processor.GetConstructionParam(t, ConstructionParam.AnticipateMilling) != 0).Distinct().ToList();
            this.checkBoxAnticipateMilling.IsChecked = milling.Count == 1 ? milling[0] : null;
            this.DiameterSlider.IsEnabled = this.checkBoxAnticipateMilling.IsChecked != false && !this.m_processor.BlockoutAndMillingDisabledAtAllAndCannotBeEnabled;
        }

        /// <summary>
        /// Without a defined insertion direction the crown bottom cannot be computed: such teeth get the direction of their
        /// bridge and Apply is enabled, so the next apply uses it.
        /// </summary>
        private void CheckForProperlyDefinedInsertionDirection()
        {
            List<Tooth> undefined = this.m_processor.ApplicableTeeth.Where(t => !t.AxisInsertionDefined).ToList();
            if (undefined.Count == 0)
            {
                return;
            }

            Vec3 direction = Tooth.AxisInsertionForBridge(this.m_processor.ApplicableTeeth);
            foreach (Tooth tooth in undefined)
            {
                tooth.AxisInsertion = direction;
                tooth.AxisInsertionDefined = true;
            }

            this.ApplyButton.IsEnabled = true;
        }

        private void checkBoxFlatTool_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // The percentage only means something while the flat tool is used on all teeth.
            this.sliderFlatToolPercentage.IsEnabled = this.checkBoxFlatTool.IsChecked == true;
            this.FlatToolUpdateToolTip();
            if (sender != null)
            {
                this.RestartTimer(this.m_Timer2);
            }
        }

        private void FlatToolUpdateToolTip()
        {
            this.checkBoxFlatTool.ToolTip = this.checkBoxFlatTool.IsChecked == null
                                                ? ConfigBase.Translation["CrownBottomProcessorControl.FlatTool.Mixed.ToolTip"]
                                                : ConfigBase.Translation["CrownBottomProcessorControl.FlatTool.ToolTip"];
        }

        private void ShowAdditionalGapRuler(bool show)
        {
            this.AdditionalGapSlider.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Brush_Click(object sender, RoutedEventArgs e)
        {
            // The brushes work like radio buttons: checking one unchecks the others.
            foreach (ToggleButton brush in new[] { this.FromMarginGapBrush, this.ThicknessBrush, this.FromTopGapBrush })
            {
                if (brush != sender)
                {
                    brush.IsChecked = false;
                }
            }

            s_lastUsedBrushName = ((ToggleButton)sender).IsChecked == true ? ((ToggleButton)sender).Name : null;
        }

        private void ActivateLastUsedBrush()
        {
            // The brush stored with these teeth wins over the one used last in another session.
            string brushName = this.m_processor.ApplicableTeeth.Select(t => this.m_processor.GetCrownBottom(t)?.GetMeshData_String(LastUsedBrushMeshDataKey))
                                   .FirstOrDefault(n => n != null) ?? s_lastUsedBrushName;
            if (this._BrushFeatureIsDisabled || string.IsNullOrEmpty(brushName))
            {
                return;
            }

            ToggleButton brush = new[] { this.FromMarginGapBrush, this.ThicknessBrush, this.FromTopGapBrush }.FirstOrDefault(b => b.Name == brushName);
            if (brush != null && brush.Visibility == Visibility.Visible)
            {
                brush.IsChecked = true;
            }
        }

        private void RestoreAnotherZonesState()
        {
            if (s_lastUndercutTabSelected && this.tabControl.Items.Contains(this.undercutTabItem))
            {
                this.undercutTabItem.IsSelected = true;
            }
        }

        /// <summary>
        /// Keeps the brush last used in the crown bottoms' metadata, so a later session on these teeth starts with it.
        /// </summary>
        private void StoreBrushsInCrownBottomMetaDataForFutureUse()
        {
            foreach (Tooth tooth in this.m_processor.ApplicableTeeth)
            {
                ToothPart crownBottom = this.m_processor.GetCrownBottom(tooth);
                if (crownBottom != null)
                {
                    crownBottom.SetMeshData_String(LastUsedBrushMeshDataKey, s_lastUsedBrushName ?? string.Empty);
                }
            }
        }

        private void OnBrushUpdatedCementGap()
        {
            this.ApplyButton.IsEnabled = true;
            this.updateBtnBlockOutCementGapNow();
        }

        private void updateBtnBlockOutCementGapNow()
        {
            this.btnBlockOutCementGapNow.IsEnabled = !this.m_processor.BlockoutAndMillingDisabledAtAllAndCannotBeEnabled && !this.ApplyButton.IsEnabled;
        }

        private void updateBlockoutTooltips()
        {
            double? thickness = this.m_processor.GetCommonParameterForApplicableTeeth(ConstructionParam.BlockOutThickness);
            this.btnBlockOutCementGapNow.ToolTip = thickness.HasValue
                                                       ? string.Format(ConfigBase.Translation["CrownBottomProcessorControl.BlockOutCementGapNow.ToolTip"], thickness.Value)
                                                       : ConfigBase.Translation["CrownBottomProcessorControl.BlockOutCementGapNow.ToolTip.Mixed"];
        }

        private async void btnBlockOutCementGapNow_Click(object sender, RoutedEventArgs e)
        {
            // Applying runs FinalizeAction with the cement gap blockout switched on.
            try
            {
                await this.ApplyCurrentChanges(false, sender, e);
            }
            catch (UserBreakException)
            {
            }
        }

        private void UpdateParameterTipPanelVisibility()
        {
            // The tips explain the spacing sliders, so they are shown only while one of them is.
            this.ParameterTipPanel.Visibility = this.AdditionalSpacingSliderM.Visibility == Visibility.Visible || this.AdditionalSpacingSliderB.Visibility == Visibility.Visible
                                                    ? Visibility.Visible
                                                    : Visibility.Collapsed;
        }

        private void checkBoxShowUndercuts(object sender, RoutedEventArgs e)
        {
            if (this.ShowUndercutsButton.IsChecked.GetValueOrDefault(true))
            {
                UndercutVisualization.EnableUndercutVisualizationForTeeth(this.m_processor.ApplicableTeeth, this.m_processor.GetCrownBottomTypesOfApplicableTeeth());
                this.showed_undercuts = true;
            }
            else if (this.showed_undercuts)
            {
                UndercutVisualization.DisableUndercutVisualizationForTeeth(this.m_processor.ApplicableTeeth, this.m_processor.GetCrownBottomTypesOfApplicableTeeth());
                this.showed_undercuts = false;
            }
        }

        private void UndercutTab_StoreBackupParameter()
        {
            this._undercutTabBackup = UndercutTabParams.ToDictionary(p => p, p => this.m_processor.GetCommonParameterForApplicableTeeth(p));
        }

        /// <summary>
        /// Asks whether the unapplied undercut changes are applied before leaving the tab: yes applies them, no puts the
        /// parameters back to the tab's backup, cancel (false) stays on the tab.
        /// </summary>
        private async Task<bool?> UndercutTab_ShowMessageAndHandleAccordingSelection()
        {
            MessageBoxResult result = MessageBox.Show(ConfigBase.Translation["CrownBottomProcessorControl.UndercutTab.LeaveWithoutApply"],
                                                      ConfigBase.Translation["CrownBottomProcessorControl.UndercutTab.LeaveWithoutApply.Caption"],
                                                      MessageBoxButton.YesNoCancel);
            if (result == MessageBoxResult.Cancel)
            {
                return false;
            }

            if (result == MessageBoxResult.Yes)
            {
                await this.ApplyCurrentChanges(false, null, null);
                return true;
            }

            foreach (KeyValuePair<ConstructionParam, double?> backup in this._undercutTabBackup)
            {
                this.m_processor.SetCommonParameterForApplicableTeeth(backup.Key, backup.Value);
            }

            this.LoadParameters2Sliders();
            this.ApplyButton.IsEnabled = false;
            return null;
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source != this.tabControl)
            {
                return;
            }

            TabItem selected = this.tabControl.SelectedItem as TabItem;
            if (selected == this.undercutTabItem && this._lastUsedTabItem != this.undercutTabItem && this.m_IsInitialized)
            {
                this.UndercutTab_StoreBackupParameter();
                this.checkBoxShowUndercuts(null, null);
            }

            this._lastUsedTabItem = selected;
        }

        private void InsertionDirectionProcessor_InsertionDirectionProcessorChanged(object sender, EventArgs e)
        {
            // Another step changed the insertion directions: the crown bottoms are out of date until applied.
            if (this.m_IsInitialized)
            {
                this.ApplyButton.IsEnabled = true;
            }
        }

        private async void InsertionDirectionProcessor_InsertionDirectionEditActionFinished(object sender, EventArgs e)
        {
            this.m_IsEditActionPending = false;
            this.ApplyButton.IsEnabled = true;
            if (this.m_updateAngleRelativeTo == AngleUpdateType.None)
            {
                return;
            }

            this.m_updateAngleRelativeTo = AngleUpdateType.None;
            try
            {
                await this.ApplyCurrentChanges(false, null, null);
            }
            catch (UserBreakException)
            {
            }
        }

        private void CrownBottomProcessorControl_GetContextMenuStripContent(System.Windows.Forms.ToolStripItemCollection items, ObjectPartInfo objectPartInfo)
        {
            // While the insertion direction differs from the computed bottoms, the menu offers to apply it.
            if (this.ApplyButton.IsEnabled)
            {
                items.Add(ConfigBase.Translation["CrownBottomProcessorControl.Apply"], null, (s, e) => this.ApplyButton_Click(s, null));
            }
        }

        private void ToothPart_OnMouseDownObject(ViewerMouseEventArgs args)
        {
            if (this.m_ignoreMouseDown || this.m_insertionEditor == null)
            {
                return;
            }

            // A click on a crown bottom while its arrow is hovered starts an edit of that tooth's direction.
            if (this.m_IsHoveringAngleObject)
            {
                this.m_IsEditActionPending = true;
                this.m_updateAngleRelativeTo = AngleUpdateType.SelectedTooth;
            }
        }

        private void Scene_OnMouseDownObject(ViewerMouseEventArgs args)
        {
            if (this.m_ignoreMouseDown || this.m_insertionEditor == null)
            {
                return;
            }

            this.m_IsHoveringAngleObject = this.m_insertionEditor.IsAngleObject(args?.ObjectPartInfo?.ViewerObject);
            if (this.m_IsHoveringAngleObject)
            {
                // An arrow of a bridge moves the direction of all its connectors.
                this.m_IsEditActionPending = true;
                this.m_updateAngleRelativeTo = this.m_insertionEditor.ShowSecondaryArrows ? AngleUpdateType.AveragePerBridge : AngleUpdateType.SelectedTooth;
            }
        }

        private void Scene_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A click besides the arrows ends hovering; an edit in progress keeps its pending state.
            if (!this.m_IsEditActionPending)
            {
                this.m_IsHoveringAngleObject = false;
            }
        }
    }
}
