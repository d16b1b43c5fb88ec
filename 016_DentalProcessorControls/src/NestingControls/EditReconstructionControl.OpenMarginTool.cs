/*
 * Opens the nested preparation-margin editing tool and chooses which margin it works on. Every
 * entry point leads into ShowEditMarginTool. That method picks an existing EditMargin or a surface
 * type for a new one, settles the reconstruction type, builds a one-tooth working jaw, and gives a
 * NestingPreparationMarginProcessor to a new processor control hosted in controlHostGrid. The base
 * margin, edited margin, surface type, tooth and flags are stored in m_NestingPreparationMargin*
 * fields that outlive the call; AddImplantWithConfigAsync and StartToolAddNextPendingMargin read
 * the base margin back. While _control is set, further openings are ignored, and
 * in_ShowEditMarginTool keeps StartToolAddNextPendingMargin from starting a second open meanwhile.
 */
using DentalBaseDotNet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AForge.Video.DirectShow;
using DentalData;
using DentalHelperLib;
using DentalConfig;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using System.Windows.Media.Media3D;
using Vec3 = DentalBaseDotNet.Vec3;
using System.Windows.Controls;
using System.Drawing.Drawing2D;
using DentalServices.Motorized3DScanner;

namespace DentalProcessorControls.NestingControls
{
    public partial class EditReconstructionControl : System.Windows.Controls.UserControl, System.IDisposable
    {
        /// <summary>
        /// Switches the dialog to a Next step and opens the tool for a new margin on baseMargin's
        /// tooth: CrownInsertion when the base is a premill abutment, otherwise MillAbutmentPreie.
        /// </summary>
        async private System.Threading.Tasks.Task StartToolAddPreparationMargin_Next(EditReconstructionControl.EditMargin baseMargin)
        {
            if (bNext != null)
                bNext.Visibility = Visibility.Visible;
            if (buttonOk != null)
                buttonOk.Visibility = Visibility.Hidden;

            await ShowEditMarginTool(null, baseMargin.IsPremillAbutment ? SurfaceType.CrownInsertion : SurfaceType.MillAbutmentPreie, baseMargin);
        }

