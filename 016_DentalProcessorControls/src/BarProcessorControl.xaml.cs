/*
 * Holds the code-behind for the bar design control: it keeps the WPF widgets in step with the
 * processor's bar edit interfaces and sets the insertion axis of those interfaces from several
 * sources. InitUIFromEditInterfaces reads state from every edit interface into the checkboxes and
 * the gingiva distance slider, and undo/redo calls it again to refresh the UI. The axis buttons
 * (view, telescopes, implants, tooth insertion, three points) each build a direction and check it
 * with AreAngleLimitsValid. They then apply it with ApplyAxisInsertion, redraw the scene and call
 * ClearResults. A shared ScopedCounter makes IgnoreUIEvents true while the code itself writes to
 * widgets, so change handlers can skip those writes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using CroppedBitmap = System.Windows.Media.Imaging.CroppedBitmap;

using DentalBaseDotNet;
using DentalBaseDotNet.Viewer;

using DentalConfig;
using DentalConfig.Config;
using DentalConfig.Config.Ui;
using DentalConfig.Ioc;
using DentalConfig.Ioc.DependencyInterface;
using DentalConfig.Utils;

using DentalData;
using DentalData.Config;
using DentalBoundingBoxCheck = DentalData.ToothPart_Extensions.BoundingBoxCheck;
using DentalToothPartTypeCollection = DentalData.ToothPartTypeCollection;

using DentalGUIHelper;
using DentalGUIHelper.Utils;

using DentalHelperLib;
using DentalHelperLib.Center;
using DentalHelperLib.Center.Geometry;
using DentalHelperLib.Center.ToothPoints;
using DentalHelperLib.Mpr;
using DentalHelperLib.Utils;
using DentalProcessors;
using DentalProcessors.Models.Interface.BarSplitDenture;
using DentalProcessors.ViewModels.Interface;

using EnumerableExtensions;

using BarProfileCurveType = BarProfileFileXML.BarProfileCurveType;
using PlaneOrientationXYZ = DentalHelperLib.Plane.PlaneOrientation;
using Point = DentalHelperLib.Point;
using Vector = System.Windows.Vector;
using ViewporUCSManagerWpf = DentalBaseDotNet.Viewer.UCSManagerWpf;
using BaseDenture = DentalData.BaseDenture;
using MessageBoxEx2 = DentalGUIHelper.MessageBoxEx2;
using SolverenNotification = DentalGUIHelper.SolverenNotification;
using SolverenSplashScreen = DentalConfig.SolverenSplashScreen;
using DentalConfig.Utils;
using DentalConfigControl;
using DentalProcessors.Appearance;
using DentalProcessors.ViewModels.Interface.BarSplitDenture;
using DentalProcessors.ViewModels.Interface.BarSplitDenture.ViewToModelAdapter;
using BarProcessorControl.Events;


using DentalGUIHelper.Utils;

using DentalServices;
using DentalTranslation2RawDataParser;
using BarProcessorControl.ViewModels;
using BarProfileFileXML;
using System.Windows.Threading;
using Microsoft.Xaml.Behaviors;
using BarProcessorControl.Models;
using LogicNP.FolderView.WPF;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using System.ComponentModel.Design.Serialization;
using System.Windows.Media.Imaging;
using System.Runtime.CompilerServices;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for BarProcessorControl.xaml
    /// </summary>
    public partial class BarProcessorControl : IProcessorControl
    {
        private SolverenSplashScreen _splashScreen = null;
        private ViewerHost viewerHost;
        bool m_HadSplitBarOnStart;
        bool m_HadBarInterfaceOnStart;
        bool m_HadBarOnStart;
        bool m_Initialized;
        private BarProcessor m_processor;

        BarProcessorProfileWindowControl _BarProcessorProfileWindowControl;
        DentalHelperLib.DentalToolWindow _BarProcessorProfileWindow;
        BarProfileConfiguratorControl _BarProfileControl;
        
        private BarProfile tab_lastBarProfileMain;
        private BarProfile tab_lastBarProfileAttachment;

        private bool isAttachmentInitializing;

        /// <summary>
        /// To block change events if needed
        /// </summary>
        private ScopedCounter _ignoreNextProfileUpdateEvent;

        /// <summary>
        /// Lock to suppress live drawing during operations that change so many objects that live drawing
        /// would negatively impact the performance.
        /// </summary>
        SuppressDrawLock m_SuppressDrawLock;

        ToothPart _CurrentLibraryAttachment = null;
        AttachmentLibraryEntry _lastUsedAttachmentLibraryEntry = null;

        bool adaptToGingivaDistanceDirty;
        DentalHelperLib.DentalToolWindow m_SetPlaneWindow;

        /// <summary>
        /// Casts on set, so assigning an IProcessor that is not a BarProcessor throws
        /// InvalidCastException; null is stored as is.
        /// </summary>
        public override IProcessor Processor
        {
            set { m_processor = (BarProcessor)value; }
            get { return m_processor; }
        }
        public BarProcessor BarProcessor
        {
            get { return m_processor; }
        }
        /// <summary>
        /// Lets the base class reattach the processor first, so that PrepareControlAction works on
        /// the reattached processor.
        /// </summary>
        public override void ReattachExistingProcessor(IProcessor processor)
        {
            base.ReattachExistingProcessor(processor);
            PrepareControlAction();
        }

        /// <summary>
        /// Each Increment returns a scope that raises the counter until it is disposed.
        /// InitUIFromEditInterfaces holds one while it writes to widgets.
        /// </summary>
        ScopedCounter _ignoreUIEvents = new ScopedCounter();
        /// <summary>
        /// Reports true, so handlers should do nothing, when there is no processor, before
        /// initialization, or while any increment scope is open. Otherwise it reports false.
        /// </summary>
        public bool IgnoreUIEvents
        {
            get
            {
                if ((m_processor == null) || !m_Initialized || (_ignoreUIEvents == null))
                    return true;
                return (_ignoreUIEvents.Counter > 0);
            }
        }
        Scene previewScene;
        /// <summary>
        /// Prevents opening of the context menu of the viewers
        /// </summary>
        ContextMenusDisabledLock m_lockPrevieww;
        ViewerObject m_previewSceneDockMarker = null;

        /// <summary>
        /// Copies edit-interface state into the widgets inside an ignore scope, so the writes do
        /// not fire change handlers back into the model. Multi-valued settings become indeterminate
        /// (null) when the interfaces disagree.
        /// </summary>
        public void InitUIFromEditInterfaces()
        {
            using (_ignoreUIEvents.Increment())
            {
                bool flagVisible = false;
                // CurrentBarProfile ends as the last non-null LastBarProfileInGUI, or stays null
                // if no interface has one.
                CurrentBarProfile = null;
                foreach (var editInterface in BarEditInterfaces)
                {
                    if (editInterface.LastBarProfileInGUI != null)
                        CurrentBarProfile = editInterface.LastBarProfileInGUI;
                    // The safety-border checkbox is on if at least one interface uses crown border
                    // safety.
                    flagVisible |= editInterface.UseCrownBorderSafety;
                }
                // Tooth safety-border parts are updated only when the checkbox value actually
                // changes, and teeth without such a part are skipped.
                if (checkBoxUseSafetyBorders.IsChecked != flagVisible)
                {
                    checkBoxUseSafetyBorders.IsChecked = flagVisible;

                    // updating safety borders visiiblity is so fast, that we can do it here and forget it
                    foreach (var tooth in m_processor.ApplicableTeeth)
                    {
                        var safetyborder = tooth[ToothPartType.BarCrownBorderSafety];
                        if (safetyborder != null)
                            safetyborder.Visible = flagVisible;
                    }
                }

                // Tri-state merge: the first interface sets the checkbox, and any later interface
                // with a different value sets it to null and stops the loop. For example, true
                // then false gives null. With no interfaces the checkbox stays null.
                bool? isChecked = null;
                cbAxisFromPlane.IsChecked = isChecked;
                foreach (var it in m_processor.BarEditInterfaces)
                {
                    isChecked = cbAxisFromPlane.IsChecked;
                    if (isChecked == null)
                    {
                        cbAxisFromPlane.IsChecked = it.ForceInsertionAxisToOcclusalPlane;
                        continue;
                    }
                    if (isChecked != it.ForceInsertionAxisToOcclusalPlane)
                    {
                        cbAxisFromPlane.IsChecked = null;
                        break;
                    }
                }

                // Same tri-state merge, but the checkbox shows the inverse of IgnoreGingiva.
                isChecked = null;
                distanceToGingivaCheckBox.IsChecked = isChecked;
                foreach (var it in m_processor.BarEditInterfaces)
                {
                    isChecked = distanceToGingivaCheckBox.IsChecked;
                    if (isChecked == null)
                    {
                        distanceToGingivaCheckBox.IsChecked = !it.IgnoreGingiva;
                        continue;
                    }
                    if (isChecked != !it.IgnoreGingiva)
                    {
                        distanceToGingivaCheckBox.IsChecked = null;
                        break;
                    }
                }

                // The slider value is the shared distance rounded to two decimals. Distances of
                // 0.504 and 0.52 round to 0.5 and 0.52, which differ by 0.02 > 0.01, so the value
                // becomes null. NaN and values at or above float.MaxValue are skipped.
                double? distanceSliderSetupValue = null;
                double distanceMaximum = double.MinValue;
                double distanceMinimum = double.MaxValue;
                foreach (var editInterface in BarEditInterfaces)
                {
                    double distance = editInterface.GetDistanceToGingiva(-1);
                    if (!double.IsNaN(distance) && distance < float.MaxValue)
                    {
                        distanceMinimum = Math.Min(distanceMinimum, distance);
                        distanceMaximum = Math.Max(distanceMaximum, distance);
                        distance = Math.Round(distance, 2);
                        if (distanceSliderSetupValue == null)
                            distanceSliderSetupValue = distance;
                        else if (Math.Abs(distanceSliderSetupValue.Value - distance) > 0.01)
                        {
                            distanceSliderSetupValue = null;
                            // After the break, later interfaces no longer feed the min/max range.
                            break;
                        }
                    }
                }

                // The slider range is only widened, never narrowed. With no usable distance the
                // sentinels MinValue/MaxValue leave both limits unchanged.
                if (distanceToGingivaSlider.MaxSlider < distanceMaximum)
                    distanceToGingivaSlider.MaxSlider = distanceMaximum;
                if (distanceToGingivaSlider.MinSlider > distanceMinimum)
                    distanceToGingivaSlider.MinSlider = distanceMinimum;
                distanceToGingivaSlider.Value = distanceSliderSetupValue;
            }
        }

        /// <summary>
        /// Runs after a successful undo or redo in either direction. It does nothing without a
        /// processor.
        /// </summary>
        private void OnUndoRedoControlInformation_OnUndoRedoActionSuccessEvent(UndoRedoControlInformation sender, bool undo_otherwise_redo)
        {
            if (m_processor == null) return;

            foreach (var editInterface in BarEditInterfaces)
            {
                // Because these values are set without events, the UI is not updated on undo/redo,
                // for example if the OcclusalPlane is changed and then undone: UI should change nevertheless.
                editInterface.Backup_LoadAxisInsertionAndOcclusalPlaneFromMetaData();
            }

            // Refreshes the widgets from the reloaded values and then discards computed results
            // that no longer match the restored state.
            InitUIFromEditInterfaces();
            ClearResults();
        }

        /// <summary>
        /// The third argument is tri-state: true means the attachment was added, false means it was
        /// removed, and null records nothing in undo history.
        /// </summary>
        private void bpi_OnBarEditInterfaceAttachmentChanged(ToothPart editInterface, ToothPart attachment, bool? added_if_true_removed_if_false)
        {
            if (m_processor == null) return;

            if(editInterface is BarEditInterface bei)
            {
                // The edit interface is marked dirty even when no undo information exists, because
                // the marking comes before that early return.
                dict_remember_mark_as_dirty[bei] = true;
            }

            if (m_processor.m_UndoRedoControlInformation == null) return;

            if ((attachment != null) && added_if_true_removed_if_false != null)
            {
                if (added_if_true_removed_if_false == false)
                {
                    // Removal is recorded together with the processor's decision on whether the
                    // part may be removed from the tooth backup.
                    m_processor.m_UndoRedoControlInformation.RemovePart(
                        attachment, m_processor.AllowRemovePartFromToothBackup(attachment));
                }
                else
                {
                    m_processor.m_UndoRedoControlInformation.AddPart(
                        attachment, false);
                }
            }
        }

        /// <summary>
        /// Builds a fresh list on every access, so callers may modify it without affecting the
        /// control.
        /// </summary>
        List<UndoRedoControl> UndoRedoControls =>
            new List<UndoRedoControl>()
            {
                undoRedoControlBarDesignMain,
                undoRedoControlBarDesignPillars,
                undoRedoControlBarAttachments,
                undoRedoControlSplitBarCenterCurve
            };

        /// <summary>
        /// Records BarEditInterfaces whose attachments changed. Only true is ever stored here.
        /// </summary>
        Dictionary<BarEditInterface, bool> dict_remember_mark_as_dirty = new Dictionary<BarEditInterface, bool>();
        /// <summary>
        /// Returns null rather than throwing when no processor is attached yet.
        /// </summary>
        BarLibrary BarLibrary
        {
            get
            {
                if (m_processor == null)
                    return null;
                return m_processor.barLibrary;
            }
        }

        /// <summary>
        /// Translated at each read, so the title follows the current translation table.
        /// </summary>
        public override string Title { get { return ConfigBase.Translation["DentalProcessors.BarProcessor.Title"]; } }

#region SplitDentureDesign
        /// <summary>
        /// Resolved from the dependency locator when the control is constructed. The setter allows
        /// it to be replaced afterwards.
        /// </summary>
        internal IBarSplitDentureDesignService BarSplitDentureDesignService { get; set; } = DependencyLocator.GetDependency<IBarSplitDentureDesignService>();

        public ObservableCollection<BarSplitDentureDesignGeometryModeItem> BarSplitDentureDesignGeometryModeItems { get; set; } = new ObservableCollection<BarSplitDentureDesignGeometryModeItem>();

        private List<IBarSplitDentureDesignModel> _BarSplitDentureDesignModels;

        private bool _BarSplitDenturesSetBarPartVisibilityBasedOnBarSplitDentureGeometryModeWasCalled = false;

        private BarSplitDentureDesignGeometryModeItem _BarSplitDentureDesignGeometryModeItemSelected;

        private bool _BarSplitDentureDesignInitUserInterfaceInitializedOnce = false;

        private DispatcherOperation _BarSplitDentureShowSplinesAndActivateTabIfRequiredOperation;

        private bool _BarSplitDenture_BBarProfileCurveResetToDefaultShape = false;
#endregion SplitDentureDesign

        /// <summary>
        /// Resolves the viewer host from the XAML resources after InitializeComponent, because the
        /// resources exist only after that call. The "as" cast gives null if the resource is of
        /// another type.
        /// </summary>
        public BarProcessorControl()
        {
            InitializeComponent();
            viewerHost = FindResource("viewerHost") as ViewerHost;

            // The split denture tab is kept only when both settings allow it; otherwise it is
            // collapsed and removed from the tab control.
            if(!ApplicationSettings.BarDesignShowSplitDentureTab || !ApplicationSettings.WaxupBottomAllowOnBarDesign)
            {
                tabSplitDenture.Visibility = Visibility.Collapsed;
                barTabControl.Items.Remove(tabSplitDenture);
            }
            // Bindings in the XAML resolve against this control, for example
            // BarSplitDentureDesignGeometryModeItems.
            DataContext = this;
        }

        /// <summary>
        /// Sets each interface's occlusal plane from its active control point and end points, then
        /// redraws that interface's own scene. The GetScene result is not used here.
        /// </summary>
        private void buttonSetAxis3Points_Click(object sender, RoutedEventArgs e)
        {
            if (Processor == null)
                return;
            if (Processor.ApplicableTeeth.Count == 0)
                return;
            GetScene();

            foreach (var barEditInterface in BarEditInterfaces)
            {
                barEditInterface.SetOPlaneByActiveControlPointAndEndPoints(true);
                barEditInterface.Scene.EnforceDrawNow();
            }
            ClearResults();
        }

        /// <summary>
        /// Uses the camera: the new insertion axis is the inverse of the view direction, so a user
        /// looking down onto the jaw (view (0,0,-1)) gives axis (0,0,1).
        /// </summary>
        private void buttonSetAxisByViewer_Click(object sender, RoutedEventArgs e)
        {
            if (Processor == null)
                return;
            if (Processor.ApplicableTeeth.Count == 0)
                return;
            Scene scene = GetScene();
            if (scene == null || scene.ViewDirection.isNaN_Or_Infinity)
                return;

            using (var hourglass = new HourGlassHolder())
            {
                Vec3 dirToTop = scene.ViewDirection;
                List<BarEditInterface> visibleEditInterfaces = new List<BarEditInterface>();

                // PRE-CHECK: Would a valid current axis be flipped by the view direction?
                foreach (var editInterface in BarEditInterfaces)
                {
                    if (editInterface.Visible)
                    {
                        // A valid current axis with a non-negative dot product against the view
                        // direction would be turned to the other side by -dirToTop. Such
                        // interfaces are warned about and left out; interfaces with an invalid or
                        // zero axis are always included.
                        Vec3 currentDir = editInterface.AxisInsertion;
                        if (!currentDir.isNaN_Or_Infinity && !currentDir.isZeroVector && currentDir.Dot(dirToTop) >= 0)
                        {
                            SolverenNotification.Show(ConfigBase.Translation["BarInvalidViewAxisForVisible"] + " " + editInterface.Name, Title, MessageBoxImage.Warning, true);
                        }
                        else
                        {
                            visibleEditInterfaces.Add(editInterface);
                        }
                    }
                }

                // Nothing is applied if no visible interface passed the pre-check.
                if (visibleEditInterfaces.IsNullOrEmpty())
                    return;

                // CORE CHECK: Are the angle limits valid for the intended inverted direction (-dirToTop)?
                bool? angleLimitsValid = AreAngleLimitsValid(-dirToTop, visibleEditInterfaces);

                // Only an explicit false aborts here; a null result still lets the axis be
                // applied.
                if (angleLimitsValid == false)
                    return;

                // Final Execution Loop
                foreach (var editInterface in visibleEditInterfaces)
                {
                    if (!editInterface.ApplyAxisInsertion(-dirToTop))
                    {
                        SolverenNotification.Show(ConfigBase.Translation["BarInvalidViewAxisForVisible"] + " " + editInterface.Name, Title, MessageBoxImage.Warning, true);
                    }
                }

                // Redraws and clears results once after all interfaces are handled, not once per
                // interface.
                m_processor.GetScene().EnforceDrawNow();
                ClearResults();
            }
        }

        /// <summary>
        /// Runs one pass for the lower jaw (0) and one for the upper jaw (1). Each pass averages
        /// the telescope axes of that jaw's teeth and applies the result to all of that jaw's
        /// interfaces.
        /// </summary>
        private void buttonSetAxisByTelescope_Click(object sender, RoutedEventArgs e)
        {
            if (Processor == null)
                return;
            if (Processor.ApplicableTeeth.Count == 0)
                return;
            Scene scene = GetScene();
            if (scene == null || scene.ViewDirection.isNaN_Or_Infinity)
                return;
            using (var hourglass = new HourGlassHolder())
            {
                for (int i_upperLower = 0; i_upperLower <= 1; i_upperLower++)
                {
                    bool upper = i_upperLower == 1;
                    Vec3 axisSum = Vec3.Zero;
                    List<BarEditInterface> valid = new List<BarEditInterface>();

                    foreach (var it in BarEditInterfaces)
                    {
                        if (it.IsUpper == upper)
                        {
                            valid.Add(it);

                            // An interface counts as having telescopes when any of its teeth has a
                            // telescope part, even if that tooth's axis is unusable. Otherwise a
                            // warning names the interface.
                            bool added = false;
                            foreach (var t in it.Teeth)
                            {
                                if (t.GetPartByType(ToothPartTypeCollection.Telescopes) != null)
                                {
                                    Vec3 dir = t.AxisTelescope;
                                    if (!dir.isNaN_Or_Infinity && !dir.isZeroVector)
                                        axisSum += dir;
                                    added = true;
                                }
                            }
                            if (!added)
                                SolverenNotification.Show(ConfigBase.Translation["BarNoTelescopes"] + " " + it.Name, Title, MessageBoxImage.Warning, true);
                        }
                    }

                    // Summed axes are normalized, so (0,0.6,0.8) + (0,-0.6,0.8) = (0,0,1.6)
                    // becomes (0,0,1). Opposite axes cancel to zero, which is caught below and
                    // reported for the whole jaw.
                    axisSum.Normalize();
                    if (axisSum.isZeroVector || axisSum.isNaN_Or_Infinity)
                    {
                        SolverenNotification.Show(ConfigBase.Translation["BarNoTelescopes"] + " " + ConfigBase.Translation[upper ? "ModelOnUpperJaw" : "ModelOnLowerJaw"], Title, MessageBoxImage.Warning, true);
                        continue;
                    }

                    // CORE CHECK: For Pass 1, camera direction is the axisSum itself
                    bool? angleLimitsValid = AreAngleLimitsValid(axisSum, valid);
                    // Unlike the view-based axis, here null is treated like false and the jaw is
                    // skipped.
                    if (angleLimitsValid != true)
                        continue;

                    foreach (var it in valid)
                    {
                        if (!it.ApplyAxisInsertion(axisSum))
                            SolverenNotification.Show(ConfigBase.Translation["BarSetAxisFailedForPart"] + " " + it.Name, Title, MessageBoxImage.Warning, true);
                    }
                }

                m_processor.GetScene().EnforceDrawNow();
                ClearResults();
            }
        }

        /// <summary>
        /// Same two-pass averaging per jaw as the telescope button, but it sums AxisImplant of
        /// teeth that have an implant support part.
        /// </summary>
        private void buttonSetAxisByImplants_Click(object sender, RoutedEventArgs e)
        {
            if (Processor == null)
                return;
            if (Processor.ApplicableTeeth.Count == 0)
                return;
            Scene scene = GetScene();
            if (scene == null || scene.ViewDirection.isNaN_Or_Infinity)
                return;
            using (var hourglass = new HourGlassHolder())
            {
                for (int i_upperLower = 0; i_upperLower <= 1; i_upperLower++)
                {
                    bool upper = i_upperLower == 1;
                    List<BarEditInterface> valid = new List<BarEditInterface>();
                    Vec3 axisSum = Vec3.Zero;

                    foreach(BarEditInterface it in BarEditInterfaces)
                    {
                        if(it.IsUpper == upper)
                        {
                            valid.Add(it);
                            foreach(Tooth t in it.Teeth)
                            {
                                // Teeth whose implant axis is NaN, infinite or zero do not
                                // contribute to the sum.
                                if (t.GetImplantSupportPart() != null)
                                {
                                  var axisImplant = t.AxisImplant;
                                  if(!axisImplant.isNaN_Or_Infinity && !axisImplant.isZeroVector)
                                    axisSum += t.AxisImplant;
                                }
                            }
                        }
                    }
                    axisSum.Normalize();
                    if (axisSum.isZeroVector || axisSum.isNaN_Or_Infinity)
                    {
                        SolverenNotification.Show(ConfigBase.Translation["BarNoImplants"] + " " + ConfigBase.Translation[upper?"ModelOnUpperJaw":"ModelOnLowerJaw"], Title, MessageBoxImage.Warning, true);
                        continue;
                    }

                    // Called without an interface list, unlike the other axis handlers. Only true
                    // lets the jaw's interfaces be updated.
                    bool? angleLimitsValid = AreAngleLimitsValid(axisSum);
                    if (angleLimitsValid != true)
                        continue;

                    foreach (var it in valid)
                    {   
                        if (!it.ApplyAxisInsertion(axisSum))
                            SolverenNotification.Show(ConfigBase.Translation["BarSetAxisFailedForPart"] + " " + it.Name, Title, MessageBoxImage.Warning, true);
                    }
                }
                m_processor.GetScene().EnforceDrawNow();
                ClearResults();
            }
        }

        /// <summary>
        /// Unlike the jaw-wide handlers, this one takes each interface's own axis from its
        /// underlying bottoms and checks and applies it separately.
        /// </summary>
        private void buttonSetAxisByToothInsertion_Click(object sender, RoutedEventArgs e)
        {
            if (Processor == null)
                return;
            if (Processor.ApplicableTeeth.Count == 0)
                return;
            Scene scene = GetScene();
            if (scene == null || scene.ViewDirection.isNaN_Or_Infinity)
                return;
            using (var hourglass = new HourGlassHolder())
            {
                foreach (var it in BarEditInterfaces)
                {
                    Vec3 axisInsertion = it.AxisInsertionOfUnderlyingBottoms;
                    if(!axisInsertion.isNaN_Or_Infinity && !axisInsertion.isZeroVector)
                    {
                        // Here a null result is accepted; only false skips the interface.
                        bool? angleLimitsValid = AreAngleLimitsValid(axisInsertion, new List<BarEditInterface> { it });
                        if (angleLimitsValid != false)
                        {
                            if (!it.ApplyAxisInsertion(axisInsertion))
                                SolverenNotification.Show(ConfigBase.Translation["BarSetAxisFailedForPart"] + " " + it.Name, Title, MessageBoxImage.Warning, true);
                        }
                    }
                    else
                        SolverenNotification.Show(ConfigBase.Translation["BarNoToothAxisInsertion"] + " " + it.Name, Title, MessageBoxImage.Warning, true);
                }
                m_processor.GetScene().EnforceDrawNow();
                ClearResults();
            }
        }

        DateTime checkBoxPreview_CheckedLast = DateTime.MinValue;
    }
}
