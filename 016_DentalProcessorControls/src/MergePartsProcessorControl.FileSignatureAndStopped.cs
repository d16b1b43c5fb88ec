/*
 * Checks an RSA signature over a file against a public key blob, keeps small helpers that call
 * methods or create instances chosen by encoded names through reflection, and handles the end of a
 * merge-parts run. The stop handler acts only for the current processor and run id when nothing is
 * canceled. It either reports bridge or save errors and rolls back, or it resaves the parts export
 * needs, records the results, and exports construction info. After that it refreshes the view,
 * queues results for nesting, offers cleanup and autosave, and may auto-proceed to production.
 * One-shot flags are read and cleared early, so they affect a single run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using DentalProcessors;
using DentalHelperLib;
using DentalData;
using System.Reflection;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;
using DentalBaseDotNet;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography;
using Color = System.Windows.Media.Color;
using DentalConfig;
using static DentalData.ConstructionInfoFileWriter;
using DentalData.Config;
using static DentalProcessors.ConnectorProcessor;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for MergePartsProcessorControl.xaml
    /// </summary>
    public partial class MergePartsProcessorControl : IProcessorControl, INextStepOption
    {
        private static partial class MergePartsHelper2
        {
            /// <summary>
            /// Returns true only when the file's signature checks out against the key and a
            /// tampered hash fails; every failure, including I/O errors and bad key or signature
            /// shapes, ends in false instead of an exception.
            /// </summary>
            private static bool VerifyFileSignature(string fileName, byte[] keyBlob)
            {
                byte[] keyBlobCopy = keyBlob;
                try
                {
                    byte[] key = keyBlobCopy;
                    // A null key or any length other than 160 bytes is refused before any parsing,
                    // so the fixed offsets read later stay inside the array.
                    if (key == null || key.Length != 160)
                        return false;
                    byte[] keyHashTail;
                    using (SHA1 sha1 = SHA1.Create())
                    {
                        byte[] hash = sha1.ComputeHash(key);
                        keyHashTail = new byte[8];
                        Buffer.BlockCopy(hash, hash.Length - 8, keyHashTail, 0, 8);
                        Array.Reverse(keyHashTail, 0, 8);
                    }
                    bool verified = false;
                    try
                    {
                        MemoryStream fileContent = null;
                        using (FileStream fileStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            // The buffer is sized from FileInfo and filled in one Read, and
                            // FileShare.ReadWrite lets the file be opened while other handles
                            // still write to it.
                            byte[] fileBytes = new byte[new FileInfo(fileName).Length];
                            fileStream.Read(fileBytes, 0, fileBytes.Length);
                            fileContent = new MemoryStream(fileBytes);
                        }
                        using (MemoryStream memoryStream = fileContent)
                        {
                            byte[] signature = null;
                            // Gueuus must hand back a 20-byte hash and, through the out parameter,
                            // a signature of at least 100 bytes; anything shorter returns false
                            // before a key is built.
                            byte[] fileHash = Gueuus(memoryStream, out signature);
                            if (fileHash == null || fileHash.Length != 20)
                                return false;
                            if (signature == null || signature.Length < 100)
                                return false;
                            try
                            {
                                // The RSA object is filled only from the public parts of the blob,
                                // exponent and modulus, so it can verify signatures but not create
                                // them.
                                RSA rsa = RSA.Create();
                                byte[] blob = key;
                                int offset = 12;
                                if (blob == null)
                                    return false;
                                if (offset >= blob.Length)
                                    return false;
                                try
                                {
                                    // The four header bytes at offset 12 and the 32-bit marker at
                                    // offset 20 must all match fixed values, otherwise the blob is
                                    // rejected without importing a key.
                                    if (!(blob[offset] == 6 && blob[offset + 1] == 2 && blob[offset + 2] == 0 && blob[offset + 3] == 0 && BitConverter.ToUInt32(blob, offset + 8) == 0x31415352u))
                                        return false;
                                    // Worked example: a bit length of 1024 gives 1024 >> 3 = 128
                                    // modulus bytes copied from offset 32, which ends exactly at
                                    // byte 160, the only key length accepted above.
                                    int bitLength = BitConverter.ToInt32(blob, offset + 12);
                                    RSAParameters parameters = new RSAParameters();
                                    parameters.Exponent = new Byte[3];

                                    // The blob holds the three exponent bytes little-endian, and
                                    // RSAParameters expects big-endian, so they are copied in
                                    // reverse order.
                                    parameters.Exponent[0] = blob[offset + 18];
                                    parameters.Exponent[1] = blob[offset + 17];
                                    parameters.Exponent[2] = blob[offset + 16];
                                    int modulusOffset = offset + 20;
                                    int modulusLength = bitLength >> 3;
                                    parameters.Modulus = new Byte[modulusLength];
                                    Buffer.BlockCopy(blob, modulusOffset, parameters.Modulus, 0, modulusLength);
                                    // The modulus is reversed for the same reason as the exponent,
                                    // to turn the blob's little-endian bytes into the big-endian
                                    // order RSAParameters uses.
                                    Array.Reverse(parameters.Modulus);
                                    rsa.ImportParameters(parameters);
                                }
                                catch
                                {
                                    // A malformed blob that makes ImportParameters or the
                                    // bounds-checked reads throw counts as a failed check, not an
                                    // error.
                                    return false;
                                }
                                // The hash algorithm name is set before verifying, so the
                                // deformatter compares the signature against a digest of that
                                // algorithm.
                                RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter(rsa);
                                deformatter.SetHashAlgorithm(DecodeString("", 13573));
                                // The deformatter method is found at run time as a public instance
                                // method taking two byte arrays, and its bool result becomes the
                                // first verdict.
                                MethodInfo verifyMethod = typeof(RSAPKCS1SignatureDeformatter).GetMethod(DecodeString("", 27918), BindingFlags.Instance | BindingFlags.Public, null, new Type[] { typeof(byte[]), typeof(byte[]) }, null);
                                verified = (bool)verifyMethod.Invoke(deformatter, new object[] { fileHash, signature });
                                // The first hash byte is inverted and the check is run again, and
                                // the result stays true only if this altered hash is rejected, so
                                // a verify call that accepts anything cannot pass.
                                fileHash[0] = (byte)~fileHash[0];
                                MethodInfo verifyMethodAgain = typeof(RSAPKCS1SignatureDeformatter).GetMethod(DecodeString("", 28093), BindingFlags.Instance | BindingFlags.Public, null, new Type[] { typeof(byte[]), typeof(byte[]) }, null);
                                verified &= !(bool)verifyMethodAgain.Invoke(deformatter, new object[] { fileHash, signature });
                            }
                            catch
                            {
                                return false;
                            }
                        }
                    }
                    catch
                    {
                    }
                    // When reading the file or parsing throws, the inner catch is left with
                    // verified still false, so false is returned.
                    return verified;
                }
                catch
                {
                    return false;
                }
            }

            /// <summary>
            /// Holds integers that the runner passes, through reflection, to methods looked up by
            /// encoded names.
            /// </summary>
            internal sealed class ThreadSetup
            {
                public int InitialApartmentValue;

                public int ApartmentValue;

                public int CountValue;

                /// <summary>
                /// Both lookups ask for a method with a single int parameter; each value is boxed
                /// into a one-element argument array.
                /// </summary>
                public void Apply()
                {
                    MethodInfo method =
                        typeof(Thread).GetMethod(DecodeString("SGez", 23293), new Type[] { typeof(int) });

                    method.Invoke(System.Threading.Thread.CurrentThread, new object[]
                    {
                        this.ApartmentValue
                    });
                    MethodInfo method2 =
                        typeof(Environment).GetMethod(DecodeString("iUpXECq^H»", 14556), new Type[] { typeof(int) });

                    // The target object is passed along, but for a method found on the static
                    // Environment class reflection ignores it and makes a static call.
                    method2.Invoke(System.Threading.Thread.CurrentThread, new object[]
                    {
                        this.CountValue
                    });
                }
            }

            internal sealed class MethodHolder
            {
                public MethodInfo Method;
            }

            /// <summary>
            /// Bundles the method to run, the setup values, and the type name and constructor
            /// argument used to create the object that method receives.
            /// </summary>
            internal sealed class InstanceRunner
            {
                public MethodHolder Target;

                public ThreadSetup Setup;

                public string Argument;

                public string TypeName;

                public void Run()
                {
                    MethodInfo method =
                        typeof(Thread).GetMethod(DecodeString("~S±SFÐÇ", 21616), new Type[]
                        {
                            typeof(int)
                        });

                    // The current thread gets Setup.InitialApartmentValue before the instance is
                    // created, so the setting is already in place while the constructor and the
                    // target method run.
                    method.Invoke(System.Threading.Thread.CurrentThread, new object[]
                    {
                        this.Setup.InitialApartmentValue
                    });
                    // The type is looked up by name in the assembly that defines Environment,
                    // case-sensitively since ignoreCase is false, and its constructor receives
                    // Argument as its only parameter.
                    object variable =
                        typeof(Environment).Assembly.CreateInstance(this.TypeName, false,
                            BindingFlags.Default, null, new object[]
                            {
                                this.Argument
                            }, null, null);

                    // The null target means Target.Method must be static; it receives the created
                    // instance and false.
                    this.Target.Method.Invoke(null, new object[]
                    {
                        variable,
                        false
                    });
                }
            }
        }

        /// <summary>
        /// As an async void event handler, any exception that leaves it cannot be awaited by a
        /// caller, so a UserBreakException from a user break is swallowed here while other
        /// exceptions still propagate.
        /// </summary>
        private async void m_processor_MergePartsProcessorStopped(MergePartsProcessor processor, int oldRunId)
        {
            try
            {
                await Handle_m_processor_MergePartsProcessorStopped(processor, oldRunId);
            }
            catch (UserBreakException)
            {
            }
        }

        /// <summary>
        /// Each return below ends all remaining steps, so the order of checks decides which later
        /// work such as export, queuing or auto-proceed still happens.
        /// </summary>
        public async Task Handle_m_processor_MergePartsProcessorStopped(MergePartsProcessor processor, int oldRunId)
        {
            // Events from a different processor, from an earlier run whose id no longer matches
            // myMergeRunId, or arriving after cancellation are ignored.
            if (m_processor != null && object.ReferenceEquals(processor, m_processor) && oldRunId == myMergeRunId && !AsyncAwaitHelper.CancellationPending)
            {
                #region if (m_processor.m_bridgeconstraintproblems != null && m_processor.m_bridgeconstraintproblems.Count > 0 && m_processor.currentResults != null && m_processor.currentResults.Count > 0)
                if (m_processor.m_bridgeconstraintproblems != null && m_processor.m_bridgeconstraintproblems.Count > 0 && m_processor.currentResults != null && m_processor.currentResults.Count > 0)
                {
                    foreach (var bridgeProblem in m_processor.m_bridgeconstraintproblems)
                    {
                        // The loop stops at the first problem ShowBridgeSampleError does not
                        // accept, so later problems in the dictionary are not shown in that case.
                        if (!ConnectorProcessorControl.ShowBridgeSampleError(bridgeProblem.Key, bridgeProblem.Value, BridgeLenghtViewerObjects, BridgeLengthSplineObjects))
                        {
                            // Show Done Page and roll back. This way the user has a chance to read the error messages!
                            tiSavedFiles.IsSelected = true;
                            buttonClearExisting_Click(m_processor, null);
                            return;
                        }
                    }
                }
                #endregion

                // The flag is copied to a local and cleared at once, so only this run resaves all
                // existing parts, even if a later step returns early.
                bool requireResaveAllExistingPartsInAcceptAsync = this.requireResaveAllExistingPartsInAcceptAsync;
                this.requireResaveAllExistingPartsInAcceptAsync = false;

                #region if (requireStoreSaveAdditionalEnlargedPartSlidersToTeeth) ...
                // The sliders are stored once per request, and the flag is cleared so the next
                // stop event does not store them again.
                if (requireStoreSaveAdditionalEnlargedPartSlidersToTeeth)
                {
                    StoreSaveAdditionalEnlargedPartSlidersToTeeth();
                    requireStoreSaveAdditionalEnlargedPartSlidersToTeeth = false;
                }
                #endregion

                // A save I/O error only marks the error and switches the wizard from the next-step
                // page to the saved-files page; the remaining steps still run.
                if (m_processor.IOSaveErrorOccured)
                {
                    m_errorOccured = true;
                    if (IsInsideWizard && tiNextStep != null && tiNextStep.IsSelected)
                    {
                        tiSavedFiles.IsSelected = true;
                    }
                }

                // Both locks stay held until the handler leaves this block, and the using
                // statements release them on every return path as well.
                using (DentalHelperLib.DistanceToAntagonistVisualizationLock dist = new DistanceToAntagonistVisualizationLock(true))
                {
                    using (new JawMovementLock())
                    {
                        // A null MergePartsHelper12Done counts as done, so only an explicit false
                        // or an exception flagged as an error takes the rollback path.
                        if ((((IProcessor)m_processor).ProcessorException != null && ((IProcessor)m_processor).ProcessorException.Error) || !MergePartsHelper12Done.GetValueOrDefault(true))
                        {
                            buttonClearExisting_Click(m_processor, null);
                            removeButtonClicked = false;
                            // A canceled run is rolled back quietly; only other failures fill the
                            // file list with error entries and show the error to the user.
                            if (!m_processor.WasCanceled)
                            {
                                m_errorOccured = true;
                                List<FilenameWithDescription> errorList = new List<FilenameWithDescription>();
                                // The first entry holds the generic translated title with the
                                // exception text, or an empty text when there is no exception.
                                errorList.Add(new FilenameWithDescription(ConfigBase.Translation["ErrorSavingFile"], ((IProcessor)m_processor).ProcessorException?.ToString() ?? string.Empty));
                                // Each reason string is used as a translation key and added as its
                                // own entry with no file name, after the summary entry.
                                if (((IProcessor)m_processor).ProcessorException?.Reasons != null)
                                    foreach (string errorReason in ((IProcessor)m_processor).ProcessorException.Reasons)
                                        errorList.Add(new FilenameWithDescription(null, ConfigBase.Translation[errorReason]));
                                dragFileList.SetFileList(errorList);

                                UpdateFileListGroupBoxVisibility(errorList != null && errorList.Count > 0);

                                ((IProcessor)m_processor).ProcessorException?.ShowToothProcessorErrorToUser(false, ConfigBase.Translation["MergePartsProcessorErrorOccured"], Title, ApplicationSettings.MergePartsShowErrorMessageAsNotification);
                                #region Select DONE page in Wizard when AutoFlow is enabled and an error occured.
                                if (m_errorOccured.GetValueOrDefault(false) && IsInsideWizard && tiNextStep != null && tiNextStep.IsSelected)
                                {
                                    tiSavedFiles.IsSelected = true;
                                }
                                #endregion

                            }
                            // Accept stays disabled after any rollback, canceled or not, so a
                            // failed merge cannot be accepted.
                            AcceptEnabled = false;
                            return;
                        }

                        bool doSave = false;
                        #region Export
                        // Export work runs only when the processor has at least one applicable
                        // tooth; this also guarantees that index 0 used for the jaw below exists.
                        if (processor != null && ((IProcessor)processor).ApplicableTeeth != null && ((IProcessor)processor).ApplicableTeeth.Count > 0)
                        {
                            #region List<ToothPart> fileSaveList= ...

                            List<ToothPart> fileSaveList = ConstructionInfoFileWriter.FindPartsThatNeedToBeResavedBeforeConstructionInfoExportIsPossible(GetJaw(), ConstructionInfoFileWriter.InfoType.None, processor.currentResults, true);

                            // When a full resave is requested, all parts to modify are added
                            // first, and the resave search is repeated on the widened list because
                            // those parts can pull in more parts.
                            if (requireResaveAllExistingPartsInAcceptAsync)
                            {
                                #region foreach (ToothPart ap (in ((IProcessor) processor).GetAllPartsToModify(false)))
                                foreach (ToothPart ap in ((IProcessor)processor).GetAllPartsToModify(false))
                                {
                                    if (!fileSaveList.Contains(ap))
                                        fileSaveList.Add(ap);
                                }
                                #endregion

                                // New parts from the second search are added only when missing, so
                                // each part appears once in fileSaveList.
                                List<ToothPart> parts = ConstructionInfoFileWriter.FindPartsThatNeedToBeResavedBeforeConstructionInfoExportIsPossible(GetJaw(), ConstructionInfoFileWriter.InfoType.None, fileSaveList, true);

                                if (parts != null && parts.Count > 0)
                                {
                                    #region foreach (ToothPart p ( in parts ))
                                    foreach (ToothPart p in parts)
                                    {
                                        if (!fileSaveList.Contains(p))
                                            fileSaveList.Add(p);
                                    }

                                    #endregion
                                }
                            }

                            if (fileSaveList != null && fileSaveList.Count > 0)
                            {
                                #region processor.currentResults
                                // currentResults is created on demand so that successful saves can
                                // be recorded even when the processor had no results yet.
                                if (processor.currentResults == null) processor.currentResults = new List<ToothPart>();
                                foreach (ToothPart filetoSave in fileSaveList)
                                {
                                    RetVal ret = filetoSave.SaveToFileForProduction(filetoSave.SaveFileName);
                                    // A failed save is logged on the processor exception together
                                    // with its tooth and is not added to the results; the loop
                                    // goes on with the other files.
                                    if (ret != RetVal.OK)
                                        ((IProcessor)processor).ProcessorException.AddError(ConfigBase.Translation["ErrorSavingFile"] + " (" + ret + ") : " + filetoSave.SaveFileName, filetoSave.Tooth);
                                    else
                                        processor.currentResults.Add(filetoSave);
                                }
                                #endregion
                            }
                            #endregion
                            #region if(processor != null && processor.currentResults != null && processor.currentResults.Count>0)

                            // doSave becomes true as soon as there is any result, including
                            // results left over from the processor's earlier work.
                            if (processor != null && processor.currentResults != null && processor.currentResults.Count > 0)
                            {
                                doSave = true;
                                #region foreach (ToothPart currTooth (in processor.currentResults))
                                foreach (ToothPart currTooth in processor.currentResults)
                                {
                                    #region  foreach (Tooth tooth (in currTooth.Teeth))
                                    foreach (Tooth tooth in currTooth.Teeth)
                                    {
                                        // Teeth touched by results but not yet applicable are
                                        // added as possibly applicable, so the export and later
                                        // steps cover them.
                                        if (!((IProcessor)processor).ApplicableTeeth.Contains(tooth))
                                        {
                                            ((IProcessor)processor).AddPossiblyApplicableTooth(tooth);
                                        }
                                    }
                                    #endregion
                                }
                                #endregion
                            }

                            // The jaw is taken from the first applicable tooth, which the check at
                            // the top of this block makes sure exists.
                            var currentJaw = ((IProcessor)m_processor).ApplicableTeeth[0].Jaw;

                            // Because && short-circuits, ExportConstructionInfo runs only when
                            // there is something to save, output writing is not disabled, and
                            // implant planning mode is off; only its false result shows the error
                            // box.
                            if (doSave && !Viewer.CustomerDisableOutputWriting && !ApplicationSettings.ImplantPlanningMode && !DentalData.ConstructionInfoFileWriter.ExportConstructionInfo(currentJaw, m_processor.ConstructionInfoType, m_processor.ConstructionInfoFileName))
                            {
                                SolverenMessageBox.Show(ConfigBase.Translation["ErrorSavingFile"] + "\n" + m_processor.ConstructionInfoFileName, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            #endregion
                            // Start is disabled whenever the export block ran, whether or not any
                            // results were saved.
                            buttonStart.IsEnabled = false;
                        }
                        #endregion



                        #region UpdateFileList
                        // The hourglass covers the view and button refresh and is closed even if
                        // the return inside the block is taken.
                        using (HourGlassHolder hourGlassHolder = new HourGlassHolder())
                        {

                            ShowSavedParts();
                            updateButtonState();

                            UpdateInvisibleObjects(true);

                            #region SLM Problem
                            SLMProblemShowPanelIfRequired();
                            #endregion

                            #region Nesting implants, solely as a third separate job.

                            bool autoHide;
                            // Nesting is updated only when the production blank control was shown
                            // and is not in visualization-only mode.
                            bool? productionBlankShown = ShowProductionBlankProcessorControlIfRequired(true, out autoHide);
                            if (productionBlankShown != null && m_ProductionBlankProcessorControl != null && !m_ProductionBlankProcessorControl.VisualizationOnlyModeNeverChangeBlanksOrData)
                                UpdateNestingButton();


                            #endregion


                            if (DentalCADWindow is DentalCADWindow DCW)
                                DCW.GroupSelectorForceUpdateNow();

                            // If m_processor is null at this point, queuing, cleanup, autosave and
                            // auto-proceed are all skipped.
                            if (m_processor == null)
                                return;
                        }
                        #endregion

                        #region Enqueue

                        #region External
                        // External queuing runs only when a queue directory is set and there are
                        // results; the message box also needs a setting and at least one queued
                        // file.
                        if (ApplicationSettings.ExternalNestingQueueDir != "" && m_processor != null && m_processor.currentResults != null && m_processor.currentResults.Count > 0)
                        {
                            List<string> queuedfiles = DentalData.ConstructionInfoFileWriter.PopulateExternalNestingQueueDir(m_processor.currentResults);

                            if (DentalData.Config.ApplicationSettings.MergePartsShowEnqueueMessageBoxForLocalProductionExternal && queuedfiles.Count > 0)
                            {
                                string message = DentalConfig.ConfigBase.Translation["EnqueuedForLocalProduction"];
                                // Each queued file adds its own line with just the file name,
                                // under the translated heading.
                                foreach (string @fn in queuedfiles)
                                {
                                    message = message + "\n" + System.IO.Path.GetFileName(fn);
                                }


                                DentalConfig.SolverenMessageBox.Show(message);


                            }
                        }
                        #endregion

                        #region internal
                        // Internal queuing needs both the always-enqueue setting and an active
                        // nesting queue; the material pattern from the settings is passed along.
                        if (DentalData.Config.ApplicationSettings.NestingAlwaysEnqueueOnMergeParts && DentalProcessors.NestingQueueProcessor.UseNestingQueue() && m_processor != null && m_processor.currentResults != null && m_processor.currentResults.Count > 0)
                        {
                            try
                            {
                                DentalProcessors.NestingQueueProcessor.Enqueue(m_processor.currentResults, DentalData.Config.ApplicationSettings.NestingAlwaysEnqueueOnMergePartsMaterialRegex);

                            }
                            catch (Exception ex)
                            {
                                // A queue failure is wrapped and reported without stopping the
                                // handler, so cleanup, autosave and auto-proceed still happen.
                                ErrorReporting.HandleException(new Exception("NestingAlwaysEnqueueOnMergeParts-Failed", ex), false);
                            }
                        }


                        #endregion

                        #endregion
                        #region Ask and delete existing files...

                        if (m_processor != null && m_processor.currentResults != null && m_processor.currentResults.Count > 0)
                        {
                            AskForDeleteSuperfluousFiles();
                        }
                        #endregion

                        #region AUTOSAVE
                        // The scene is autosaved only when results were saved in this run, as
                        // tracked by doSave.
                        if (ApplicationSettings.AutoSaveSceneAfterSavingReconstructionsOrImportantStepts && doSave)
                        {
                            await AutoSaveScene();
                        }
                        #endregion

                        #region Arriving at the last mergeparts page and proceeding to next page....

                        // Auto-proceed needs the global setting plus a visible, enabled nesting
                        // button, an enabled accept and the wizard; otherwise undercuts are
                        // visualized instead.
                        if (processor != null)
                        {
                            // Merge Parts globally auto-proceed to production
                            if (ApplicationSettings.MergedPartsAutoProceedToProduction
                                && this.btnNesting.Visibility == Visibility.Visible
                                && this.btnNesting.IsEnabled
                                && AcceptEnabled
                                && IsInsideWizard)
                            {
                                // When a suprastructure button is visible and proceeding before it
                                // is not allowed, the empty branch leaves the user on this page.
                                if (!ApplicationSettings.MergePartsAutoProceedToProductionBeforeSuprastructure
                                    && btnSuprastructure.Visibility != Visibility.Collapsed)
                                {
                                    // Do not automatically proceed to production because a suprastructure might want to be made.
                                    // This needs interaction with the operator (configuration)
                                }
                                else
                                {
                                    btnNesting.IsChecked = true;
                                    // Saving the scene here happens without questions and sets
                                    // didAutoSaveSceneOnce, which the default-save branch below
                                    // checks so the scene is not autosaved a second time.
                                    if (ApplicationSettings.MergedPartsAutoProceedToProductionSaveSceneAlwaysSaveSceneWithoutAskingAnyQuestions)
                                    {
                                        await AutoSaveSceneToProjectDirForProcessorAsync(true, true, AutoSaveScenePostFix != AutoSaveScenePostFixCCB ? AutoSaveScenePostFix : null);

                                        didAutoSaveSceneOnce = true;
                                    }
                                    else
                                    {
                                        // Disabling save scene applies only when
                                        // IsPrepareActionRunWithoutThreadRunning has a value;
                                        // otherwise the default-save rule below is used.
                                        if (ApplicationSettings.MergedPartsAutoProceedToProductionDisableSaveScene && IsPrepareActionRunWithoutThreadRunning != null)
                                        {
                                            cbSaveScene.IsChecked = false;
                                        }
                                        else
                                        {
                                            if (!didAutoSaveSceneOnce && ApplicationSettings.MergedPartsSaveSceneByDefault)
                                            {
                                                await AutoSaveScene();
                                                cbSaveScene.IsChecked = false;
                                            }
                                        }
                                    }
                                    // The flag is set before leaving for production, so returning
                                    // to this processor does not start a new merge.
                                    m_processor.DoNotMergeAgainWhenProcessorIsReattached = true;

                                    // Continue with Production main routine
                                    bool? backToNormalOperation = ProceedToProduction(this);

                                    // This fallback is used only when ProceedToProduction returns
                                    // null: the control is terminated when the next processor is a
                                    // nesting or production blank processor.
                                    bool doStopNestWpfControl = NextProcessorOverride== typeof(DentalProcessors.NestingProductionProcessor) || NextProcessorOverride == typeof(ProductionBlankProcessor);
                                    // A non-null result from ProceedToProduction decides on its
                                    // own, and termination returns before the auto-accept step
                                    // below.
                                    if (backToNormalOperation ==null?doStopNestWpfControl :backToNormalOperation.Value)
                                    {
                                        _forcedTermination = true;
                                        Terminated = true;
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                VisualizeUndercutsIfNeeded(chkUndercuts.IsChecked.GetValueOrDefault(false));
                            }
                            // Auto-accept runs both after the undercut branch and after an
                            // auto-proceed that did not terminate the control.
                            if (m_processor.AutoNextStepAfterSuccessfulMerge)
                            {
                                InvokeAutoAcceptOnControl();
                            }

                        }
                        #endregion
                    }
                }
            }
        }
    }
}