        /// <summary>
        /// Opens the tool either on em, or, when em is null, on a margin of
        /// marginTypeIfNewMarginIsCreated for baseMarginObject's tooth; an existing margin of that
        /// type on the same tooth is reused instead of creating a duplicate.
        /// </summary>
        async private System.Threading.Tasks.Task ShowEditMarginTool(EditReconstructionControl.EditMargin em, DentalBaseDotNet.SurfaceType? marginTypeIfNewMarginIsCreated, EditReconstructionControl.EditMargin baseMarginObject)
        {
            // Only one tool control may be hosted; _control is assigned near the end of this
            // method.
            if (this._control != null)
                return;

            // Reset in the finally block, so every early return below also clears it.
            in_ShowEditMarginTool = true;
            try
            {
                if (this.currentControlHostWindow != null)
                    CloseCurrentControlHost();

                // If closing the current host did not succeed, nothing else is shown on top of it.
                if (this.currentControlHostWindow != null)
                    return;

                HideMenuButtons();


                // An already checked button means the mode is active, so it is restarted instead
                // of toggled.
                bool? check = Nesting_EditReconstruction_AddPreparationMarginButton.IsChecked;
                if (check == true)
                    RestartMode();
                else
                    Nesting_EditReconstruction_AddPreparationMarginButton.IsChecked = true;


                // A null or Error surface type means no margin type is known, so no existing
                // margin can be looked up.
                if ((em == null) && (baseMarginObject != null) && (this.EditMargins != null) && (marginTypeIfNewMarginIsCreated != null)
                    && (marginTypeIfNewMarginIsCreated.Value != DentalBaseDotNet.SurfaceType.Error))
                {

                    if (baseMarginObject.Tooth != null)
                    {
                        em = this.EditMargins.FirstOrDefault(
                            delegate(EditReconstructionControl.EditMargin m)
                            {
                                // Matches by Tooth instance identity, not by tooth number, plus
                                // equal surface type.
                                return object.ReferenceEquals(m.Tooth, baseMarginObject.Tooth) && m.RecoPart.surfaceType == marginTypeIfNewMarginIsCreated.Value;
                            }
                            );
                    }
                }

                this.m_NestingPreparationMarginBaseMarginObject = baseMarginObject;
                this.m_NestingPreparationMarginEditExistingEditMargin = em;


                DentalData.ReconstructionType? ret = null;
                EditReconstructionControl.ReconstructionSelectionFlags flags = ReconstructionSelectionFlags.None;

                // The reconstruction type comes from the edited margin first, then the base
                // margin, and only if neither defines one is the user asked.
                if ((em != null) && em.IsReconstructionTypeDefined)
                {
                    ret = em.RecoPart.recoType;
                    flags = em.Flags;
                }
                else if ((baseMarginObject != null) && baseMarginObject.IsReconstructionTypeDefined)
                {
                    ret = baseMarginObject.RecoPart.recoType;
                    flags = baseMarginObject.Flags;
                }
                else
                    ret = this.ShowReconstructionSelectionMessageBox(null, null, out flags);


                // A cancelled or None selection aborts here, after the menu buttons were already
                // hidden and the mode button checked.
                if ((ret == null) || (ret == DentalData.ReconstructionType.None))
                    return;

                if (ret == DentalData.ReconstructionType.TemporaryCrown)
                {

                    // Example: a temporary crown started from StartToolAddNextPendingMargin passes
                    // Occlusal and ends up with CrownInsertion.
                    if ((marginTypeIfNewMarginIsCreated == null) ||
                        (marginTypeIfNewMarginIsCreated == SurfaceType.Occlusal)
                        )
                    {
                        marginTypeIfNewMarginIsCreated = SurfaceType.CrownInsertion;
                    }
                }

                this.m_NestingPreparationMarginReconstructionType = ret.Value;
                
                DentalData.Tooth currentToothToAddPreperationOnOrLinvest = null;

                DentalBaseDotNet.SurfaceType? device = marginTypeIfNewMarginIsCreated;

                // Overrides the requested type; an existing em below overrides it again.
                if (ret == DentalData.ReconstructionType.LinvestSplintType2)
                {
                    device = SurfaceType.LinvestSplintType2;
                }

                if (em != null)
                {
                    // Editing an existing preparation margin always runs as Occlusal, whatever
                    // surface type the margin holds.
                    device = em.IsPreparationMargin ?  SurfaceType.Occlusal : em.RecoPart.surfaceType;
                    currentToothToAddPreperationOnOrLinvest = em.Tooth;
                }
                else if (baseMarginObject != null)
                {
                    currentToothToAddPreperationOnOrLinvest = baseMarginObject.Tooth;
                }

                // Working copy: a tooth numbered 0 holding EditToothPart, marked as
                // EditPreparationMargin, inside a new jaw.
                Jaw j = new Jaw(this.Dispatcher);
                Tooth tresult = new Tooth(0);
                tresult.AddPart(this.EditToothPart);
                tresult.ReconstructionType = DentalData.ReconstructionType.EditPreparationMargin;
                j.AddTooth(tresult);

                // Clears the result of any earlier run before the new processor can report one.
                this.m_NestingPreparationMarginResultPoints = null;
                this.m_NestingPreparationMarginSurfaceType = device;
                this.m_NestingPreparationMarginCurrentTooth = currentToothToAddPreperationOnOrLinvest;
                this.m_NestingPreparationMarginReconstructionSelectionFlags = flags;

                EditReconstructionControl.NestingPreparationMarginProcessor processor = new EditReconstructionControl.NestingPreparationMarginProcessor(currentToothToAddPreperationOnOrLinvest, device);

                // we use the existing preparation margin object and extract its points
                if (em != null)
                {
                    if (em.MeshCurveObject != null)
                    {
                        em.MeshCurveObject.Visible = false;

                        // The processor edits a copy; the original curve is only hidden, so it
                        // stays untouched until a result is applied.
                        processor.m_PreparationMargin = em.MeshCurveObject.CreateCopyOfPreparationMargin();

                        if (processor.m_PreparationMargin != null)
                        {
                            processor.m_PreparationMargin.RenderMaterial = em.MeshCurveObject.RenderMaterial;
                            processor.m_PreparationMargin.Lighting = em.MeshCurveObject.Lighting;
                            processor.m_PreparationMargin.LineThickness = em.MeshCurveObject.LineThickness;

                        }
                    }

                    // The preparation object is hidden too, so only the editable copy is visible.
                    if (em.PreparationObject != null)
                    {
                        em.PreparationObject.Visible = false;
                    }

                }

                Vec3 preparationMarginAxis = DentalBaseDotNet.Vec3.Zero;
                if (em != null)
                    preparationMarginAxis = em.AxisInsertion;
                else if (baseMarginObject != null)
                    preparationMarginAxis = baseMarginObject.AxisInsertion;

                // Falls back to +Z when the inherited axis is unusable, e.g. an em whose
                // AxisInsertion is (0,0,0).
                if ((preparationMarginAxis.isNaN_Or_Infinity) || (preparationMarginAxis.isZeroVector))
                    preparationMarginAxis = DentalBaseDotNet.Vec3.AxisZ;

                // The same axis is also written onto the jaw scan data and the highest-level tooth
                // part below, so every consumer sees one consistent axis.
                processor.m_PreparationMarginAxis = preparationMarginAxis;

                // just a little hack which is actually not necessary
                if (tresult.GetPartByType(DentalData.ToothPartTypeCollection.ScanDataOfJaw) != null)
                {
                    tresult.SetAxisOcclusalOfJawScanData(preparationMarginAxis, true);
                }

                // now we need a hack since the current processor itself does not have the knowledge of the preparation margin axis
                DentalData.ToothPart tp = tresult.PartOfHighestLevel;
                if (tp != null)
                {
                    tp.AxisOcclusal = preparationMarginAxis;
                }


                // The processor works only on the single working tooth, not on the real jaw.
                processor.Teeth = new List<DentalData.Tooth>(new DentalData.Tooth[] { tresult });

                // Results come back through OnNestingPreparationMarginResult.
                processor.NestingPreparationMarginResultHandler = new NestingPreparationMarginResultHandlerDelegate(this.OnNestingPreparationMarginResult);
                processor.CurrentTooth = tresult;


                NestingPreparationMarginProcessorControl control = new NestingPreparationMarginProcessorControl();
                control.Processor = processor;
                // The description text is looked up by the processor's full type name with
                // ".DescriptionText" appended.
                control.BusyControl = new ControlDescriptionPage((processor).GetType().ToString() +
                        ".DescriptionText");
                // The processor's lifetime is tied to the control, so removing the control
                // disposes it.
                control.AutoDisposeProcessorOnControlDispose = true;


                control.OnStatusChanged += new IProcessorControl.StatusChangedEventHandler(NestingPreparationMarginProcessorStatusChangedEvent);


                // The hourglass is shown only while the processor is attached and is disposed even
                // if attaching throws.
                DentalBaseDotNet.HourGlassHolder hgh = new DentalBaseDotNet.HourGlassHolder();
                try
                {
                    // we use the same control for reattaching the processor that already exists
                    // although the control is new we need to tell the control HIS PROCESSOR !
                    await control.ReattachExistingProcessorAsync((DentalHelperLib.IProcessor)processor);
                }
                finally
                {
                    if (hgh != null)
                    {
                        hgh.Dispose();
                    }
                }

                // From here on, later calls return at the first check until _control is cleared
                // again.
                this._control = control;

                this.controlHostGrid.Children.Add(control);


                helpText.Visibility = Visibility.Hidden;
                helpTextAbutment.Visibility = Visibility.Hidden;

                
            }
            finally
            {
                in_ShowEditMarginTool = false;
            }


        }

