/*
 * Part of the prosthetic tooth set editor control that moves data between the loaded set and the
 * form, reacts to save, accept and reject, and edits tooth placement in the 3D scene.
 * UpdateViewFromSet fills the form from a set or from a non-prosthetic tooth bow, and
 * UpdateSetFromView writes the form back into the set. Both clear m_TeethPositionsModified.
 * UpdateAxisForTooth sets that flag again when the saved position or blank holder matrix of a
 * tooth changes. Freeforming is switched on or off per library tooth part, and the parts that can
 * be edited come from the tab that is selected and the tooth combo boxes.
 */
using DentalGUIHelper;
using DentalHelperLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using DentalConfig;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ProstheticToothModelEditorControl.xaml
    /// </summary>
    public partial class ProstheticToothModelEditorControl : IProcessorControl, IUndoRedo, System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Override of the 'OnSaveSceneInvocation' function.
        /// </summary>
        /// <param name="cancelReason">IN/OUT:   This parameter allows to return a message if the save should be cancelled -
        ///                                      The save will be aborted if the string is set to something other than null or ''- not even other accept callbacks are called.</param>
        /// <returns>Returns true if the save should be continued - Otherwise false</returns>
        protected override bool OnSaveSceneInvocation(ref string cancelReason)
        {
            // The base checks run first, so a cancel reason set by the base aborts the save before
            // any tooth axis is read from the scene.
            if (!base.OnSaveSceneInvocation(ref cancelReason))
                return false;

            // Without a processor there are no teeth to sync, and the save is refused rather than
            // saving stale tooth data.
            if (m_processor == null)
                return false;

            // UpdateAxisForTooth reads tab state and combo boxes. Off the UI thread the problem is
            // reported and the save still continues, with the tooth data left as it was last
            // synced.
            if (!Dispatcher.CheckAccess())
            {
                Exception exception = new System.Exception("ProstheticToothModelEditor OnSaveSceneInvocation UpdateAxisForTooth cannot be run async because it accesses gui");
                ErrorReporting.HandleException(exception);
                return true;
            }

            // Each tooth's part pushes its current mesial and occlusal axes and position, or its
            // blank holder matrix on the nesting tab, into the matching set tooth before the scene
            // is written.
            foreach (DentalData.Tooth tooth in m_processor.Teeth)
                UpdateAxisForTooth(tooth, m_processor.GetPartToModify(tooth));

            return true;
        }

        /// <summary>
        /// Accepts the current changes.
        /// </summary>
        /// <returns>Returns true if the changes were accepted.</returns>
        public override async System.Threading.Tasks.Task<bool> AcceptAsync()
        {
            using (AsyncAwaitHelper.StartDontAwait())
            {
            }

            return await base.AcceptAsync();
        }

        /// <summary>
        /// ShowSaveChangesDialog: Returns true after a Yes answer and the accept, after No, and
        /// also when there is nothing to save. The caller then does the reject itself. False is
        /// returned only when the user cancels.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> ShowSaveChangesDialog()
        {
            // CanClose returning false means there are pending changes. In that case the user is
            // asked whether to save them; otherwise nothing needs asking and the result is true.
            string cancelReason = "";
            if (!CanClose(ref cancelReason))
            {
                MessageBoxResult res = DisplayMessageBox("save_changes_msg", DentalClient.Version, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                switch (res)
                {
                    case MessageBoxResult.Yes:
                        // OnAccept is awaited so the accept is finished before true is returned
                        // and the caller goes on to reject.
                        await OnAccept(new DentalHelperLib.OnDeactivatingEventArgs());
                        return true;
                    case MessageBoxResult.No:
                        return true;
                    default:
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Abort of the open project/session.
        /// </summary>
        /// <returns>true in case of successful abort - otherwise (e.g. because of an error) false.</returns>
        public override bool Reject()
        {
            // The previous AsyncEnabled value is captured so the finally block can restore it even
            // when the dialog or the accept throws.
            bool restore = AsyncAwaitHelper.AsyncEnabled;
            try
            {
                // Async is switched off while the dialog task is waited on with Result, because
                // Reject is synchronous and must have the user's answer before it decides.
                AsyncAwaitHelper.AsyncEnabled = false;
                var task = ShowSaveChangesDialog();
                // True (Yes after the accept, No, or nothing to save) goes on to the base reject.
                // False means the user cancelled, so the session stays open.
                if (task.Result)
                    return base.Reject();
                else
                    return false;
            }
            finally
            {
                AsyncAwaitHelper.AsyncEnabled = restore;
            }
        }

        /// <summary>
        /// Three layouts are chosen. A loaded non-prosthetic tooth bow is checked first and wins
        /// even in non-prosthetic editor mode. Then no set, or that mode without a bow, shows only
        /// the tooth bow tab. Otherwise the full set is shown.
        /// </summary>
        private void UpdateViewFromSet(DentalData.ProstheticToothSet currentSet)
        {
            // In non-prosthetic library mode a new prosthetic set can't be created, whichever of
            // the branches below runs.
            if (IsNonProstheticLibraryToothEditorMode)
            {
                buttonNewSet.Visibility = System.Windows.Visibility.Hidden;
                buttonNewSet.IsEnabled = false;
            }

            // Bow mode shows only the non-prosthetic info and the tooth model tab. Nesting, set
            // type, distances and blank holder options are hidden because a bow carries only tooth
            // positions and axes.
            if (m_CurrentNonProstheticLibraryToothBow != null)
            {
                groupBoxType.Visibility = System.Windows.Visibility.Hidden;
                groupBoxInfo.Visibility = System.Windows.Visibility.Hidden;
                groupBoxInfoNonProsthetic.Visibility = System.Windows.Visibility.Visible;
                groupBoxHeadShape.Visibility = System.Windows.Visibility.Hidden;
                groupBoxCompatibleWith.Visibility = System.Windows.Visibility.Hidden;
                groupBoxFinalSetupPlanes.Visibility = System.Windows.Visibility.Hidden;
                groupBoxDistances.Visibility = System.Windows.Visibility.Hidden;
                groupBoxOcclusalPlane.Visibility = System.Windows.Visibility.Hidden;
                tabItemToothModel.IsEnabled = true;
                tabItemNesting.IsEnabled = false;
                buttonSaveSet.IsEnabled = true;
                checkBoxEditAxisInBlankHolderPosition.Visibility = System.Windows.Visibility.Hidden;
                expanderAdvancedPinSettings.Visibility = System.Windows.Visibility.Hidden;

                // The set name is the folder holding the bow file. For example, a bow file inside
                // a folder named "MySet" gives the name "MySet".
                SetName = new FileInfo(m_CurrentNonProstheticLibraryToothBowFilename).Directory.Name;
                textBoxNameNonProsthetic.Text = SetName;
                List<DentalData.ProstheticToothSet.Tooth> teeth = new List<DentalData.ProstheticToothSet.Tooth>();
                // Each bow tooth is copied into a new set tooth with only number, position and the
                // two axes. The form then edits these copies, and the bow's own teeth are not
                // touched.
                foreach (var t in m_CurrentNonProstheticLibraryToothBow.ModelTeeth)
                {
                    DentalData.ProstheticToothSet.Tooth tp = new DentalData.ProstheticToothSet.Tooth();
                    tp.Number = t.Number;
                    tp.Position = t.Position;
                    tp.AxisOcclusal = t.AxisOcclusal;
                    tp.AxisMesial = t.AxisMesial;
                    teeth.Add(tp);
                }
                Teeth = teeth;
                // Loading fresh data counts as unmodified, so later UpdateAxisForTooth calls only
                // flag real edits.
                m_TeethPositionsModified = false;
            }
            else if (currentSet == null || IsNonProstheticLibraryToothEditorMode)
            {
                groupBoxType.Visibility = System.Windows.Visibility.Hidden;
                groupBoxInfo.Visibility = System.Windows.Visibility.Hidden;
                groupBoxInfoNonProsthetic.Visibility = System.Windows.Visibility.Hidden;
                groupBoxHeadShape.Visibility = System.Windows.Visibility.Hidden;
                groupBoxCompatibleWith.Visibility = System.Windows.Visibility.Hidden;
                groupBoxFinalSetupPlanes.Visibility = System.Windows.Visibility.Hidden;
                groupBoxDistances.Visibility = System.Windows.Visibility.Hidden;
                groupBoxOcclusalPlane.Visibility = System.Windows.Visibility.Hidden;
                // With no set, the tooth bow tab is forced and the other tabs are disabled, so no
                // tooth model or nesting edit can start without a set.
                tabItemToothBow.IsSelected = true;
                tabItemToothModel.IsEnabled = false;
                tabItemNesting.IsEnabled = false;
                buttonSaveSet.IsEnabled = false;

                comboBoxType.SelectedIndex = 0;
            }
            else
            {
                // Full set mode. The visibility of the final setup planes and distances given here
                // is adjusted again below according to the set's concrete type.
                groupBoxType.Visibility = System.Windows.Visibility.Visible;
                groupBoxInfo.Visibility = System.Windows.Visibility.Visible;
                groupBoxInfoNonProsthetic.Visibility = System.Windows.Visibility.Hidden;
                groupBoxHeadShape.Visibility = System.Windows.Visibility.Visible;
                groupBoxCompatibleWith.Visibility = System.Windows.Visibility.Visible;
                groupBoxFinalSetupPlanes.Visibility = System.Windows.Visibility.Visible;
                groupBoxDistances.Visibility = System.Windows.Visibility.Visible;
                groupBoxOcclusalPlane.Visibility = System.Windows.Visibility.Visible;
                tabItemToothModel.IsEnabled = true;
                tabItemNesting.IsEnabled = true;
                buttonSaveSet.IsEnabled = true;

                // select current set type over dynamic resource keys;
                foreach (var item in comboBoxType.Items)
                {
                    // Combo items are resolved to set types by name, and the first item whose type
                    // equals the set's runtime type is selected. If none match, the selection
                    // stays as it was.
                    System.Type setType = GetProstheticToothSetTypeByName(item.ToString());
                    if (currentSet.GetType() == setType)
                    {
                        comboBoxType.SelectedItem = item;
                        break;
                    }
                }

                checkBoxEditAxisInBlankHolderPosition.Visibility = System.Windows.Visibility.Visible;
                expanderAdvancedPinSettings.Visibility = System.Windows.Visibility.Visible;

                SetName = currentSet.Name;
                Supplier = currentSet.Supplier;
                Series = currentSet.Series;
                HeadShape = currentSet.HeadShape;
                OcclusalPlane = currentSet.OcclusalPlane;
                UniqueIdentifier = currentSet.UniqueIdentifier;
                Version = currentSet.Version;
                CompatibleWith = currentSet.CompatibleWith;
                Teeth = currentSet.Teeth;
                // A missing machining flag shows as false.
                TeethRequireMachining = currentSet.TeethRequireMachining.GetValueOrDefault(false);

                // The set type decides which distance rows are visible. Posterior sets show the
                // two 34-36 and 44-46 rows and the setup planes. Upper anterior sets show only
                // 13-23. Lower anterior sets hide both groups. Rows are collapsed by setting their
                // height to 0.
                switch (currentSet)
                {
                    case DentalData.ProstheticToothSet.PosteriorSet set:
                        Distance3436 = set.Distance3436;
                        Distance4446 = set.Distance4446;
                        FinalSetupPlaneLeft = set.FinalSetupPlaneLeft;
                        FinalSetupPlaneRight = set.FinalSetupPlaneRight;
                        groupBoxFinalSetupPlanes.Visibility = System.Windows.Visibility.Visible;
                        groupBoxDistances.Visibility = System.Windows.Visibility.Visible;
                        rowDistance1323.Height = new System.Windows.GridLength(0);
                        rowDistance3436.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                        rowDistance4446.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                        break;
                    case DentalData.ProstheticToothSet.AnteriorUpperSet set:
                        Distance1323 = set.Distance1323;
                        // Anterior sets have no setup planes, so NaN planes are put in the form's
                        // plane properties. UpdateSetFromView writes planes back only for
                        // posterior sets.
                        FinalSetupPlaneLeft = DentalBaseDotNet.CPlane.NaN;
                        FinalSetupPlaneRight = DentalBaseDotNet.CPlane.NaN;
                        groupBoxFinalSetupPlanes.Visibility = System.Windows.Visibility.Hidden;
                        groupBoxDistances.Visibility = System.Windows.Visibility.Visible;
                        rowDistance1323.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                        rowDistance3436.Height = new System.Windows.GridLength(0);
                        rowDistance4446.Height = new System.Windows.GridLength(0);
                        break;
                    case DentalData.ProstheticToothSet.AnteriorLowerSet set:
                        FinalSetupPlaneLeft = DentalBaseDotNet.CPlane.NaN;
                        FinalSetupPlaneRight = DentalBaseDotNet.CPlane.NaN;
                        groupBoxFinalSetupPlanes.Visibility = System.Windows.Visibility.Hidden;
                        groupBoxDistances.Visibility = System.Windows.Visibility.Hidden;
                        break;
                    default:
                        break;
                }

                // Selects the freeform mode item whose Tag equals the set's value, with a null Tag
                // matching a null value. Integer Tags are compared to the nullable value.
                System.Windows.Controls.ComboBoxItem comboBoxItemFreeformMode = comboBoxFreeformMode.Items.Cast<System.Windows.Controls.ComboBoxItem>().FirstOrDefault(
                    i =>
                    {
                        if (i.Tag == null && currentSet.FreeformMode == null)
                            return true;
                        if (i.Tag != null && currentSet.FreeformMode != null && (int)i.Tag == currentSet.FreeformMode)
                            return true;
                        return false;
                    });
                // A value with no predefined item gets a new item holding it as Tag and as text.
                // For example, FreeformMode 7 with no item tagged 7 adds and selects an item "7",
                // so UpdateSetFromView writes 7 back unchanged instead of losing it.
                if (comboBoxItemFreeformMode == null)
                {
                    comboBoxItemFreeformMode = new System.Windows.Controls.ComboBoxItem();
                    comboBoxItemFreeformMode.Tag = currentSet.FreeformMode;
                    comboBoxItemFreeformMode.Content = currentSet.FreeformMode.ToString();
                    comboBoxFreeformMode.Items.Add(comboBoxItemFreeformMode);
                }
                comboBoxFreeformMode.SelectedItem = comboBoxItemFreeformMode;

                // The single-arch freeform mode uses the same match-or-append selection.
                System.Windows.Controls.ComboBoxItem comboBoxItemFreeformModeSingleArch = comboBoxFreeformModeSingleArch.Items.Cast<System.Windows.Controls.ComboBoxItem>().FirstOrDefault(
                    i =>
                    {
                        if (i.Tag == null && currentSet.FreeformModeSingleArch == null)
                            return true;
                        if (i.Tag != null && currentSet.FreeformModeSingleArch != null && (int)i.Tag == currentSet.FreeformModeSingleArch)
                            return true;
                        return false;
                    });
                if (comboBoxItemFreeformModeSingleArch == null)
                {
                    comboBoxItemFreeformModeSingleArch = new System.Windows.Controls.ComboBoxItem();
                    comboBoxItemFreeformModeSingleArch.Tag = currentSet.FreeformModeSingleArch;
                    comboBoxItemFreeformModeSingleArch.Content = currentSet.FreeformModeSingleArch.ToString();
                    comboBoxFreeformModeSingleArch.Items.Add(comboBoxItemFreeformModeSingleArch);
                }
                comboBoxFreeformModeSingleArch.SelectedItem = comboBoxItemFreeformModeSingleArch;

                // The scaling mode uses the same match-or-append selection.
                System.Windows.Controls.ComboBoxItem comboBoxItemScalingMode = comboBoxScalingMode.Items.Cast<System.Windows.Controls.ComboBoxItem>().FirstOrDefault(
                    i =>
                    {
                        if (i.Tag == null && currentSet.ScalingMode == null)
                            return true;
                        if (i.Tag != null && currentSet.ScalingMode != null && (int)i.Tag == currentSet.ScalingMode)
                            return true;
                        return false;
                    });
                if (comboBoxItemScalingMode == null)
                {
                    comboBoxItemScalingMode = new System.Windows.Controls.ComboBoxItem();
                    comboBoxItemScalingMode.Tag = currentSet.ScalingMode;
                    comboBoxItemScalingMode.Content = currentSet.ScalingMode.ToString();
                    comboBoxScalingMode.Items.Add(comboBoxItemScalingMode);
                }
                comboBoxScalingMode.SelectedItem = comboBoxItemScalingMode;

                // With no min/max object in the set, both factors show as null.
                MinScalingFactor = currentSet.ProstheticToothScalingMinMaxInitialScaleFactor?.Min;
                MaxScalingFactor = currentSet.ProstheticToothScalingMinMaxInitialScaleFactor?.Max;

                // The availability restriction uses the same match-or-append selection, storing an
                // int Tag on a new item.
                System.Windows.Controls.ComboBoxItem comboBoxItemAvailabilityRestr = comboBoxAvailabilityRestriction.Items.Cast<System.Windows.Controls.ComboBoxItem>().FirstOrDefault(
                    i =>
                    {
                        if (i.Tag == null && currentSet.AvailabilityRestriction == null)
                            return true;
                        if (i.Tag != null && currentSet.AvailabilityRestriction != null && (int)i.Tag == currentSet.AvailabilityRestriction)
                            return true;
                        return false;
                    });
                if (comboBoxItemAvailabilityRestr == null)
                {
                    comboBoxItemAvailabilityRestr = new System.Windows.Controls.ComboBoxItem();
                    comboBoxItemAvailabilityRestr.Tag = (int) currentSet.AvailabilityRestriction;
                    comboBoxItemAvailabilityRestr.Content = currentSet.AvailabilityRestriction.ToString();
                    comboBoxAvailabilityRestriction.Items.Add(comboBoxItemAvailabilityRestr);
                }
                comboBoxAvailabilityRestriction.SelectedItem = comboBoxItemAvailabilityRestr;

                ToothPocketOffsetMinimum = currentSet.ToothPocketOffsetMinimum;

                // Form and set now agree, so tooth position changes are counted from here.
                m_TeethPositionsModified = false;
            }
        }

        /// <summary>
        /// Writes the form back into the set. In bow mode the set fields are left untouched, and
        /// only the modified flag is cleared.
        /// </summary>
        private void UpdateSetFromView(DentalData.ProstheticToothSet currentSet)
        {
            if (m_CurrentNonProstheticLibraryToothBow != null)
            {
                m_TeethPositionsModified = false;
                return;
            }

            currentSet.Name = SetName;
            currentSet.Supplier = Supplier;
            currentSet.Series = Series;
            currentSet.HeadShape = HeadShape;
            currentSet.OcclusalPlane = OcclusalPlane;
            currentSet.UniqueIdentifier = UniqueIdentifier;
            currentSet.Version = Version;
            currentSet.CompatibleWith = CompatibleWith;
            // The set takes the form's tooth list, which holds the positions and axes
            // UpdateAxisForTooth wrote.
            currentSet.Teeth = Teeth;
            currentSet.TeethRequireMachining = TeethRequireMachining.GetValueOrDefault(false);

            // Only posterior sets get distances 34-36 and 44-46 and the setup planes. Only upper
            // anterior sets get distance 13-23. Other sets keep their own values.
            switch (currentSet)
            {
                case DentalData.ProstheticToothSet.PosteriorSet set:
                    set.Distance3436 = Distance3436;
                    set.Distance4446 = Distance4446;
                    set.FinalSetupPlaneLeft = FinalSetupPlaneLeft;
                    set.FinalSetupPlaneRight = FinalSetupPlaneRight;
                    break;
                case DentalData.ProstheticToothSet.AnteriorUpperSet set:
                    set.Distance1323 = Distance1323;
                    break;
                default:
                    break;
            }

            // A mode is written only when an item is selected. Its Tag, which may be null, becomes
            // the set value, so an empty selection keeps the set's previous mode.
            System.Windows.Controls.ComboBoxItem comboBoxItemFreeformMode = comboBoxFreeformMode.SelectedItem as System.Windows.Controls.ComboBoxItem;
            if (comboBoxItemFreeformMode != null)
                currentSet.FreeformMode = (int?) comboBoxItemFreeformMode.Tag;

            System.Windows.Controls.ComboBoxItem comboBoxItemFreeformModeSingleArch = comboBoxFreeformModeSingleArch.SelectedItem as System.Windows.Controls.ComboBoxItem;
            if (comboBoxItemFreeformModeSingleArch != null)
                currentSet.FreeformModeSingleArch = (int?) comboBoxItemFreeformModeSingleArch.Tag;

            System.Windows.Controls.ComboBoxItem comboBoxItemScalingMode = comboBoxScalingMode.SelectedItem as System.Windows.Controls.ComboBoxItem;
            if (comboBoxItemScalingMode != null)
                currentSet.ScalingMode = (int?)comboBoxItemScalingMode.Tag;
            // The min/max object exists only if at least one factor is set. For example, min 0.9
            // with max empty stores (0.9, null), and both empty store null.
            if (MinScalingFactor == null && MaxScalingFactor == null)
                currentSet.ProstheticToothScalingMinMaxInitialScaleFactor = null;
            else
                currentSet.ProstheticToothScalingMinMaxInitialScaleFactor = new DentalBaseDotNet.MinMaxDoubleNullable((double?)MinScalingFactor, (double?)MaxScalingFactor);

            System.Windows.Controls.ComboBoxItem comboBoxItemAvailabilityRestr = comboBoxAvailabilityRestriction.SelectedItem as System.Windows.Controls.ComboBoxItem;
            if (comboBoxItemAvailabilityRestr != null)
                currentSet.AvailabilityRestriction = (int?)comboBoxItemAvailabilityRestr.Tag;

            currentSet.ToothPocketOffsetMinimum = ToothPocketOffsetMinimum;

            // After write-back the set matches the form, so the position change flag is cleared.
            m_TeethPositionsModified = false;
        }

        /// <summary>
        /// Turns freeforming off for every applicable tooth. Their library parts can no longer be
        /// moved or picked, the scene freeform type becomes NONE with no mouse buttons, and the
        /// movement handler is detached.
        /// </summary>
        private void DisableToothFreeforming()
        {
            if (this.m_processor == null)
                return;

            DentalData.Scene scene = this.m_processor.GetScene();
            if (scene == null)
                return;

            foreach (DentalData.Tooth tooth in this.m_processor.ApplicableTeeth)
            {
                // Teeth without a part of the library type are skipped.
                DentalData.ToothPart tp = tooth[LibraryToothPartType];

                if (tp != null)
                {
                    tp.FreeformingAllowed = false;
                    tp.Pickable = false;
                }
            }

            // The freeform settings are read, changed and assigned back through the scene property
            // so the scene takes up the new type.
            DentalBaseDotNet.FreeformSettings fs = m_processor.GetScene().FreeformSettings;
            fs.type = DentalBaseDotNet.FreeformType.NONE;
            scene.FreeformSettings = fs;
            scene.FreeformButtons = 0;

            scene.OnViewerFreeformMovement -= OnViewerFreeformMovement;
        }

        /// <summary>
        /// First locks every library part like DisableToothFreeforming, then unlocks only the parts
        /// selected for editing. Parts that are no longer selected stay locked.
        /// </summary>
        private void EnableToothFreeforming()
        {
            if (this.m_processor == null)
                return;

            DentalData.Scene scene = this.m_processor.GetScene();
            if (scene == null)
                return;

            foreach (DentalData.Tooth tooth in this.m_processor.ApplicableTeeth)
            {
                DentalData.ToothPart tp = tooth[LibraryToothPartType];

                if (tp != null)
                {
                    tp.FreeformingAllowed = false;
                    tp.Pickable = false;
                }
            }

            List<DentalData.ToothPart> list = GetSelectedToothPartsToEdit();
            // With nothing to edit, every part stays locked and the scene's freeform type, buttons
            // and handler are left as they were.
            if (list == null)
                return;

            foreach (DentalData.ToothPart tp in list)
            {
                tp.FreeformingAllowed = true;
                tp.Pickable = true;
            }

            DentalBaseDotNet.FreeformSettings fs = m_processor.GetScene().FreeformSettings;
            // Selected parts can then be moved, scaled and slowly rotated about Z with the left
            // mouse button.
            fs.type = DentalBaseDotNet.FreeformType.POSITION_SCALE_SLOW_ROTATE_Z;
            scene.FreeformSettings = fs;
            scene.FreeformButtons = DentalBaseDotNet.ViewerMouseButtons.Left;

            // Removing the handler before adding it keeps exactly one subscription from this
            // control, however often freeforming is enabled.
            scene.OnViewerFreeformMovement -= OnViewerFreeformMovement;
            scene.OnViewerFreeformMovement += OnViewerFreeformMovement;
        }

        /// <summary>
        /// Syncs one scene tooth part into the matching set tooth: its axes, its world position, or
        /// on the nesting tab its blank holder matrix. It sets m_TeethPositionsModified on any
        /// change.
        /// </summary>
        private void UpdateAxisForTooth(DentalData.Tooth tooth, DentalData.ToothPart tp)
        {
            if (tp == null)
                return;

            // The mesial axis comes from the part's mesh data. If it is missing, NaN, infinite or
            // zero, the tooth's own axis is used and written into the mesh data, so the next read
            // finds a valid value.
            DentalBaseDotNet.Vec3 axisMesial = tp.GetMeshData_Direction("MesialDirection").GetValueOrDefault(DentalBaseDotNet.Vec3.NaN);
            if (axisMesial.isNaN_Or_Infinity || axisMesial.isZeroVector)
                tp.SetMeshData_Direction("MesialDirection", axisMesial = tooth.AxisMesial);
            tp.AxisMesial = axisMesial;

            // The occlusal axis uses the same fallback to the tooth axis and the same write-back.
            DentalBaseDotNet.Vec3 axisOcclusal = tp.GetMeshData_Direction("OcclusalDirection").GetValueOrDefault(DentalBaseDotNet.Vec3.NaN);
            if (axisOcclusal.isNaN_Or_Infinity || axisOcclusal.isZeroVector)
                tp.SetMeshData_Direction("OcclusalDirection", axisOcclusal = tooth.AxisOcclusal);
            tp.AxisOcclusal = axisOcclusal;

            DentalData.ProstheticToothSet.Tooth toothToSave = this.GetToothByToothNumber(tooth.ToothNumber);
            if (toothToSave != null && tp != null)
            {
                // The placed tooth transform is the stored initial model matrix (identity if
                // absent) times the part's world matrix. It is split into position, rotation,
                // occlusal axis and scale, and only the position is used below.
                DentalBaseDotNet.Matrix4 toothTransform = (tp.GetMeshData_Matrix4("ToothModelInitialMatrix").GetValueOrDefault(DentalBaseDotNet.Matrix4.Identity) * tp.MatrixToWorld);

                DentalBaseDotNet.Vec3 position = DentalBaseDotNet.Vec3.NaN, axisOcc = DentalBaseDotNet.Vec3.NaN;
                DentalBaseDotNet.Matrix4 rotation = DentalBaseDotNet.Matrix4.Identity, scale = DentalBaseDotNet.Matrix4.Identity;
                toothTransform.GetTransform(ref position, ref rotation, ref axisOcc, ref scale);

                // On the nesting tab the tooth is aligned to the blank holder instead of the jaw.
                if (tabItemNesting.IsSelected)
                {
                    // Fixed frame: X as mesial and Z as occlusal, with the buccal axis derived
                    // from both, at the origin, orthonormalized.
                    DentalBaseDotNet.Vec3 axisBuccal = tooth.CalculateAxisBuccal(DentalBaseDotNet.Vec3.AxisX, DentalBaseDotNet.Vec3.AxisZ);
                    DentalBaseDotNet.Matrix4 toothToBlankHolderMatrix = DentalBaseDotNet.Matrix4.TransformationFromCoordinateSystem(DentalBaseDotNet.Vec3.AxisX, DentalBaseDotNet.Vec3.AxisZ, axisBuccal, DentalBaseDotNet.Vec3.Zero);
                    toothToBlankHolderMatrix = toothToBlankHolderMatrix.GetOrthonormalized3();

                    // Tooth frame: the part's mesial and occlusal axes with their buccal axis,
                    // placed at the transform's origin.
                    DentalBaseDotNet.Vec3 axisBuccal2 = tooth.CalculateAxisBuccal(tp.AxisMesial, tp.AxisOcclusal);
                    DentalBaseDotNet.Matrix4 toothMatrix = DentalBaseDotNet.Matrix4.TransformationToCoordinateSystem(tp.AxisMesial, tp.AxisOcclusal, axisBuccal2, toothTransform.Mult(DentalBaseDotNet.Vec3.Zero));
                    toothMatrix = toothMatrix.GetOrthonormalized3();

                    // Maps the tooth frame onto the fixed blank holder frame. The flag stays set
                    // once true. It turns true when the stored matrix (identity if absent) is not
                    // almost equal to the new one, and only then is the matrix stored.
                    DentalBaseDotNet.Matrix4 newMat = toothToBlankHolderMatrix * toothMatrix;
                    m_TeethPositionsModified = m_TeethPositionsModified || !toothToSave.BlankHolderAlignmentMatrix.GetValueOrDefault(DentalBaseDotNet.Matrix4.Identity).isAlmostEqual(newMat);
                    if (m_TeethPositionsModified)
                        toothToSave.BlankHolderAlignmentMatrix = newMat;
                }
                else
                {
                    // Outside nesting, position and both axes are always stored. The flag is set
                    // if any of them differ from the stored values, and never cleared here.
                    m_TeethPositionsModified = m_TeethPositionsModified || toothToSave.Position != position || toothToSave.AxisOcclusal != tp.AxisOcclusal || toothToSave.AxisMesial != tp.AxisMesial;
                    toothToSave.Position = position;
                    toothToSave.AxisOcclusal = tp.AxisOcclusal;
                    toothToSave.AxisMesial = tp.AxisMesial;
                }

                // Indicator colours are refreshed for this tooth after each sync.
                UpdateToothColorIndicators(tooth, toothToSave, tp);
            }
        }

        /// <summary>
        /// Disposes the registration tool and closes its window, each inside its own catch so a
        /// failure in one still lets the other run. Clearing the field makes later calls do
        /// nothing.
        /// </summary>
        private void CloseRegistrationToolWindow()
        {
            // close any present registration tool window
            if (m_RegistrationToolWindow != null)
            {
                Registration3DTool registration = m_RegistrationToolWindow.Control as Registration3DTool;
                if (registration != null)
                {
                    try
                    {
                        registration.Dispose();
                    }
                    catch (Exception){}
                }

                try
                {
                    m_RegistrationToolWindow.Close();
                }
                catch (Exception) { }

                m_RegistrationToolWindow = null;
            }
        }

        /// <summary>
        /// Returns the set tooth chosen in the combo box of the current tab (the nesting combo on
        /// the nesting tab, the tooth model combo otherwise). The tooth number as text is matched
        /// against the selected value.
        /// </summary>
        private DentalData.ProstheticToothSet.Tooth GetSelectedToothToEdit()
        {
            if (m_Teeth == null)
                return null;

            // A selected value that is not a string, or is null, matches no tooth and gives null.
            string currentValue = tabItemNesting.IsSelected? comboBoxSelectToothToEdit2.SelectedValue as string : comboBoxSelectToothToEdit.SelectedValue as string;

            foreach (DentalData.ProstheticToothSet.Tooth tp in m_Teeth)
                if (tp.Number.ToString() == currentValue)
                    return tp;

            return null;
        }

        /// <summary>
        /// Returns the tooth in the opposed quadrant. It is null when no tooth list is loaded or
        /// the tooth is null.
        /// </summary>
        public DentalData.Tooth FindToothInMirroredQuadrant(DentalData.Tooth t)
        {
            if (m_Teeth == null || t == null)
                return null;

            return t.ToothInOpposedQuadrant;
        }

        /// <summary>
        /// Finds the part of the same type on the opposed-quadrant tooth. With the flag set (the
        /// default), it returns the part only when that part or the given one counts as mirrored,
        /// not when both are separate copies.
        /// </summary>
        public DentalData.ToothPart GetMirroredOrMirrorSourceToothPart(DentalData.ToothPart tp, bool onlyIfTheGivenToothModelOrTheOppositIsActuallyMirroredAndNotASeparateCopy = true)
        {
            if (tp == null || tp.Tooth == null)
                return null;

            DentalData.Tooth mirroredTooth = this.FindToothInMirroredQuadrant(tp.Tooth);
            if (mirroredTooth == null)
                return null;
            DentalData.ToothPart mirroredToothToothPart = mirroredTooth[tp.PartType];

            if (mirroredToothToothPart == null)
                return null;
            if (onlyIfTheGivenToothModelOrTheOppositIsActuallyMirroredAndNotASeparateCopy && !DentalProcessors.ProstheticToothModelEditor.IsMirroredTooth(mirroredToothToothPart) && !DentalProcessors.ProstheticToothModelEditor.IsMirroredTooth(tp))
                return null;

            return mirroredToothToothPart;
        }

        /// <summary>
        /// Gives the library tooth parts to edit. A single tooth comes from the combo of the active
        /// nesting or tooth model tab, and any other tab means all teeth. If asked, each part's
        /// mirror partner is added.
        /// </summary>
        private List<DentalData.ToothPart> GetSelectedToothPartsToEdit(bool includeMirroredParts = false)
        {
            if (m_Teeth == null)
                return null;

            string strNumber;
            if (tabItemNesting.IsSelected)
                strNumber = comboBoxSelectToothToEdit2.SelectedValue as string;
            else if (tabItemToothModel.IsSelected)
                strNumber = comboBoxSelectToothToEdit.SelectedValue as string;
            else
                strNumber = ConfigBase.Translation["All"];

            // The selection is compared with the translated "All" text, so that combo entry must
            // use the same translation.
            if (strNumber == ConfigBase.Translation["All"])
            {
                List<DentalData.ToothPart> allTp = new List<DentalData.ToothPart>();
                foreach (DentalData.ProstheticToothSet.Tooth t in m_Teeth)
                {
                    // Set teeth are matched to jaw teeth by number. Set teeth without a jaw tooth
                    // or without a library part are skipped.
                    DentalData.Tooth tooth = this.GetJaw()[t.Number];
                    if (tooth != null)
                    {
                        DentalData.ToothPart tp = tooth[LibraryToothPartType];
                        // Parts already in the list, for example added earlier as a mirror
                        // partner, are not added twice.
                        if (tp != null && !allTp.Contains(tp))
                        {
                            if (includeMirroredParts)
                            {
                                // A mirror partner goes in before its source part, and only if it
                                // is not already in the list.
                                DentalData.ToothPart mirroredToothToothPart = GetMirroredOrMirrorSourceToothPart(tp);
                                if (mirroredToothToothPart != null && !allTp.Contains(mirroredToothToothPart))
                                    allTp.Add(mirroredToothToothPart);
                            }
                            allTp.Add(tp);
                        }
                    }
                }

                // An empty result gives null rather than an empty list, which callers test for.
                if (allTp.Count > 0)
                    return allTp;
            }
            else
            {
                // The first set tooth whose number matches gives the result: its part, followed by
                // its mirror partner if one was requested and found. If the match has no jaw tooth
                // or part, later teeth are still checked.
                foreach (DentalData.ProstheticToothSet.Tooth t in m_Teeth)
                    if (t.Number.ToString() == strNumber)
                    {
                        DentalData.Tooth tooth = this.GetJaw()[t.Number];
                        if (tooth != null)
                        {
                            DentalData.ToothPart tp = tooth[LibraryToothPartType];
                            if (tp != null)
                            {
                                List<DentalData.ToothPart> list = new List<DentalData.ToothPart>();
                                list.Add(tp);
                                if (includeMirroredParts)
                                {
                                    DentalData.ToothPart mirroredToothToothPart = GetMirroredOrMirrorSourceToothPart(tp);
                                    if (mirroredToothToothPart != null && !list.Contains(mirroredToothToothPart))
                                        list.Add(mirroredToothToothPart);
                                }
                                return list;
                            }
                        }
                    }
            }

            return null;
        }
    }
}
