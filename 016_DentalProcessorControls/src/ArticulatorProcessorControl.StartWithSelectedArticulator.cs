/*
 * Switches the articulator simulation to the folder named by SelectedArtiFolderName. It saves the
 * running articulator's settings and ends it, loads the new folder's articulator parameters,
 * rebuilds the show-meshes checkbox and the insert combo boxes from them, pushes the parts to
 * m_processor and starts it. It can stop early for a reset-only request, a jaw correction or
 * failed intersection removal. Otherwise it registers condylar heads, initializes the processor
 * and resolves any gap or intrusion between the jaws, asking the user unless auto, invisible or
 * re-auto modes decide. isInitialized becomes true only if every step passes, and nested finally
 * blocks reset the view and release the running marker on every exit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.SmileDesign.Utils;
using DentalProcessors;
using DentalProcessors.Models.Interface.Articulator;
using DentalProcessors.ViewModels.Interface.Articulator;

namespace DentalProcessorControls;

/// <summary>
/// Interaction logic for ArticulatorProcessorControl.xam
/// </summary>
public partial class ArticulatorProcessorControl :
    IProcessorControl,
    ISelfTest,
    IAcceptedOrRejected,
    IArticulatorProcessorControl
{
    #region private methods

    /// <summary>
    /// An explicit in_OnlyResetArticulatorToDefaultStateWithoutStartingIt wins. When it is null,
    /// reset-only mode is chosen just when sender is CorrectJawsButton. restoreLastSetArtiSettings
    /// is passed through to ConfigureArticulatorParam. The method returns quietly when no processor
    /// is attached.
    /// </summary>
    private async Task StartArticulatorWithSelectedArticulatorAsync(
        bool? in_OnlyResetArticulatorToDefaultStateWithoutStartingIt = null,
        object sender = null,
        bool restoreLastSetArtiSettings = false)
    {
        if (m_processor == null)
            return;
        // The running marker is created before any work and released in the outermost finally, so
        // early returns and exceptions also clear it.
        AsyncAwaitHelper.TemporarySetRunning motherTemporarySetRunning = AsyncAwaitHelper.CreateTemporarySetRunning();

        try
        {
            try
            {
                try
                {
                    // isInitialized is cleared first and set true only at the very end, so every
                    // early return and every caught exception leaves the control marked
                    // uninitialized.
                    isInitialized = false;
                    // With no folder selected there is nothing to start. Accept is disabled and
                    // the method returns, though both finally blocks still run.
                    if (string.IsNullOrWhiteSpace(SelectedArtiFolderName))
                    {
                        AcceptEnabled = false;
                        return;
                    }

                    string artiLibPath;
                    // Example: called with null from the CorrectJawsButton click gives true;
                    // called with false from that same button gives false.
                    bool onlyResetArticulatorToDefaultState =
                        in_OnlyResetArticulatorToDefaultStateWithoutStartingIt.GetValueOrDefault(
                            ReferenceEquals(sender, CorrectJawsButton));
                    // The hourglass is shown only in visible mode. Disposing it at the end of the
                    // using block restores the cursor on return or throw as well.
                    using (HourGlassHolder hourGlassHolder = new HourGlassHolder(!m_processor.InvisibleMode))
                    {
                        string currentArticulatorName;
                        currentArticulatorName = currentArticulatorName = m_processor.GetCurrentArticulatorName();
                        // Run stays disabled until the first Initialize succeeds further down.
                        RunButton.IsEnabled = false;
                        // string.Equals is ordinal and case-sensitive, so folder "Arti" and
                        // running "arti" count as different articulators. An empty running name
                        // never matches.
                        bool sameArticulatorSelected =
                            !string.IsNullOrWhiteSpace(currentArticulatorName) &&
                            string.Equals(SelectedArtiFolderName, currentArticulatorName);
                        // In re-auto mode the name recorded in the jaw's articulator results must
                        // equal the selection. A mismatch throws ToothProcessorException, which
                        // the catch below turns into message boxes plus a processor reset. The
                        // replaced name is also what gets saved next, while
                        // sameArticulatorSelected keeps the value computed above.
                        if (m_processor.IsReAutoarticulatorMode)
                        {
                            currentArticulatorName = currentArticulatorName = GetJaw().ArticulatorResults_ArticulatorName;
                            bool haveToSameCurrentArticulatorName =
                                !string.IsNullOrWhiteSpace(currentArticulatorName) &&
                                string.Equals(SelectedArtiFolderName, currentArticulatorName);
                            if (!haveToSameCurrentArticulatorName)
                                throw new ToothProcessorException("why is IsReAutoarticulatorMode true but sameArticulatorSelected is false. This should not happen");
                        }

                        // Settings are saved under the outgoing articulator's name before it is
                        // ended. This runs only when an articulator is loaded and its name is
                        // known.
                        if (!string.IsNullOrWhiteSpace(SelectedArtiFolderName) && m_processor.IsArticulatorLoaded &&
                            !string.IsNullOrWhiteSpace(currentArticulatorName))
                        {
                            SaveSettings2exoAS(currentArticulatorName);
                        }

                        // The parameter folder is LibDir/articulator/<selected folder>. It is read
                        // by LoadArticulatorParameters and by the plane visualization below.
                        artiLibPath = Path.Combine(ApplicationSettings.LibDir, "articulator", SelectedArtiFolderName);
                        try
                        {
                            // Ending the old articulator runs through asyncHelper. A user break
                            // propagates unchanged, while any other failure is reported and the
                            // previous articulator is reselected.
                            await asyncHelper.callFuncAsync(() =>
                                {
                                    m_processor.EndArticulator(sameArticulatorSelected);
                                }
                            );
                        }
                        catch (UserBreakException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            ErrorReporting.HandleException(new Exception("Error Loading Articulator: " + SelectedArtiFolderName,
                                    ex),
                                true);
                            // The reselect is queued with BeginInvoke rather than called directly,
                            // so it runs after this method has unwound its finally blocks.
                            Dispatcher.BeginInvoke(() =>
                            {
                                tryToSelectPreviouslyStartedArticulator();
                            });
                            return;
                        }

                        // Loading fills ArticulatorParameters. A null result means the folder's
                        // articulatorparameters.xml could not be read, and the generic exception
                        // is rewrapped by the outer catch with the start-failed text.
                        LoadArticulatorParameters(artiLibPath);
                        ArticulatorSettings artiSettings = ArticulatorParameters.getArticulatorSettings();

                        if (artiSettings == null)
                            throw new Exception("loading articulatorparameters.xml failed");

                        // A new plane visualization storage object is built from the scene, the
                        // loaded settings and the folder, then swapped into the scene in place of
                        // the old one.
                        ViewerObject newArticulatorPlaneVisualizationSettingsStorageObject = null;
                        if (artiSettings != null)
                            newArticulatorPlaneVisualizationSettingsStorageObject = ArticulatorProcessor.CreateArticulatorPlaneVisualizationSettingsStorageObject(
                                GetScene(),
                                artiSettings.ArticulationPlaneVisualization,
                                artiLibPath);

                        ArticulatorProcessor.SetNewAndRemoveOldArticulatorPlaneVisualizationSettingsStorageObject(
                            GetScene(),
                            newArticulatorPlaneVisualizationSettingsStorageObject);

                        // This second EndArticulator call runs directly on the calling thread, not
                        // through asyncHelper.
                        m_processor.EndArticulator(sameArticulatorSelected);

                        checkBoxShowArticulator.Visibility = artiSettings.ShowArticulatorMeshes
                            ? Visibility.Visible
                            : Visibility.Collapsed;

                        // initialize buttons for showing/hiding meshes, if there is only one setting for it in the articulatorparameters (1 or 0), then show no such button at all
                        checkBoxShowArticulator.Checked -= (checkBoxShowArticulator_CheckedUnchecked);
                        // Both handlers are detached so that setting IsChecked below does not fire
                        // checkBoxShowArticulator_CheckedUnchecked. Removing before adding also
                        // keeps exactly one subscription per event across repeated starts.
                        checkBoxShowArticulator.Unchecked -= (checkBoxShowArticulator_CheckedUnchecked);

                        // A newly chosen articulator takes its mesh visibility from the file.
                        // Reselecting the same one keeps the user's checkbox state and writes it
                        // back into the settings.
                        if (!sameArticulatorSelected)
                        {
                            checkBoxShowArticulator.IsChecked = artiSettings.ShowArticulatorMeshes;
                            // When the checkbox is collapsed, the file value already in the
                            // settings is left as is. A null IsChecked from a three-state box is
                            // never cast.
                            if (checkBoxShowArticulator.Visibility == Visibility.Visible && checkBoxShowArticulator.IsChecked != null)
                                // ReSharper disable once PossibleInvalidOperationException
                                artiSettings.ShowArticulatorMeshes = (bool)checkBoxShowArticulator.IsChecked;
                        }
                        else
                        {
                            if (checkBoxShowArticulator.IsChecked != null)
                                // ReSharper disable once PossibleInvalidOperationException
                                artiSettings.ShowArticulatorMeshes = (bool)checkBoxShowArticulator.IsChecked;
                        }

                        checkBoxShowArticulator.Checked += (checkBoxShowArticulator_CheckedUnchecked);
                        checkBoxShowArticulator.Unchecked += (checkBoxShowArticulator_CheckedUnchecked);

                        // The parameters are configured first, then the GUI and info box are
                        // refreshed from them, and only then are settings and parts handed to the
                        // processor, so the processor sees the configured values.
                        ConfigureArticulatorParam(artiSettings, SelectedArtiFolderName, restoreLastSetArtiSettings);
                        UpdateGuiFromParam(artiSettings);
                        UpdateInfoBoxTextAfterUpdatingGuiFromParam();

                        m_processor.setSettings(artiSettings);
                        m_processor.setIncisalneedle(artiSettings.ArticulatorMainParts.Incisalneedle);
                        m_processor.setFrontplate(artiSettings.ArticulatorMainParts.Frontplate);
                        m_processor.setFrontplateStatic(artiSettings.ArticulatorMainParts.FrontplateStatic);
                        m_processor.setFrontplateLeft(artiSettings.ArticulatorMainParts.FrontplateLeft);
                        m_processor.setFrontplateRight(artiSettings.ArticulatorMainParts.FrontplateRight);
                        m_processor.setDecorations(artiSettings.ArticulatorDecorations);

                        // Both Bennett combos are rebuilt from scratch, with one item per mesh
                        // placed by the mesh's side. A mesh on neither side is registered with the
                        // processor but gets no item.
                        BennettInsertLeftCombobox.Items.Clear();
                        BennettInsertRightCombobox.Items.Clear();

                        List<string> colorValues = new List<string>();
                        foreach (ArticulatorMesh mesh in artiSettings.ArticulatorMainParts.BennettInserts)
                        {
                            m_processor.setBennettInsert(mesh);

                            // A mesh without an Id is shown under the translated "NoID" key but
                            // adds nothing to the colour list. Example: ids red(left), red(right),
                            // blue(left) and null(right) give colorValues [red, blue], a left
                            // combo of red and blue, and a right combo of red and NoID.
                            string id = "NoID";
                            if (mesh.Id != null)
                            {
                                if (!colorValues.Contains(mesh.Id)) colorValues.Add(mesh.Id);
                                id = mesh.Id;
                            }

                            ArticulatorSides artSide = mesh.Side;

                            string name = id;
                            name = ConfigBase.Translation[id];

                            ComboBoxItem cbitem = new ComboBoxItem();
                            cbitem.Tag = id;
                            cbitem.Content = name;
                            // An item whose id equals the stored current colour for its side
                            // becomes the selection. With duplicate ids on one side, the last
                            // matching item wins.
                            if (artSide == ArticulatorSides.left)
                            {
                                BennettInsertLeftCombobox.Items.Add(cbitem);
                                if (artiSettings.CurrentBennettInsertColorLeft == id) BennettInsertLeftCombobox.SelectedItem = cbitem;
                            }

                            if (artSide == ArticulatorSides.right)
                            {
                                BennettInsertRightCombobox.Items.Add(cbitem);
                                if (artiSettings.CurrentBennettInsertColorRight == id) BennettInsertRightCombobox.SelectedItem = cbitem;
                            }
                        }

                        // The distinct ids, in first-seen order, are copied into a fresh array on
                        // the processor, replacing the previous articulator's list.
                        m_processor.bennettcolorvalues = new string[colorValues.Count];
                        colorValues.CopyTo(m_processor.bennettcolorvalues);

                        // If no stored colour matched, each side falls back to its first item.
                        if (BennettInsertRightCombobox.SelectedIndex < 0) BennettInsertRightCombobox.SelectedIndex = 0;

                        if (BennettInsertLeftCombobox.SelectedIndex < 0) BennettInsertLeftCombobox.SelectedIndex = 0;

                        // The condylar inserts are handled the same way as the Bennett inserts:
                        // the combos are rebuilt, the meshes registered, and distinct ids
                        // collected into condylarcolorvalues.
                        CondylarInsertLeftCombobox.Items.Clear();
                        CondylarInsertRightCombobox.Items.Clear();

                        List<string> colorValues2 = new List<string>();
                        foreach (ArticulatorMesh mesh in artiSettings.ArticulatorMainParts.CondylarInserts)
                        {
                            m_processor.setCondylarInsert(mesh);

                            string id = "NoID";
                            if (mesh.Id != null)
                            {
                                if (!colorValues2.Contains(mesh.Id)) colorValues2.Add(mesh.Id);
                                id = mesh.Id;
                            }

                            ArticulatorSides artSide = mesh.Side;

                            string name = id;
                            name = ConfigBase.Translation[id];

                            ComboBoxItem cbitem = new ComboBoxItem();
                            cbitem.Tag = id;
                            cbitem.Content = name;
                            if (artSide == ArticulatorSides.left)
                            {
                                CondylarInsertLeftCombobox.Items.Add(cbitem);
                                if (artiSettings.CurrentCondylarInsertColorLeft == id)
                                    CondylarInsertLeftCombobox.SelectedItem = cbitem;
                            }

                            if (artSide == ArticulatorSides.right)
                            {
                                CondylarInsertRightCombobox.Items.Add(cbitem);
                                if (artiSettings.CurrentCondylarInsertColorRight == id)
                                    CondylarInsertRightCombobox.SelectedItem = cbitem;
                            }
                        }

                        m_processor.condylarcolorvalues = new string[colorValues2.Count];
                        colorValues2.CopyTo(m_processor.condylarcolorvalues);

                        // If no stored condylar colour matched, each side falls back to its first
                        // item.
                        if (CondylarInsertRightCombobox.SelectedIndex < 0) CondylarInsertRightCombobox.SelectedIndex = 0;

                        if (CondylarInsertLeftCombobox.SelectedIndex < 0) CondylarInsertLeftCombobox.SelectedIndex = 0;

                        // Any open smile design secondary view is closed before the articulator
                        // starts.
                        SmileDesignUtils.CloseSmileDesignSecondaryViewIfOpenAndSpawnArticulatorNotification();

                        // Scene drawing is suppressed while the articulator starts, so partial
                        // states are not rendered. In invisible mode the using gets null, which C#
                        // accepts and simply does not dispose.
                        using (var _ = m_processor.InvisibleMode ? null : GetScene().GetSuppressDrawLock())
                        {
                            await asyncHelper.callFuncAsync(() =>
                                {
                                    m_processor.StartArticulator(SelectedArtiFolderName);
                                }
                            );
                        }

                        SetIgnoreModelAttachmentsInSimulation();

                        // A reset-only request stops once the articulator is started in its
                        // default state, skipping jaw checks, registration and initialization.
                        if (onlyResetArticulatorToDefaultState)
                        {
                            isInitialized = false;
                            return;
                        }

                        // When a jaw correction is shown automatically, the start is left
                        // uninitialized.
                        if (await AutoShowCorrectJawsIfRequired())
                        {
                            isInitialized = false;
                            return;
                        }

                        bool? removeIntersectionsFromJaws_Result = await RemoveIntersectionsFromJaws();
                        // The lifted ! keeps null as null, and ?? false then turns it into false.
                        // So only an explicit false result stops here, while true or null carry
                        // on.
                        if (!removeIntersectionsFromJaws_Result ?? false)
                        {
                            isInitialized = false;
                            return;
                        }

                        // Registration needs both condylar guide centres to be finite and at
                        // distinct points. Coincident centres would not define the axis between
                        // them.
                        if (!artiSettings.CondylarGuideCenterLeft.isNaN_Or_Infinity &&
                            !artiSettings.CondylarGuideCenterRight.isNaN_Or_Infinity &&
                            artiSettings.CondylarGuideCenterLeft.distanceTo(artiSettings.CondylarGuideCenterRight) > 0)
                        {
                            Vec3 from = artiSettings.CondylarGuideCenterLeft;
                            Vec3 to = artiSettings.CondylarGuideCenterRight;
                            Matrix4 matrix = Matrix4.Zero;
                            double sse =
                                m_processor.RegisterCondylarHeadsWithFixedZAxis(from, to, ref matrix);

                            // An error of float.MaxValue or more is treated as a failed
                            // registration.
                            if (sse < float.MaxValue)
                            {
                                // Multiplying the origin by the matrix yields its translation
                                // part. Each component of da is the dot product of a transformed
                                // axis with itself before transformation, so 1,1,1 means no
                                // rotation.
                                Vec3 trans = matrix * Vec3.Zero;
                                Vec3 da = new Vec3(
                                    matrix.MultDirMatrix(Vec3.AxisX).Dot(Vec3.AxisX),
                                    matrix.MultDirMatrix(Vec3.AxisY).Dot(Vec3.AxisY),
                                    matrix.MultDirMatrix(Vec3.AxisZ).Dot(Vec3.AxisZ)
                                );

                                // On Yes, only the translation is undone on every part of the
                                // first applicable tooth's jaw, and any rotation in the matrix is
                                // left alone. The scene is then redrawn immediately.
                                if (MessageBoxResult.Yes == SolverenMessageBox.Show("RegisterCondylarHeadsWithFixedZAxis : trans=" +
                                                                               trans + " da=" + da + " error:" + sse,
                                        "Apply Inverse to mesh?", MessageBoxButton.YesNo))
                                {
                                    //process the teeth and gums separately, since the articulator data must me modified as well
                                    foreach (var part in this.m_processor.ApplicableTeeth[0].Jaw.AllParts)
                                        part.MatrixToWorld =
                                            part.MatrixToWorld * Matrix4.Translation(-trans);

                                    GetScene().EnforceDrawNow();
                                }
                            }
                            else
                            {
                                SolverenMessageBox.Show("Error RegisterCondylarHeadsWithFixedZAxis");
                            }
                        }

                        // The upper or lower jaw list item is selected for this jaw and scene, and
                        // the processor is told whether the lower jaw is the one that moves.
                        SelectUpperOrLowerJaw(GetJaw(), GetScene(), lbItemMoveUpperJaw, lbItemMoveLowerJaw);
                        m_processor.setMoveLowerJaw(lbItemMoveLowerJaw.IsSelected);

                        // The first Initialize runs through asyncHelper. A false result disables
                        // Run and throws the translated failure, which the outer catch reports and
                        // wraps with the start-failed text.
                        AcceptEnabled = false;
                        if (!await asyncHelper.callFuncAsync(() => { return m_processor.Initialize(); }))
                        {
                            RunButton.IsEnabled = false;
                            throw new Exception(ConfigBase.Translation["Articulator.ErrorMessageInitializeFailed"]);
                        }

                        // The initialized name is recorded only after Initialize succeeds.
                        m_InitializedArticulatorName = SelectedArtiFolderName;
                        RunButton.IsEnabled = true;

                        // JawGap is the distance between the jaws after initialization: positive
                        // is an open gap and negative an intrusion. The block chooses how to
                        // resolve it and then initializes again.
                        if (m_processor.JawGap != 0 ||
                            m_processor.JawGap < ApplicationSettings
                                .ArticulatorResolveIntersectionsByMovingOtherJawPersistently_EnforceGap)
                        {
                            string message = string.Empty;

                            double threshold =
                                Math.Max(
                                    ApplicationSettings
                                        .ArticulatorRemoveIntersectionsFromJawsIgnoreFailedProblemsValue,
                                    ApplicationSettings.ThresholdDistanceBetweenJaws);
                            if (m_processor.AutoArticulatorMode)
                                threshold = Math.Max(
                                    ApplicationSettings
                                        .ArticulatorRemoveIntersectionsFromJawsIgnoreFailedProblemsValueAutoArticulatorMode,
                                    threshold);

                            // From here threshold equals the EnforceGap setting. Example with
                            // EnforceGap 0.05: JawGap 0.2 takes the gap branch, -0.1 the intrusion
                            // branch, and -0.02 the last branch.
                            threshold =
                                ApplicationSettings
                                    .ArticulatorResolveIntersectionsByMovingOtherJawPersistently_EnforceGap;

                            bool translateAfterInit = false;
                            if (m_processor.JawGap > ApplicationSettings
                                    .ArticulatorResolveIntersectionsByMovingOtherJawPersistently_EnforceGap)
                            {
                                message = ConfigBase.Translation["Articulator.RemoveGapBetweenTeethMessage"];

                                // A single-arch denture case keeps its gap without asking when the
                                // matching setting is on.
                                bool dontRemoveGap =
                                    ApplicationSettings
                                        .SingleArchDentureArticulatorAlwaysDontRemoveGapBetweenTeeth &&
                                    GetJaw() != null &&
                                    GetJaw()
                                        .IsSingleArchDentureCase;

                                // Auto mode or dontRemoveGap force result 0, which keeps the gap.
                                // Only a dialog result of 1 turns gap removal by translation on.
                                switch (m_processor.AutoArticulatorMode || dontRemoveGap
                                            ? 0
                                            : MultiMessageBox.Show(message +
                                                                   Environment.NewLine + Environment.NewLine +
                                                                   ConfigBase.Translation["Articulator.GapDistance"] +
                                                                   Math.Round(m_processor.JawGap, 3) + "mm.",
                                                                   new[]
                                                                   {
                                                                       "Articulator.DontRemoveGap",
                                                                       "Articulator.RemoveGap"
                                                                   }))
                                {
                                    case 1:
                                        m_processor.setRemoveGapBetweenTeethWithTranslation(true);
                                        break;
                                    default:
                                        m_processor.setRemoveGapBetweenTeethWithTranslation(false);
                                        break;
                                }
                            }
                            else if (m_processor.JawGap < -threshold)
                            {
                                message = ConfigBase.Translation["Articulator.RemoveIntersectionBetweenTeethMessage"];
                                string title = ConfigBase.Translation["Articulator.RemoveIntersectionBetweenTeethMessageTitle"];
                                int? messageBoxResult;
                                // For a jaw with any mobile removable total prosthesis tooth, the
                                // configured TotalProsthesisAutoResolveArticulatorIntersections
                                // value replaces the dialog. Other jaws get null and are asked.
                                if (GetJaw() == null ||
                                    !GetJaw().Teeth.Any(t =>
                                        t.ReconstructionType == ReconstructionType.MobileRemovableTotalProsthesis))
                                {
                                    messageBoxResult = null;
                                }
                                else
                                {
                                    messageBoxResult = ApplicationSettings
                                        .TotalProsthesisAutoResolveArticulatorIntersections;
                                }

                                // Dialog results map to the option list in order. Case 0 turns
                                // translation on, case 2 aborts, and any other value keeps the
                                // jaws as they are without translation.
                                int decide = m_processor.AutoArticulatorMode
                                    ? 0
                                    : messageBoxResult != null
                                        // ReSharper disable once PossibleInvalidOperationException
                                        ? (int)messageBoxResult
                                        : MultiMessageBox.Show(message + Environment.NewLine +
                                                               ConfigBase.Translation["Articulator.IntrusionDistance"] + ": " +
                                                               Math.Round(-m_processor.JawGap, 3) + "mm.",
                                            new[]
                                            {
                                                "ArticulationIntrusionMoveJawsApart",
                                                "ArticulationIntrusionOpenArticulator",
                                                "CancelArticulationIntrusionActions"
                                            });

                                // m_processor.AutoArticulatorMode -> always Apply Intrusion translation
                                // no multimessagebox is shown, means messageBoxResult is null and AutoArticulatorMode is true
                                if (m_processor.InvisibleMode && !m_processor.IsReAutoarticulatorMode) decide = 2;

                                // generate a reautoart... - RestartReAutoArticulator still needs the intrusion translation
                                if (m_processor.IsReAutoarticulatorMode) decide = 1;

                                switch (decide)
                                {
                                    case 2:
                                        // Aborting leaves Run disabled and the control
                                        // uninitialized, so nothing is simulated with intersecting
                                        // jaws.
                                        RunButton.IsEnabled = false;
                                        isInitialized = false;
                                        return;
                                    case 0:
                                        m_processor.setRemoveGapBetweenTeethWithTranslation(true);
                                        break;
                                    default:
                                        m_processor.setRemoveGapBetweenTeethWithTranslation(false);
                                        break;
                                }
                            }
                            else
                            {
                                // A small remaining gap or intrusion is either translated away
                                // using m_RemoveIntersectionsBetweenJawScanData_Result, which is
                                // then noted in translateAfterInit, or handed to gap removal by
                                // translation.
                                if (ApplicationSettings
                                        .ArticulatorRemoveIntersectionsFromJawsIgnoreFailedProblems_ResolveByMovingOtherJawPersistently)
                                {
                                    m_processor.TranslateToRemoveRemainingIntersectionsBeforeSimulation(
                                        m_RemoveIntersectionsBetweenJawScanData_Result);
                                    translateAfterInit = true;
                                }
                                else
                                    m_processor.setRemoveGapBetweenTeethWithTranslation(true);
                            }

                            // The second Initialize runs synchronously so the chosen gap option
                            // takes effect. Failure disables Run and throws like the first call.
                            if (!m_processor.Initialize())
                            {
                                RunButton.IsEnabled = false;
                                throw new Exception(ConfigBase.Translation["Articulator.ErrorMessageInitializeFailed"]);
                            }

                            // In invisible mode, a jaw still intersecting after the persistent
                            // translation ends the start uninitialized.
                            if (m_processor.JawGap < 0 && translateAfterInit &&
                                m_processor.InvisibleMode) // silent and actually translated
                            {
                                RunButton.IsEnabled = false;
                                isInitialized = false;
                                return;
                            }
                        }
                    }

                    // This is reached only when no early exit fired. The movement check and helper
                    // plane setup run just after the flag is set.
                    isInitialized = true;

                    CheckMovementsPerformed();

                    InitHelperPlanesTool();

                    checkShowHelperPlanes();
                }
                catch (ToothProcessorException ex)
                {
                    foreach (string s in ex.Reasons) SolverenMessageBox.Show(s);
                    m_processor.ProcessorExceptionReset();
                }
                catch (UserBreakException)
                {
                    // User breaks pass through untouched. The finally blocks still reset the view
                    // and release the running marker.
                    throw;
                }
                catch (Exception ex)
                {
                    // Other failures are reported first, then rethrown as a new exception carrying
                    // the translated start-failed text followed by the original message.
                    ErrorReporting.HandleException(ex);
                    throw new Exception(ConfigBase.Translation["Articulator.ErrorMessageStartFailed"] +
                                        ex.Message);
                }
            }
            finally
            {
                // This runs after every path, including early returns inside the hourglass block.
                // In visible mode it applies the configured start angle when the articulator is
                // active and the angle is not NaN, otherwise it zooms to the full scene, and then
                // it redraws.
                if (GetScene() != null)
                {
                    if (m_processor != null)
                        if (!m_processor.InvisibleMode)
                        {
                            if (GetJaw().IsArticulatorActive
                                != 0 &&
                                !double.IsNaN(ApplicationSettings
                                    .DefaultViewAngleOnStartArticulator))
                                GetScene()
                                    .SetDefaultViewByAngleValue(
                                        ApplicationSettings.DefaultViewAngleOnStartArticulator,
                                        true,
                                        false,
                                        true,
                                        ApplicationSettings.DefaultViewAngleOnStartArticulatorUpDownValue,
                                        null);
                            else
                                GetScene().ZoomToFullScene();

                            GetScene().EnforceDrawNow();
                        }
                }
            }
        }
        finally
        {
            //Whether finished, returned early or failed, dispose the "TemporarySetRunning"
            motherTemporarySetRunning?.Dispose();
            motherTemporarySetRunning = null;
        }
    }

    #endregion
}