        /// <summary>
        /// Starts adding an implant only when exactly one preparation margin can be chosen; with
        /// none or several ambiguous ones it does nothing.
        /// </summary>
        async public void AddImplantWithConfigAsync()
        {
            if (EditMargins == null)
                return;
            if (EditMargins.Count == 0)
                return;

            List<EditMargin> preparationMarginList = EditMargins.Where(em => em.IsPreparationMargin).ToList();

            // Several preparation margins are narrowed to the base margin of the last tool run, if
            // it is one of them.
            if (preparationMarginList.Count > 1)
            {
                if ((this.m_NestingPreparationMarginBaseMarginObject != null) && preparationMarginList.Contains(this.m_NestingPreparationMarginBaseMarginObject))
                {
                    if (this.m_NestingPreparationMarginBaseMarginObject.IsPreparationMargin)
                    {
                        preparationMarginList.Clear();
                        preparationMarginList.Add(m_NestingPreparationMarginBaseMarginObject);
                    }
                }
            }


            // Example: margins A and B both preparation margins with base B gives a list [B], so B
            // gets the implant; with no base it stays at 2 and nothing happens.
            if (preparationMarginList.Count == 1)
            {
                HideMenuButtons();

                await Nesting_EditReconstruction_AddImplant(preparationMarginList[0]);
            }


        }

