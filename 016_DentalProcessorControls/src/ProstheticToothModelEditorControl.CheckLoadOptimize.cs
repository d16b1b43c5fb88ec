/*
 * Implements three actions of the tooth model editor: checking and saving the edited tooth set or
 * tooth bow, loading an existing set file, and optimizing tooth model meshes in the background.
 * The check handler runs confirmation gates in a fixed order: identifier uniqueness, nesting blank
 * holder settings, feature labels, mesh and geometry validation, occlusal plane and distances. Any
 * answer other than Yes stops it before anything is written. After the gates pass, it saves the
 * set or bow file, then each changed library tooth part, and records file hashes for the parts it
 * handled. The load handler first offers to save pending changes, then accepts only files inside
 * the library directory for the current mode.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using MaterialDesignThemes.Wpf;
using System.Drawing;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ProstheticToothModelEditorControl.xaml
    /// </summary>
    public partial class ProstheticToothModelEditorControl : IProcessorControl, IUndoRedo, IDataErrorInfo
    {
        private async Task ButtonCheck_Click(object sender, RoutedEventArgs e)
        {
            // Nothing to check when neither a tooth set with a file name nor a non-prosthetic
            // tooth bow with a file name is loaded. The two halves match the two editor modes
            // handled further down.
            if ((m_CurrentSet == null || string.IsNullOrEmpty(m_CurrentSet.FileName))
                && (m_CurrentNonProstheticLibraryToothBow == null || string.IsNullOrEmpty(m_CurrentNonProstheticLibraryToothBowFilename)))
            {
                return;
            }

            // Runs before any check reads m_CurrentSet, so every check and the save below see its
            // effect. It is also reached with a null argument when only a tooth bow is being
            // edited.
            UpdateSetFromView(m_CurrentSet);

            if (m_CurrentSet != null)
            {
                // Check whether the identifier of this set is already used by another set
                if (m_CurrentSet != null && !string.IsNullOrEmpty(UniqueIdentifier))
                {
                    // The set file path is wrapped as a DirectoryInfo so that Parent.Parent climbs
                    // to the grandparent folder of the file. For a file at
                    // Lib\Posterior\Set1\set.xml that gives Lib\Posterior. Without two parent
                    // levels the path is used as it stands.
                    DirectoryInfo libraryDirectory = new DirectoryInfo(m_CurrentSet.FileName);
                    if (libraryDirectory.Parent != null && libraryDirectory.Parent.Parent != null)
                    {
                        libraryDirectory = libraryDirectory.Parent.Parent;
                    }

                    // Sets from the derived folder and from a second call with null are merged.
                    // Distinct then removes entries that compare equal before the search for a
                    // conflicting identifier.
                    List<ProstheticToothSet> allSets = new List<ProstheticToothSet>();
                    allSets.AddRange(ProstheticToothSet.GetAllToothSetsIncludingDuplicates(libraryDirectory.FullName));
                    allSets.AddRange(ProstheticToothSet.GetAllToothSetsIncludingDuplicates(null));

                    // A conflict is another set carrying the same UniqueIdentifier but a different
                    // FileName, so the current set never conflicts with itself. The user may still
                    // continue by answering Yes. Any other answer aborts the whole check and save.
                    if (allSets.Distinct().Where(toothSet => toothSet.UniqueIdentifier == UniqueIdentifier && toothSet.FileName != m_CurrentSet.FileName).Count() > 0
                        && SolverenMessageBox.Show(string.Format(ConfigBase.Translation["ProstheticToothModelEditor.WarningIdentifierAlreadyInUseDialog.Text"], m_CurrentSet.UniqueIdentifier),
                            ConfigBase.Translation["ProstheticToothModelEditor.WarningIdentifierAlreadyInUseDialog.Title"],
                            MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }

                // Checks of the blank holder settings for nesting
                if (UseNestingIntegration)
                {
                    // Splits the teeth by whether a blank holder alignment matrix is present, so
                    // each list can feed its own warning. Each tooth lands in exactly one of the
                    // two lists.
                    List<string> teethWithoutAlignment = new List<string>();
                    List<string> teethWithAlignment = new List<string>();
                    foreach (ProstheticToothSet.Tooth setTooth in m_CurrentSet.Teeth)
                    {
                        if (!setTooth.BlankHolderAlignmentMatrixSpecified)
                            teethWithoutAlignment.Add(setTooth.Number.ToString());
                        else
                            teethWithAlignment.Add(setTooth.Number.ToString());
                    }

                    // Each of the four nesting warnings is shown only when its list is non-empty
                    // and its own application setting is on. The tooth numbers are joined with ",
                    // ", so teeth 11 and 21 appear as "11, 21".
                    if (teethWithoutAlignment.Count > 0
                        && UseNestingIntegration
                        && Config.ApplicationSettings.TotalProsthesisToothModelEditorWarnAboutMissingBlankHolderAlignmentMatrix
                        && SolverenMessageBox.Show(string.Format(ConfigBase.Translation["ProstheticToothModelEditor.WarningBlankHolderAlignmentNotDefinedDialog.Text"], string.Join(", ", teethWithoutAlignment.ToArray())),
                            ConfigBase.Translation["ProstheticToothModelEditor.WarningBlankHolderAlignmentNotDefinedDialog.Title"],
                            MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        return;
                    }

                    if (teethWithAlignment.Count > 0
                        && UseNestingIntegration
                        && Config.ApplicationSettings.TotalProsthesisToothModelEditorWarnAboutDefinedBlankHolderAlignmentMatrix
                        && SolverenMessageBox.Show(string.Format(ConfigBase.Translation["ProstheticToothModelEditor.WarningBlankHolderAlignmentDefinedDialog.Text"], string.Join(", ", teethWithAlignment.ToArray())),
                            ConfigBase.Translation["ProstheticToothModelEditor.WarningBlankHolderAlignmentDefinedDialog.Title"],
                            MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        return;
                    }

                    // Unlike the alignment split, these two lists can overlap. A tooth with an
                    // identifier but no slot id is in both: it counts as missing one value and as
                    // having one.
                    List<string> teethWithoutBlankHolderIds = new List<string>();
                    List<string> teethWithBlankHolderIds = new List<string>();
                    foreach (ProstheticToothSet.Tooth setTooth in m_CurrentSet.Teeth)
                    {
                        if (!setTooth.BlankHolderIdentifierSpecified || !setTooth.BlankHolderSlotIdSpecified)
                            teethWithoutBlankHolderIds.Add(setTooth.Number.ToString());

                        if (setTooth.BlankHolderIdentifierSpecified || setTooth.BlankHolderSlotIdSpecified)
                            teethWithBlankHolderIds.Add(setTooth.Number.ToString());
                    }

                    if (teethWithoutBlankHolderIds.Count > 0
                        && UseNestingIntegration
                        && Config.ApplicationSettings.TotalProsthesisToothModelEditorWarnAboutBlankHolderIdentifierOrSlotIdNotDefined
                        && SolverenMessageBox.Show(string.Format(ConfigBase.Translation["ProstheticToothModelEditor.WarningBlankHolderIdentifierOrSlotIdNotDefinedDialog.Text"], string.Join(", ", teethWithoutBlankHolderIds.ToArray())),
                            ConfigBase.Translation["ProstheticToothModelEditor.WarningBlankHolderIdentifierOrSlotIdNotDefinedDialog.Title"],
                            MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        return;
                    }

                    if (teethWithBlankHolderIds.Count > 0
                        && UseNestingIntegration
                        && Config.ApplicationSettings.TotalProsthesisToothModelEditorWarnAboutBlankHolderIdentifierOrSlotIdDefined
                        && SolverenMessageBox.Show(string.Format(ConfigBase.Translation["ProstheticToothModelEditor.WarningBlankHolderIdentifierOrSlotIdDefinedDialog.Text"], string.Join(", ", teethWithBlankHolderIds.ToArray())),
                            ConfigBase.Translation["ProstheticToothModelEditor.WarningBlankHolderIdentifierOrSlotIdDefinedDialog.Title"],
                            MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }
            }

            // The same model list feeds the feature label check and the asynchronous mesh check
            // below.
            List<ModelTooth> modelsToCheck = GetModelsToCheck();

            // The result is used directly as a condition. When it converts to true, its errors are
            // summarized and the user decides whether to go on.
            ProstheticToothModelEditor.ValidationResult validationResult = CheckAndMarkFeatureLabelRequirements(modelsToCheck);
            if (validationResult)
            {
                // Display problems summary on the check button tooltip

                string tooltipMessage =
                    string.Join("\n", validationResult.Errors.Select(issue => issue.TranslationId == null ? issue.Message : ConfigBase.Translation[issue.TranslationId]));
                buttonCheck.ToolTip = tooltipMessage;

                if (SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("ProstheticToothModelEditor.ErrorsInFeatures.Text", tooltipMessage),
                    ConfigBase.Translation["ProstheticToothModelEditor.ErrorsInFeatures.Title"],
                    MessageBoxButton.YesNo, MessageBoxImage.Error) != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            ProstheticToothModelEditor.ValidationResult mergedValidationResult = null;
            string messageGeometry = null;

            // AsyncAwaitHelper with WatchDog
            using (var hourGlassHolder = new HourGlassHolder())
            using (var backup = new IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor))
            {
                // Both using resources are disposed when this block is left, including the early
                // return after a cancellation.
                ProstheticToothModelEditor.ValidationResult localValidationResult = null;
                try
                {
                    // The problem visualization control is attached to the async helper only while
                    // the tooth model tab is visible.
                    if (tabItemToothModel.IsSelected)
                    {
                        AsyncAwaitHelper.HelperControl = asyncHelperControlVisualizeProblems;
                    }
                    // The mesh check runs through the async helper with its WatchDog. A user
                    // cancellation surfaces as UserBreakException and ends the handler without any
                    // message.
                    localValidationResult = await AsyncAwaitHelper.callFuncAsync(() => ProstheticToothModelEditor.CheckToothModels(modelsToCheck, AsyncAwaitHelper.WatchDog));

                    mergedValidationResult = localValidationResult;

                    // Geometry visualization runs only when at least one of the two warn-on-save
                    // settings is on. The self-intersection and mesh-problem flags are passed on
                    // separately.
                    if (Config.ApplicationSettings.TotalProsthesisToothModelEditorWarnOnSaveAboutMeshProblems
                        || Config.ApplicationSettings.TotalProsthesisToothModelEditorWarnOnSaveAboutMeshSelfIntersections)
                    {
                        string strTmp = await VisualizeProblems(modelsToCheck, true, Config.ApplicationSettings.TotalProsthesisToothModelEditorWarnOnSaveAboutMeshSelfIntersections, Config.ApplicationSettings.TotalProsthesisToothModelEditorWarnOnSaveAboutMeshProblems, false);
                        if (!string.IsNullOrWhiteSpace(strTmp))
                        {
                            messageGeometry = strTmp;

                            // An empty result is created when only geometry problems exist, so the
                            // Errors join below never reads from a null result.
                            if (mergedValidationResult == null)
                                mergedValidationResult = new ProstheticToothModelEditor.ValidationResult();
                        }
                        else
                        {
                            // An empty string means the geometry check ran and found nothing,
                            // unlike null, which means it was not run.
                            messageGeometry = "";
                        }
                    }
                }
                catch (UserBreakException)
                {
                    return;
                }
            }

            // Collect all errors in geometry and mesh

            if ((mergedValidationResult) || !string.IsNullOrWhiteSpace(messageGeometry))
            {
                // Validation messages come first. The geometry text is appended after a blank
                // line, or alone when there are no validation messages.
                string messageToDisplay =
                    string.Join("\n", mergedValidationResult.Errors.Select(issue => issue.TranslationId == null ? issue.Message : ConfigBase.Translation[issue.TranslationId]));

                if (!string.IsNullOrWhiteSpace(messageGeometry))
                {
                    if (!string.IsNullOrEmpty(messageToDisplay))
                        messageToDisplay += Environment.NewLine + Environment.NewLine;

                    messageToDisplay += messageGeometry;
                }

                if (SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("ProstheticToothModelEditor.ErrorsInMesh.Text", messageToDisplay),
                    ConfigBase.Translation["ProstheticToothModelEditor.ErrorsInMesh.Title"],
                    MessageBoxButton.YesNo, MessageBoxImage.Error) != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            // Other checks for prosthetic tooth sets

            if (m_CurrentSet != null)
            {
                // A set without an occlusal plane can still be saved, but only after the user
                // confirms.
                if (!m_CurrentSet.OcclusalPlaneSpecified)
                {
                    if (SolverenMessageBox.Show(ConfigBase.Translation["ProstheticToothModelEditor.ErrorOcclusalPlaneMissing.Text"],
                        ConfigBase.Translation["ProstheticToothModelEditor.ErrorOcclusalPlaneMissing.Title"],
                        MessageBoxButton.YesNo, MessageBoxImage.Error) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }

                // A NaN distance counts as not yet measured. Posterior sets need both Distance3436
                // and Distance4446, and anterior upper sets need Distance1323. Other set types
                // skip this check.
                bool hasDistancesMissing = false;
                if (m_CurrentSet is ProstheticToothSet.PosteriorSet)
                {
                    ProstheticToothSet.PosteriorSet posteriorSet = m_CurrentSet as ProstheticToothSet.PosteriorSet;
                    if (double.IsNaN(posteriorSet.Distance3436))
                    {
                        hasDistancesMissing = true;
                    }
                    else if (double.IsNaN(posteriorSet.Distance4446))
                    {
                        hasDistancesMissing = true;
                    }
                }
                else if (m_CurrentSet is ProstheticToothSet.AnteriorUpperSet)
                {
                    ProstheticToothSet.AnteriorUpperSet anteriorSet = m_CurrentSet as ProstheticToothSet.AnteriorUpperSet;
                    if (double.IsNaN(anteriorSet.Distance1323))
                    {
                        hasDistancesMissing = true;
                    }
                }

                if (hasDistancesMissing
                    && SolverenMessageBox.Show(ConfigBase.Translation["ProstheticToothModelEditor.ErrorDistanceMissing.Text"],
                        ConfigBase.Translation["ProstheticToothModelEditor.ErrorDistanceMissing.Title"],
                        MessageBoxButton.YesNo, MessageBoxImage.Error) != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            if (m_CurrentSet != null)
            {
                // The set is written before the library cache is refreshed, so the refresh can
                // pick up the new file.
                m_CurrentSet.SaveToFile(m_CurrentSet.FileName);
                ProstheticToothSet.UpdateLibraryCache(null, true);
            }

            if (m_CurrentNonProstheticLibraryToothBow != null
                && !string.IsNullOrEmpty(m_CurrentNonProstheticLibraryToothBowFilename))
            {
                // Model teeth whose number is no longer among the editor's teeth are dropped. For
                // example, a bow with 11, 12 and 13 edited down to 11 and 12 loses 13.
                IEnumerable<int> existingNumbers = Teeth.Select(t => t.Number);
                m_CurrentNonProstheticLibraryToothBow.ModelTeeth.RemoveAll(t => !existingNumbers.Contains(t.Number));

                // Each remaining tooth is matched by number, or added when absent. Then its
                // number, position and both axes are copied from the editor tooth.
                foreach (ProstheticToothSet.Tooth prostheticTooth in Teeth)
                {
                    // Search by number first
                    ModelTooth modelTooth = m_CurrentNonProstheticLibraryToothBow.ModelTeeth.FirstOrDefault(mt => mt.Number == prostheticTooth.Number);
                    if (modelTooth == null)
                    {
                        modelTooth = new ModelTooth();
                        m_CurrentNonProstheticLibraryToothBow.ModelTeeth.Add(modelTooth);
                    }

                    modelTooth.Number = prostheticTooth.Number;
                    modelTooth.Position = prostheticTooth.Position;
                    modelTooth.AxisMesial = prostheticTooth.AxisMesial;
                    modelTooth.AxisOcclusal = prostheticTooth.AxisOcclusal;
                }

                // If the bow cannot be saved, the handler stops here. No tooth parts are saved and
                // the modified flag stays set.
                if (!m_CurrentNonProstheticLibraryToothBow.SaveToFile(m_CurrentNonProstheticLibraryToothBowFilename))
                {
                    SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["UnableToSaveToothBow"],
                        null,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    return;
                }
            }

            // Cleared only after the set or bow file has been written successfully.
            m_TeethPositionsModified = false;

            List<ToothPart> savedParts = new List<ToothPart>();
            string savedMessage = "";
            string skippedMessage = "";
            // Iterates the set's teeth when a set is loaded, otherwise the editor's teeth.
            foreach (ProstheticToothSet.Tooth tooth in m_CurrentSet != null ? m_CurrentSet.Teeth : Teeth)
            {
                // Teeth with no entry in the processor's jaw, or without a part of the library
                // type, are skipped.
                Tooth fullTooth = m_processor.GetJaw()[tooth.Number];
                if (fullTooth != null)
                {
                    ToothPart part = fullTooth.GetPartByType(LibraryToothPartType);
                    // Only parts whose current hash no longer matches the hash recorded from their
                    // library file are written.
                    if (part != null && !part.HashFromFileOnLoad_IsStillEqualForLibraryFileName)
                    {
                        // Added before the save attempt and removed again if the save fails.
                        // Mirrored parts are not saved but remain in the list, so their hash is
                        // also stored at the end.
                        savedParts.Add(part);

                        if (ProstheticToothModelEditor.IsMirroredTooth(part))
                        {
                            skippedMessage += part.Name + Environment.NewLine;
                        }
                        else
                        {
                            using (var hourGlassHolder = new HourGlassHolder())
                            {
                                // Only RetVal.OK counts as success. Any other value is shown in
                                // the error dialog together with the part name and file.
                                RetVal processorReturnValue = m_processor.SaveToothModelToFile(part, part.FileName);
                                if (processorReturnValue == RetVal.OK)
                                {
                                    // Only successful saves are listed here. A part whose save
                                    // fails is reported separately and keeps its old hash.
                                    savedMessage += part.Name + ": " + part.FileName;

                                    // When enabled, dependent pre-reduced libraries are re-saved
                                    // as well. Their file names are appended in parentheses, for
                                    // example "(a.xml, b.xml)".
                                    if (Config.ApplicationSettings.TotalProsthesisToothModelEditorResavePrereducedLibrariesForThisAnatomicPartAfterToothModelInitialMatrixSinceLastEditorChange)
                                    {
                                        List<string> otherLibrariesSaved = ToothLibrary.ResavePrereducedLibrariesForThisAnatomicPartAfterToothModelInitialMatrixSinceLastEditorChange(part, part.FileName);
                                        if (otherLibrariesSaved != null && otherLibrariesSaved.Count > 0)
                                        {
                                            string otherLibrariesSavedStr = "";
                                            foreach (string fileName in otherLibrariesSaved)
                                            {
                                                if (otherLibrariesSavedStr.Length > 0)
                                                    otherLibrariesSavedStr += ", ";
                                                otherLibrariesSavedStr += Path.GetFileName(fileName);
                                            }

                                            if (!string.IsNullOrWhiteSpace(otherLibrariesSavedStr))
                                            {
                                                savedMessage += "(" + otherLibrariesSavedStr + ")";
                                            }
                                        }
                                    }

                                    savedMessage += Environment.NewLine;
                                }
                                else
                                {
                                    savedParts.Remove(part);
                                    SolverenMessageBox.Show(part.Name + ": " + part.FileName + " (" + processorReturnValue + ")",
                                        ConfigBase.Translation["SaveTheseChangesToTheToothLibrary"],
                                        MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                            }
                        }
                    }
                }
            }

            // The success notification appears only if at least one part was saved. The skipped
            // mirrored parts are listed only inside that notification.
            if (!string.IsNullOrWhiteSpace(savedMessage))
            {
                if (!string.IsNullOrWhiteSpace(skippedMessage))
                {
                    savedMessage += "\n" + ConfigBase.Translation["SaveTheseChangesToTheToothLibrarySkipped"] + "\n" + skippedMessage;
                }

                SolverenNotification.Show(ConfigBase.Translation["SaveTheseChangesToTheToothLibrarySuccessfully"] + "\n" + savedMessage,
                    ConfigBase.Translation["SaveTheseChangesToTheToothLibrary"],
                    MessageBoxImage.Information);
            }

            // Stores each handled part's hash against its file, so an unchanged part is not
            // written again on the next check.
            foreach (ToothPart part in savedParts)
            {
                part.HashFromFileOnLoad_StoreNow(part.FileName);
            }

            // Cleared after all part saves, so the next library read reflects the files just
            // written.
            ProstheticToothSet.ClearLibraryCache();
        }

        /// <summary>
        /// The handler is async void, so it returns to the event loop while the save-changes dialog
        /// awaits. A false result cancels the load.
        /// </summary>
        private async void ButtonLoadExisting_Click(object sender, RoutedEventArgs e)
        {
            if (!await ShowSaveChangesDialog())
            {
                return;
            }

            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            string libDirToCheck;

            // The editor mode decides both the suggested file name and the directory the chosen
            // file must lie in.
            if (IsProstheticLibraryToothEditorMode)
            {
                openFileDialog.FileName = ProstheticToothSet.PosteriorSet.DefaultFilename;
                libDirToCheck = ProstheticToothSet.LibraryFullDirectoryName;
            }
            else
            {
                openFileDialog.FileName = null;
                libDirToCheck = Config.ApplicationSettings.LibDir;
            }

            openFileDialog.InitialDirectory = null;
            openFileDialog.DefaultExt = "xml";
            openFileDialog.Filter = "XML format (.xml)|*.xml";
            openFileDialog.AddExtension = true;


            // The dialog title depends on the non-prosthetic mode flag, while the directory choice
            // above depends on the prosthetic mode flag.
            openFileDialog.Title = ConfigBase.Translation[IsNonProstheticLibraryToothEditorMode ? "ToothLibraryModelEditor.LoadToothSetDialogTitle" : "ProstheticToothModelEditor.LoadToothSetDialogTitle"];

            System.Windows.Forms.DialogResult res = openFileDialog.ShowDialog();
            if (res == System.Windows.Forms.DialogResult.OK)
            {
                // The prefix comparison lowercases both paths, so C:\Lib accepts c:\lib\set.xml. A
                // file outside that directory is rejected with an error and not loaded.
                if (!openFileDialog.FileName.ToLowerInvariant().StartsWith(libDirToCheck.ToLowerInvariant()))
                {
                    SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("ToothLibraryModelEditor.LoadToothSetDialogWithinLibDirError", openFileDialog.FileName, libDirToCheck), Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                LoadSet(openFileDialog.FileName);
            }
        }

        /// <summary>
        /// The ten strictness values are read into locals on the calling thread before the worker
        /// starts, and the lambda captures them. Values one to five configure the first
        /// edge-collapse pass and six to ten the final self-intersection pass, in the order the
        /// optimizer takes them.
        /// </summary>
        private async void OptimizeToothModels(List<ToothPart> partsToOptimize)
        {
            float p1 = Config.ApplicationSettings.SmoothToothModelFirstPassEdgeCollapse_StrictnessMaximumCollapseCostRatio;
            float p2 = Config.ApplicationSettings.SmoothToothModelFirstPassEdgeCollapse_StrictnessGeometricalAlteration;
            float p3 = Config.ApplicationSettings.SmoothToothModelFirstPassEdgeCollapse_StrictnessMeshTopologicalAlteration;
            float p4 = Config.ApplicationSettings.SmoothToothModelFirstPassEdgeCollapse_StrictnessMeshSymmetricalTopologyPreservation;
            float p5 = Config.ApplicationSettings.SmoothToothModelFirstPassEdgeCollapse_StrictnessMinimumEdgeLengthRatio;
            float p6 = Config.ApplicationSettings.SmoothToothModelFinalPassSelfIntersectionTest_StrictnessMaximumCollapseCostRatio;
            float p7 = Config.ApplicationSettings.SmoothToothModelFinalPassSelfIntersectionTest_StrictnessGeometricalAlteration;
            float p8 = Config.ApplicationSettings.SmoothToothModelFinalPassSelfIntersectionTest_StrictnessMeshTopologicalAlteration;
            float p9 = Config.ApplicationSettings.SmoothToothModelFinalPassSelfIntersectionTest_StrictnessMeshSymmetricalTopologyPreservation;
            float p10 = Config.ApplicationSettings.SmoothToothModelFinalPassSelfIntersectionTest_StrictnessMinimumEdgeLengthRatio;
            try
            {
                // Cancellation is ignored silently. Any other exception is reported with its
                // message. Because the method is async void, callers cannot await its completion.
                await AsyncAwaitHelper.callFuncAsync(() => ProstheticToothModelEditor.OptimizeToothModels(partsToOptimize, AsyncAwaitHelper.WatchDog, p1, p2, p3, p4, p5, p6, p7, p8, p9, p10));
            }
            catch (UserBreakException)
            {
            }
            catch (Exception ex)
            {
                SolverenMessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
