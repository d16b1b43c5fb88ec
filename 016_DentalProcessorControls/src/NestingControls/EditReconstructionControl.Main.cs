using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// The members of EditReconstructionControl that its built rest (EditReconstructionControl.cs) calls and that no rest
    /// declares: the generated InitializeComponent comes from EditReconstructionControl.xaml; here are the margins being
    /// edited, the secondary scene, the wizard steps (axis, reconstruction types, final step), accept and reject.
    /// </summary>
    public partial class EditReconstructionControl
    {
        /// <summary>
        /// One margin (part) of the reconstruction being edited, with the reconstruction type chosen for it.
        /// </summary>
        public class EditMargin
        {
            public EditMargin(DentalNesting.Reconstruction.Part recoPart, int index)
            {
                RecoPart = recoPart;
                Index = index;
            }

            public DentalNesting.Reconstruction.Part RecoPart { get; }

            /// <summary>
            /// The place of the margin among the reconstruction's parts.
            /// </summary>
            public int Index { get; }

            public SurfaceType MarginSurfaceType => RecoPart.surfaceType;

            /// <summary>
            /// The type chosen for the margin (Undefined while none is chosen); a change counts as the user's.
            /// </summary>
            public ReconstructionType ReconstructionTypeKnown
            {
                get { return RecoPart.recoType; }
                set
                {
                    if (RecoPart.recoType == value)
                        return;
                    RecoPart.recoType = value;
                    RecoPart.recoTypeString = value.ToString();
                    HasUserModification = true;
                }
            }

            public bool IsReconstructionTypeDefined => ReconstructionTypeKnown != ReconstructionType.Undefined;

            public bool IsScrewRetained { get; set; }

            public bool IsPremillAbutment { get; set; }

            public bool HasUserModification { get; set; }

            /// <summary>
            /// The tooth number of the margin's part, else its place.
            /// </summary>
            public string LineNameForDisplay => RecoPart.ToothNumber > 0
                ? DentalConfig.ConfigBase.Translation["Tooth"] + " " + RecoPart.ToothNumber
                : DentalConfig.ConfigBase.Translation["Nesting.EditReconstruction.Margin"] + " " + (Index + 1);

            /// <summary>
            /// The tooth the margin belongs to in the editor (its margin line and preparation are shown on it).
            /// </summary>
            public Tooth Tooth { get; set; }

            /// <summary>
            /// The margin line shown in the secondary scene (null while none is drawn).
            /// </summary>
            public MeshCurveObjectDotNet MeshCurveObject { get; set; }

            /// <summary>
            /// The preparation the margin lies on, shown in the secondary scene (null: none).
            /// </summary>
            public ViewerObject PreparationObject { get; set; }

            /// <summary>
            /// The insertion direction handles the axis mode shows for the margin (null outside it).
            /// </summary>
            public InsertionDirectionEditInterface m_AxisInsertionEditInterface;

            /// <summary>
            /// A preparation margin (on the occlusal side), not one of an abutment or bar surface.
            /// </summary>
            public bool IsPreparationMargin => MarginSurfaceType == SurfaceType.Occlusal;

            public Vec3 AxisInsertion
            {
                get { return RecoPart.axisInsertion; }
                set
                {
                    RecoPart.axisInsertion = value;
                    HasUserModification = true;
                }
            }

            internal ReconstructionSelectionFlags Flags =>
                (IsScrewRetained ? ReconstructionSelectionFlags.IsScrewRetained : ReconstructionSelectionFlags.None) |
                (IsPremillAbutment ? ReconstructionSelectionFlags.IsPremillAbutment : ReconstructionSelectionFlags.None);

            /// <summary>
            /// Shows the margin: its line, else its preparation.
            /// </summary>
            public void ZoomTo()
            {
                if (MeshCurveObject != null)
                    MeshCurveObject.ZoomToObject();
                else
                    PreparationObject?.ZoomToObject();
            }

            /// <summary>
            /// Takes the choice of the reconstruction selection dialog.
            /// </summary>
            public void Apply(ReconstructionType type, ReconstructionSelectionScrewHoleType screwHole, bool isPremillAbutment)
            {
                ReconstructionTypeKnown = type;
                var flags = ConvertScrewHoleTypeToReconstructionSelectionFlags(type, screwHole, isPremillAbutment);
                IsScrewRetained = flags.HasFlag(ReconstructionSelectionFlags.IsScrewRetained);
                IsPremillAbutment = flags.HasFlag(ReconstructionSelectionFlags.IsPremillAbutment);
            }
        }

        public DentalNesting.Reconstruction Reconstruction => _Reconstruction;

        /// <summary>
        /// The reconstruction's part as edited in the secondary scene.
        /// </summary>
        public ToothPart EditToothPart => SecondaryObject as ToothPart;

        /// <summary>
        /// The mode buttons give way to a sub-tool (the margin tool) while it runs.
        /// </summary>
        private void HideMenuButtons()
        {
            spButtons.Visibility = Visibility.Collapsed;
        }

        private void ShowMenuButtons()
        {
            spButtons.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The form of the reconstruction selection with the choice as flags; the type chosen, null when cancelled.
        /// </summary>
        internal ReconstructionType? ShowReconstructionSelectionMessageBox(string toothDescription, ReconstructionType? preselectedReconstructionType, out ReconstructionSelectionFlags flags)
        {
            var (type, screwHole, isPremillAbutment) = ShowReconstructionSelectionMessageBox(toothDescription, preselectedReconstructionType, null, false);
            flags = type == null ? ReconstructionSelectionFlags.None : ConvertScrewHoleTypeToReconstructionSelectionFlags(type.Value, screwHole, isPremillAbutment);
            return type;
        }

        /// <summary>
        /// The margin tool on an existing margin.
        /// </summary>
        private Task ShowEditMarginTool(EditMargin em)
        {
            return ShowEditMarginTool(em, null, null);
        }

        /// <summary>
        /// The margin tool handed over a margin: an edited margin takes its points, a new one becomes a margin of the
        /// reconstruction (of the surface type, reconstruction type and flags the tool was started with).
        /// </summary>
        private bool OnNestingPreparationMarginResult(List<Vec3> marginPoints)
        {
            if (_Reconstruction == null || marginPoints == null || marginPoints.Count < 3)
                return false;
            m_NestingPreparationMarginResultPoints = marginPoints;
            EditMargin em = m_NestingPreparationMarginEditExistingEditMargin;
            if (em == null)
            {
                var part = new DentalNesting.Reconstruction.Part
                {
                    surfaceType = m_NestingPreparationMarginSurfaceType ?? SurfaceType.Occlusal,
                    axisInsertion = m_NestingPreparationMarginBaseMarginObject?.AxisInsertion ?? Vec3.AxisZ,
                    ToothNumber = m_NestingPreparationMarginCurrentTooth?.ToothNumber ?? 0,
                    ToothPartType = ToothPartType.PreparationLine,
                };
                _Reconstruction.PartsInGlobalCS.Add(part);
                em = new EditMargin(part, EditMargins.Count) { Tooth = m_NestingPreparationMarginCurrentTooth };
                EditMargins.Add(em);
            }
            var line = new MeshCurveObjectDotNet();
            line.PointsGlobal.AddRange(marginPoints);
            em.MeshCurveObject = line;
            if (m_NestingPreparationMarginReconstructionType != null)
            {
                var flags = m_NestingPreparationMarginReconstructionSelectionFlags ?? ReconstructionSelectionFlags.None;
                em.ReconstructionTypeKnown = m_NestingPreparationMarginReconstructionType.Value;
                em.IsScrewRetained = flags.HasFlag(ReconstructionSelectionFlags.IsScrewRetained);
                em.IsPremillAbutment = flags.HasFlag(ReconstructionSelectionFlags.IsPremillAbutment);
            }
            em.HasUserModification = true;
            MayHaveMarginChanges = true;
            return true;
        }

        /// <summary>
        /// The margin tool ended (accepted or rejected): it leaves the editor, the mode buttons come back, and the next
        /// margin still to draw (a screw retained one's) is started.
        /// </summary>
        private async void NestingPreparationMarginProcessorStatusChangedEvent(object sender, DentalHelperLib.ProcessorStatusChangedEventArgs e)
        {
            if (_control is System.Windows.UIElement tool)
                controlHostGrid.Children.Remove(tool);
            await CloseCurrentControl(true);
            ShowMenuButtons();
            helpText.Visibility = Visibility.Visible;
            bool newMarginTaken = m_NestingPreparationMarginEditExistingEditMargin == null && m_NestingPreparationMarginResultPoints != null;
            m_NestingPreparationMarginResultPoints = null;
            if (newMarginTaken && m_NestingPreparationMarginBaseMarginObject != null && NextScrewRetainedMarginPendingForEdit(m_NestingPreparationMarginBaseMarginObject.Tooth) != null)
                StartToolAddNextPendingMargin();
            else
                TransitionToFinalStep();
        }

        /// <summary>
        /// An implant (abutment) goes on the preparation margin: the margin becomes screw retained and its abutment
        /// margin is drawn next.
        /// </summary>
        private async Task Nesting_EditReconstruction_AddImplant(EditMargin em)
        {
            if (em == null)
                return;
            em.IsScrewRetained = true;
            em.HasUserModification = true;
            helpTextAbutment.Visibility = Visibility.Visible;
            await StartToolAddPreparationMargin_Next(em);
        }

        /// <summary>
        /// The surface a screw retained margin's tooth still lacks (the crown insertion of a premill abutment, else the
        /// milled abutment's); null when it has it.
        /// </summary>
        private SurfaceType? NextScrewRetainedMarginPendingForEdit(Tooth tooth)
        {
            var margins = EditMargins.Where(m => ReferenceEquals(m.Tooth, tooth)).ToList();
            var screwRetained = margins.FirstOrDefault(m => m.IsScrewRetained);
            if (screwRetained == null)
                return null;
            SurfaceType required = screwRetained.IsPremillAbutment ? SurfaceType.CrownInsertion : SurfaceType.MillAbutmentPreie;
            return margins.Any(m => m.MarginSurfaceType == required) ? null : required;
        }

        /// <summary>
        /// The insertion direction set on the handles goes to the tooth's margins.
        /// </summary>
        private void ai_OnInsertionDirectionEditInterfaceModificationDone(InsertionDirectionEditInterface editInterface, Tooth tooth)
        {
            if (editInterface == null)
                return;
            Vec3 axis = editInterface.GetCurrentInsertionDirectionForTooth(tooth);
            if (axis.isNaN_Or_Infinity || axis.isZeroVector)
                return;
            foreach (var em in EditMargins.Where(m => ReferenceEquals(m.Tooth, tooth)))
                em.AxisInsertion = axis;
            UpdateMayHaveChangedAxes();
        }

        /// <summary>
        /// The scene of the secondary view the reconstruction is edited in.
        /// </summary>
        public Scene SecondaryScene => secondaryView?.SceneSecondary;

        /// <summary>
        /// The reconstruction's copy in the secondary scene.
        /// </summary>
        public ViewerObject SecondaryObject => _Reconstruction == null ? null : secondaryView?.GetSecondary(_Reconstruction);

        /// <summary>
        /// The margins as the reconstruction's parts give them.
        /// </summary>
        private void ReloadDataFromReconstruction()
        {
            EditMargins.Clear();
            if (_Reconstruction == null)
                return;
            int i = 0;
            foreach (var part in _Reconstruction.PartsInGlobalCS)
                EditMargins.Add(new EditMargin(part, i++));
        }

        private void ClearEditObjects()
        {
            EditMargins.Clear();
        }

        /// <summary>
        /// Closes the tool window of the current sub-control, if one is open.
        /// </summary>
        private void CloseCurrentControlHost()
        {
            var w = currentControlHostWindow;
            currentControlHostWindow = null;
            if (w != null && !w.IsDisposed)
                w.Close();
        }

        /// <summary>
        /// Ends the current sub-control (accepting or rejecting it); false when it refused.
        /// </summary>
        private Task<bool> CloseCurrentControl(bool accept)
        {
            if (_control == null)
                return Task.FromResult(true);
            try
            {
                _control.Dispose();
            }
            catch (Exception ex)
            {
                DentalConfig.ErrorReporting.HandleException(ex, false);
                return Task.FromResult(false);
            }
            _control = null;
            CloseCurrentControlHost();
            return Task.FromResult(true);
        }

        /// <summary>
        /// Starts again at the axis step: the insertion direction is set first.
        /// </summary>
        private void RestartMode()
        {
            Nesting_EditReconstruction_SetInsertionDirectionButton.IsChecked = true;
            buttonModeChanged(null, null);
        }

        /// <summary>
        /// The last step: nothing is edited, the user accepts.
        /// </summary>
        private void TransitionToFinalStep()
        {
            Nesting_EditReconstruction_SetNoneButton.IsChecked = true;
            bNext.Visibility = Visibility.Collapsed;
            buttonOk.Visibility = Visibility.Visible;
            buttonModeChanged(null, null);
        }

        /// <summary>
        /// A CAM drill hole margin whose type is still open is asked for (after the given margin); false when none is.
        /// </summary>
        private bool ContinueWithNextCAMDrillHoleTopOrBottom(EditMargin after, bool askUser)
        {
            var em = NextMarginAfter(after, m => !m.IsReconstructionTypeDefined && m.RecoPart.ToothPartType == ToothPartType.Holes);
            if (em == null || !askUser)
                return false;
            return AskReconstructionType(em);
        }

        /// <summary>
        /// A screw retained margin without a type is asked for (after the given margin); false when none is.
        /// </summary>
        private bool ContinueWithNextMissingImplantMargin(EditMargin after)
        {
            var em = NextMarginAfter(after, m => !m.IsReconstructionTypeDefined && m.IsScrewRetained);
            if (em == null)
                return false;
            return AskReconstructionType(em);
        }

        /// <summary>
        /// The next margin without a type is asked for; when all have one, the final step follows.
        /// </summary>
        private void ContinueWithNextStep()
        {
            if (_continueWithNextStepRunning)
                return;
            _continueWithNextStepRunning = true;
            try
            {
                var em = NextMarginAfter(null, m => !m.IsReconstructionTypeDefined);
                if (em == null || !AskReconstructionType(em))
                    TransitionToFinalStep();
                else if (EditMargins.All(m => m.IsReconstructionTypeDefined))
                    TransitionToFinalStep();
            }
            finally
            {
                _continueWithNextStepRunning = false;
            }
        }

        private EditMargin NextMarginAfter(EditMargin after, Func<EditMargin, bool> condition)
        {
            int start = after == null ? 0 : EditMargins.IndexOf(after) + 1;
            return EditMargins.Skip(start).FirstOrDefault(condition);
        }

        /// <summary>
        /// Shows the reconstruction selection for the margin; false when the user cancelled.
        /// </summary>
        private bool AskReconstructionType(EditMargin em)
        {
            var (type, screwHole, isPremillAbutment) = ShowReconstructionSelectionMessageBox(em.LineNameForDisplay,
                em.IsReconstructionTypeDefined ? em.ReconstructionTypeKnown : null, em, false);
            if (type == null)
                return false;
            em.Apply(type.Value, screwHole, isPremillAbutment);
            return true;
        }

        /// <summary>
        /// Every margin must get a type: each open one is asked for; false when the user cancelled one.
        /// </summary>
        private bool ForceInputPreparationTypes()
        {
            foreach (var em in EditMargins.Where(m => !m.IsReconstructionTypeDefined).ToList())
            {
                if (!AskReconstructionType(em))
                    return false;
            }
            ClosedDialogWithInputPreparationTypesMissing = false;
            return true;
        }

        /// <summary>
        /// Keeps the edited reconstruction: its state is stored and the nesting is told.
        /// </summary>
        private bool Accept()
        {
            if (_Reconstruction == null)
                return false;
            UpdateMayHaveChangedAxes();
            if (EditMargins.Any(m => m.HasUserModification))
                MayHaveMarginChanges = true;
            _Reconstruction.Backup_StoreData(true);
            acceptDone = true;
            OnEditReconstructionControlModifiedReconstructionEvent?.Invoke(this, _Reconstruction);
            return true;
        }

        /// <summary>
        /// Drops the edits: all steps the editor's undo information holds for the reconstruction (stored when it was
        /// opened) are undone.
        /// </summary>
        private bool Reject()
        {
            if (_Reconstruction == null)
                return true;
            _UndoRedoControlInformation?.UndoAction_AllSteps(UndoRedoControlInformation.UndoActionStoreExistingNonSavedStateMode.DoNotStore, true);
            ReloadDataFromReconstruction();
            _HasUserModificationManual = false;
            return true;
        }

        /// <summary>
        /// The help texts and buttons of the mode whose button is checked; a margin mode the user picks starts its tool.
        /// </summary>
        private void buttonModeChanged(object sender, RoutedEventArgs e)
        {
            if (Nesting_EditReconstruction_SetNoneButton == null)
                return;
            bool axisMode = Nesting_EditReconstruction_SetInsertionDirectionButton.IsChecked == true
                || Nesting_EditReconstruction_SetOcclusalDirectionButton.IsChecked == true;
            helpTextAxis.Visibility = axisMode ? Visibility.Visible : Visibility.Collapsed;
            buttonSetFromView.Visibility = axisMode ? Visibility.Visible : Visibility.Collapsed;
            buttonSetFromAxisZ.Visibility = axisMode ? Visibility.Visible : Visibility.Collapsed;
            ShowOcclusalDirections(Nesting_EditReconstruction_SetOcclusalDirectionButton.IsChecked == true, false);
            if (sender == null || in_ShowEditMarginTool)
                return;
            _HasUserModificationManual = true;
            // The margin modes start the margin tool: a new margin (the next one a screw retained margin lacks first),
            // the first margin to modify, or the abutment of the preparation margin.
            if (ReferenceEquals(sender, Nesting_EditReconstruction_AddPreparationMarginButton))
                StartToolAddNextPendingMargin();
            else if (ReferenceEquals(sender, Nesting_EditReconstruction_ModifyMarginsButton) && EditMargins.Count > 0)
                _ = ShowEditMarginTool(EditMargins[0]);
            else if (ReferenceEquals(sender, Nesting_EditReconstruction_AddImplantButton))
                AddImplantWithConfigAsync();
        }

        /// <summary>
        /// The occlusal direction help shows in the occlusal direction mode.
        /// </summary>
        private void ShowOcclusalDirections(bool show, bool forAllMargins)
        {
            helpTextAxisSeconary.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        private void buttonDefaultViewGUI_Click(object sender, RoutedEventArgs e)
        {
            SecondaryObject?.ZoomToObject();
        }

        /// <summary>
        /// The scene's context menu: back to the default view.
        /// </summary>
        private void SecondaryScene_GetContextMenuStripContent(System.Windows.Forms.ToolStripItemCollection items, ObjectPartInfo objectPartInfo)
        {
            items.Add(DentalConfig.ConfigBase.Translation["DefaultView"], null, (s, args) => buttonDefaultViewGUI_Click(null, null));
        }

        /// <summary>
        /// The reconstruction's context menu: the type of each margin can be chosen again.
        /// </summary>
        private void RecoSecondary_GetContextMenuStripContentEvent(System.Windows.Forms.ToolStripItemCollection items, ObjectPartInfo objectPartInfo)
        {
            foreach (var em in EditMargins)
            {
                var margin = em;
                items.Add(DentalConfig.ConfigBase.Translation["Nesting.ChangeConstructionType"] + " " + margin.LineNameForDisplay, null, (s, args) => AskReconstructionType(margin));
            }
        }

        /// <summary>
        /// A click beside the reconstruction ends the axis mode once the bridge axis is defined.
        /// </summary>
        private void SecondaryScene_OnMouseDownObject(ViewerMouseEventArgs args)
        {
            if (args?.ViewerObject != null && ReferenceEquals(args.ViewerObject, SecondaryObject))
                return;
            if (Nesting_EditReconstruction_SetInsertionDirectionButton.IsChecked == true && IsMainBridgeAxisDefined)
                TransitionToFinalStep();
        }

        /// <summary>
        /// A click on the reconstruction in the insertion direction mode takes the view direction as its insertion
        /// axis (looking along the axis into the reconstruction).
        /// </summary>
        private void vo_OnMouseDownObject(ViewerMouseEventArgs args)
        {
            if (Nesting_EditReconstruction_SetInsertionDirectionButton.IsChecked != true || _Reconstruction == null || SecondaryScene == null)
                return;
            Vec3 axis = -SecondaryScene.ViewDirection;
            if (axis.isNaN_Or_Infinity || axis.isZeroVector)
                return;
            foreach (var part in _Reconstruction.PartsInGlobalCS)
                part.axisInsertionForBridge = axis;
            _HasUserModificationManual = true;
            UpdateMayHaveChangedAxes();
        }

        /// <summary>
        /// While the scene's context menu is open, the help text tells how to change a margin's type.
        /// </summary>
        private void Scene_OnContextMenuShown(object sender, EventArgs e)
        {
            helpText.Content = DentalConfig.ConfigBase.Translation["Nesting.ChangeConstructionType"];
        }
    }
}