        /// <summary>
        /// Reopens the tool on an existing margin, with no new surface type and no base margin.
        /// </summary>
        async private System.Threading.Tasks.Task StartToolAddPreparationMargin_Next_Status(EditReconstructionControl.EditMargin em)
        {
            await ShowEditMarginTool(em, null, null);
        }

        /// <summary>
        /// Opens the next screw-retained margin still pending for edit, or a new Occlusal margin
        /// when none is pending.
        /// </summary>
        async private void StartToolAddNextPendingMargin()
        {
            // Skips a call made while a tool is still being opened.
            if (in_ShowEditMarginTool)
                return;

            if (this.EditMargins != null)
            {
                // Works on a copy, so reordering does not change EditMargins.
                List<EditReconstructionControl.EditMargin> margins = new List<EditReconstructionControl.EditMargin>(this.EditMargins);

                if (this.m_NestingPreparationMarginBaseMarginObject != null)
                {
                    int index = margins.IndexOf(this.m_NestingPreparationMarginBaseMarginObject);
                    // Swaps the base margin to the front so its tooth is checked first; example
                    // [A,B,C] with base C becomes [C,B,A]. Index 0 needs no swap and -1 (not
                    // found) leaves the order as is.
                    if (index > 0)
                    {
                        EditReconstructionControl.EditMargin first = margins[0];
                        margins[0] = this.m_NestingPreparationMarginBaseMarginObject;
                        margins[index] = first;
                    }
                }

                foreach (EditReconstructionControl.EditMargin margin in margins)
                {
                    if (!margin.IsScrewRetained)
                        continue;

                    // A null result means that tooth has no pending surface type, so the next
                    // margin is tried.
                    DentalBaseDotNet.SurfaceType? pendingSurfaceType = this.NextScrewRetainedMarginPendingForEdit(margin.Tooth);
                    if (pendingSurfaceType == null)
                        continue;

                    margin.ZoomTo();
                    // Only the first pending margin found is opened; the return skips the Occlusal
                    // fallback.
                    await ShowEditMarginTool(null, pendingSurfaceType.Value, margin);
                    return;
                }
            }

            // With no pending screw-retained margin, the tool starts a new Occlusal margin without
            // base, so the reconstruction type is asked from the user.
            await ShowEditMarginTool(null, SurfaceType.Occlusal, null);
        }
    }
}
