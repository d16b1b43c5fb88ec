/*
 * Restores a placement that was computed elsewhere and stored in each reconstruction's mesh data
 * into the current nesting. The public method filters the reconstructions that carry such data and
 * resolves machine, material descriptor, holder and slot from string keys built as prefix + name +
 * "_0". It then either loads a matching empty blank from the material block library or opens the
 * blank creator dialog, whose accept handler writes a shared nullable field that the method reads
 * afterwards. Each reconstruction is then added to the nesting, placed by its stored blank matrix,
 * and given supports rebuilt from stored points and optional shapes. Warnings gather in one string
 * that the finally block shows as one notification while refreshing the GUI. When exactly one
 * reconstruction ends up placed, settings and the tri-state updateNesting decide whether the tool
 * path step is started automatically.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

#nullable enable

namespace DentalProcessorControls.NestingControls
{
    using DentalBaseDotNet;
    using DentalConfig;
    using DentalConfig.Utils;
    using DentalData;
    using DentalData.Config;
    using DentalGUIHelper;
    using DentalHelperLib;
    using DentalNesting;
    using System.ComponentModel;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using static DentalConfig.ConfigBase;


    public partial class NestingGUI : UserControl, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Importiert ein THC oder TLC in das Nesting
        /// und versucht die gefundenen Parameter abzuprüfen und auf Konsistenz zum jetzigen Nesting & Blank Status und sonst zu korrigieren.
        /// </summary>
        /// <param name="askUser">Ob im GUI eine Nachfrage an den User gestellt werden soll.</param>
        /// <param name="recs">Die gewünschten Rekonstruktionen, die von der CNC als THC/TLC gefertigt werden sollen.</param>
        /// <param name="allowToPutRestInQueue">if true, reconstructions that were not placed can be put in the queue</param>
        /// <param name="autoRunToolPathIfPossible">Runs tool path if conditions are met (only one single shape on the blank) and ApplicationSettings.NestingAllowImportOfExternalPlacementBlankCreationAutoAcceptAutoRunToolPath is set</param>
        /// <param name="userReallyWantsThePrenestingEvenInMismatches">If true the import goes on even if machine, material or holder do not match.</param>
        /// <returns> A list of all reconstructions that could be placed according to restored "Placement Prenesting" 
        /// null means the import was not applied or failed, and user would like to create a placement manually instead </returns>
        public List<Reconstruction>? InitExternalImportedPlacementIfPossible(bool askUser,
                                            List<Reconstruction> recs,
                                            bool allowToPutRestInQueue,
                                            bool? autoRunToolPathIfPossible = null,
                                            bool allowToFindSuitableExistingEmptyBlanks = true,
                                            bool userReallyWantsThePrenestingEvenInMismatches = false,
                                            Dictionary<Reconstruction, List<KeyValuePair<ViewerObject, Matrix4>>>? supportShapesWithMatrixToReco = null)
        {
            // Without a nesting or without any input reconstruction there is nothing to import.
            // Null tells the caller the import was not applied, so it may fall back to a manual
            // placement.
            if (m_Nesting == null || recs == null || recs.Count == 0)
            {
                return null;
            }

            // The preform path replaces the mesh-data import entirely when the lookup on a single
            // reconstruction finds a part. Success returns the input list unchanged; failure
            // returns null rather than an empty list.
            if (recs.Count == 1 && FindPreformBlankDentureNestingPossiblePart(recs) != null)
            {
                if (InitPreformBlankDenture(askUser, recs))
                {
                    return recs;
                }
                return null; //preform denture placement not possible
            }

            // && binds tighter than ||, so this reads A || ((B && askUser) && !forced). The global
            // switch alone always returns null, even when the caller forces the import. Example:
            // feature on, visible GUI, full-nesting setting off, askUser true → null if not
            // forced, but the import goes on if userReallyWantsThePrenestingEvenInMismatches is
            // true.
            if (!DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacement ||
                ((!IsHiddenNestingGUIMode && !DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementWhenLoadingToFullNesting) && askUser) &&
                !userReallyWantsThePrenestingEvenInMismatches)
            {
                return null;
            }

            // res collects each reconstruction that gets added to the nesting. An empty list,
            // unlike null, means nothing was importable or the user declined, and the caller is
            // not told to place manually.
            List<Reconstruction> res = new List<Reconstruction>();
            if (recs.Count == 0)
            {
                return res;
            }

            // All mesh-data keys share this prefix and the fixed suffix "_0". Example: the
            // material key becomes "SubObject_ExternalImportedNesting_MaterialDescriptor_0".
            string keyPrefix = "SubObject_ExternalImportedNesting_";
            string samePostFixForAllKeys = "_" + 0;
            string meshdatakey_materialDescriptor = keyPrefix + "MaterialDescriptor" + samePostFixForAllKeys;

            // Only reconstructions flagged with external nesting information and carrying a
            // non-blank material descriptor are processed. All others are left untouched and never
            // appear in res.
            List<Reconstruction> recsToProcess = recs.Where(rec => rec.HasExternalNestingInformation &&
                                                        !string.IsNullOrWhiteSpace(rec.GetMeshData_String(meshdatakey_materialDescriptor))).ToList();

            if (recsToProcess.Count == 0)
            {
                return res;
            }

            // The blank library view is hidden only for a single reconstruction in an interactive
            // visible session with the library shown, and only when the setting asks for it.
            if (askUser && !IsHiddenNestingGUIMode && recsToProcess.Count == 1 && _NestingMaterialBlockLibraryView != null && IsMaterialLibraryVisible &&
                DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementBlankHideBlankLibrary)
            {
                // The lock counter is raised just for the hide call and lowered in finally, so an
                // exception while hiding can't leave it raised.
                _NestingMaterialBlockLibraryViewWindow_Closing_NeverAskLockCount++;
                try
                {
                    HideMaterialBlockLibrary();
                }
                finally
                {
                    _NestingMaterialBlockLibraryViewWindow_Closing_NeverAskLockCount--;
                }
            }

            bool existingBlankHasMaterialColor = false;
            // Tri-state result of the blank checks. Null means undecided, true means machine,
            // blank and descriptor all matched, and false means the user must review. Once set to
            // false it stays false, because the updates below only run while it is null or true.
            bool? updateNesting = null;
            // Warnings from every reconstruction are appended here, one per line, and shown once
            // as a single notification in the finally block.
            string notificationWarnings = "";

            // Set when a reconstruction was placed on a blank with a support holder area. Together
            // with exactly one result, it triggers the removal of the other reconstructions after
            // the loop.
            bool usedGenericMatrix = false;
            MachineDescriptor? toolpathMachineOfLoadedBlank = null;
            // The selected machine is remembered as binding in two cases. Either changing machine
            // in full nesting is not allowed and a machine is selected, or change is allowed only
            // without a blank and a blank with a descriptor instance is loaded. In the second case
            // the remembered value can be null.
            if ((cncMachineSelector.SelectedMachine != null && !DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementAllowChangeMachineInFullNesting) ||
                (DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementAllowChangeMachineInFullNestingButOnlyIfNoBlankIsLoaded && Nesting.MaterialBlock != null && Nesting.MaterialBlock.MaterialDescriptorInstance != null))
            {
                toolpathMachineOfLoadedBlank = cncMachineSelector.SelectedMachine; //keep in mind if blank is loaded
            }

            // Set when the imported machine is missing or differs from the remembered one. It
            // keeps updateNesting from becoming true.
            bool stabilizerActivationRequired = false;
            // Only when this is true does the finally block reset the nesting view to its default.
            bool blankWasLoadedOrCreated = false;
            try
            {
                foreach (Reconstruction rec in recsToProcess)
                {
                    // Both using scopes end with each iteration, including on continue, break or
                    // return, so the wait cursor and the support-generation lock never outlive one
                    // reconstruction.
                    using (new HourGlassHolder())
                    {
                        using (new Nesting.AutomaticSupportGenerationTemporarilyDisabledLock(m_Nesting))
                        {
                            // Reconstructions without triangles are skipped silently, with no
                            // warning and no entry in res.
                            if (rec.TriangleCount > 0 && rec.HasExternalNestingInformation)
                            {
                                string meshdatakey_workOnExisting_startingLastImportOperationMatrix = "NestingExternalImportedPlacementStartLastImportOperationMatrix";
                                // Identity is stored as the starting import matrix. The
                                // support-shape code reads it back and multiplies it with
                                // rec.MatrixToWorld, so the shapes effectively follow the
                                // reconstruction's world matrix at that moment.
                                rec.SetMeshData_Matrix4(meshdatakey_workOnExisting_startingLastImportOperationMatrix, Matrix4.Identity);

                                string materialDescriptor = rec.GetMeshData_String(meshdatakey_materialDescriptor);
                                // A reconstruction without a descriptor produces neither a result
                                // nor a warning.
                                if (!string.IsNullOrEmpty(materialDescriptor))
                                {
                                    MachineDescriptor? machineDescriptor = null;
                                    string machineDescriptorLong = rec.GetMeshData_String(keyPrefix + "MachineDescriptorLong" + samePostFixForAllKeys);
                                    string machineNameInterop = rec.GetMeshData_String(keyPrefix + "MachineNameInterop" + samePostFixForAllKeys);
                                    // Three stored machine identifiers are tried from most to
                                    // least specific: long descriptor name, interop name, generic
                                    // name. Each later one is only tried while nothing has matched
                                    // yet.
                                    string machineNameGeneric = rec.GetMeshData_String(keyPrefix + "MachineNameGeneric" + samePostFixForAllKeys);

                                    // The displayed machine list is consulted only when it offers
                                    // more than one machine. Otherwise the search goes straight to
                                    // the full machine list below.
                                    if (cncMachineSelector.MachineDescriptorsForDisplay != null && cncMachineSelector.MachineDescriptorsForDisplay.Count > 1)
                                    {
                                        if (machineDescriptor == null && !string.IsNullOrEmpty(machineDescriptorLong))
                                        {
                                            machineDescriptor = cncMachineSelector.MachineDescriptorsForDisplay.FirstOrDefault(m => m.LongDescriptorName == machineDescriptorLong);
                                        }

                                        if (machineDescriptor == null && !string.IsNullOrEmpty(machineNameInterop))
                                        {
                                            machineDescriptor = cncMachineSelector.MachineDescriptorsForDisplay.FirstOrDefault(m => m.MachineNameInterop == machineNameInterop);
                                        }

                                        if (machineDescriptor == null && !string.IsNullOrEmpty(machineNameGeneric))
                                        {
                                            machineDescriptor = cncMachineSelector.MachineDescriptorsForDisplay.FirstOrDefault(m => m.MachineNameGeneric == machineNameGeneric);
                                        }
                                    }

                                    // Fallback over all known machines. Machines able to calculate
                                    // tool paths and unlocked come first, then every remaining
                                    // machine. Within each group the default machine is ordered
                                    // first, so when names are duplicated FirstOrDefault prefers a
                                    // usable default machine.
                                    if (machineDescriptor == null)
                                    {
                                        //we now grab even the machines if they would not be used for automated tool path / CNC, we still need them for the blank determination here
                                        var allMachinesToUseHere = RunCNCProcess.MachineDescriptorsWithToolPathCalculationPossibleAndUnlocked.OrderByDescending(m => m.IsDefaultMachine).ToList();
                                        foreach (var m2 in RunCNCProcess.MachineDescriptors.OrderByDescending(m2 => m2.IsDefaultMachine))
                                        {
                                            // Keeps each machine once even though most machines
                                            // appear in both source lists.
                                            if (!allMachinesToUseHere.Contains(m2))
                                            {
                                                allMachinesToUseHere.Add(m2);
                                            }
                                        }

                                        if (machineDescriptor == null && !string.IsNullOrEmpty(machineDescriptorLong))
                                        {
                                            machineDescriptor = allMachinesToUseHere.FirstOrDefault(m => m.LongDescriptorName == machineDescriptorLong);
                                        }

                                        if (machineDescriptor == null && !string.IsNullOrEmpty(machineNameInterop))
                                        {
                                            machineDescriptor = allMachinesToUseHere.FirstOrDefault(m => m.MachineNameInterop == machineNameInterop);
                                        }

                                        if (machineDescriptor == null && !string.IsNullOrEmpty(machineNameGeneric))
                                        {
                                            machineDescriptor = allMachinesToUseHere.FirstOrDefault(m => m.MachineNameGeneric == machineNameGeneric);
                                        }
                                    }

                                    //Holder aus DV prüfen
                                    string holderName = rec.GetMeshData_String(keyPrefix + "BlankHolderName" + samePostFixForAllKeys);
                                    // Holder name and slot id feed the pre-check, the
                                    // machine-specific descriptor instance, the blank creator
                                    // preselection and the final slot selection.
                                    string slotIndex = rec.GetMeshData_String(keyPrefix + "BlankSlotId" + samePostFixForAllKeys);

                                    // Mismatch checks that can skip a reconstruction run only in
                                    // the visible GUI and only when the caller did not force the
                                    // import. In hidden mode or when forced, the same problems
                                    // only surface later as warnings.
                                    if (!IsHiddenNestingGUIMode && !userReallyWantsThePrenestingEvenInMismatches)
                                    {
                                        //Machine aus THC  prüfen
                                        if (machineDescriptor == null)
                                        {
                                            // The reconstruction is skipped only when the setting
                                            // demands an available machine; otherwise processing
                                            // goes on with no machine. ?? replaces only null, so
                                            // an empty generic name is shown as it is.
                                            if (DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementRequireAvailableMachineInFullNesting)
                                            {
                                                notificationWarnings += Translation.StringFormat("ExternalImportedPlacementFeatureWarning.MissingMachine", machineNameGeneric ?? machineDescriptorLong) + Environment.NewLine;
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            //Material aus THC prüfen
                                            MaterialBlockTypeDescriptor? preCheckMaterialBlockTypeInstance = Nesting.MaterialBlockTypeProvider.CreateMaterialDescriptorInstance(machineDescriptor, materialDescriptor, slotIndex);
                                            // A null instance means the resolved machine can't
                                            // offer this descriptor in the stored slot. It leads
                                            // to a skip only under the same require-machine
                                            // setting.
                                            if (preCheckMaterialBlockTypeInstance == null)
                                            {
                                                if (DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementRequireAvailableMachineInFullNesting)
                                                {
                                                    notificationWarnings += Translation.StringFormat("ExternalImportedPlacementFeatureWarning.UnknownMaterialDescriptor", materialDescriptor + " (" + (machineNameGeneric ?? machineDescriptorLong) + ")") + Environment.NewLine;
                                                    continue;
                                                }
                                            }
                                            else
                                            {
                                                // A mismatch needs a non-blank stored holder, names
                                                // differing ignoring case, and exactly one of the
                                                // two being empty. Because the stored name is
                                                // non-blank, this only fires when the descriptor has
                                                // no holder. Example: "A" vs "" → skip; "A" vs "B" →
                                                // no mismatch here.
                                                if (!string.IsNullOrWhiteSpace(holderName) &&
                                                    !string.Equals(preCheckMaterialBlockTypeInstance.HolderConfigurationName, holderName, StringComparison.InvariantCultureIgnoreCase) &&
                                                    string.IsNullOrEmpty(preCheckMaterialBlockTypeInstance.HolderConfigurationName) != string.IsNullOrEmpty(holderName))
                                                {
                                                    if (DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementRequireAvailableMachineInFullNesting)
                                                    {
                                                        notificationWarnings += Translation.StringFormat("ExternalImportedPlacementFeatureWarning.HolderNameMismatch", holderName) + " (" + (machineNameGeneric ?? machineDescriptorLong) + ")" + Environment.NewLine;
                                                        continue;
                                                    }
                                                }

                                                // break rather than continue: once a support-holder
                                                // material shows up in a multi-reconstruction
                                                // import, this one and every later one are left out.
                                                // Execution then moves on to the post-loop code.
                                                if (preCheckMaterialBlockTypeInstance.IsSupportHolderMaterial &&
                                                    DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementSingleToothBlankSkipMultiToothImport &&
                                                    recsToProcess.Count > 1)
                                                {
                                                    break; //stop processing any further blanks with only support material in multi-tooth import mode - must be created manually
                                                }
                                            }
                                        }
                                    }

                                    // The question is asked at most once, because askUser is
                                    // cleared right after the first reconstruction reaches this
                                    // point. Answering No clears res, which may already hold
                                    // earlier reconstructions, and returns the empty list. The
                                    // finally block still shows the gathered warnings and
                                    // refreshes the GUI.
                                    if (askUser && DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementAskUser &&
                                        SolverenMessageBox.Show(Translation["ExternalImportedPlacementFeatureQuestion"] + Environment.NewLine,
                                                                Translation["Nesting"],
                                                                MessageBoxButton.YesNo) == MessageBoxResult.No)
                                    {
                                        res.Clear();
                                        return res; //not allowed or rejected
                                    }
                                    askUser = false;

                                    // A blank from a preform placement, or one without a
                                    // descriptor instance, is discarded by clearing the nesting
                                    // before a new blank is chosen. A regular blank with a
                                    // descriptor stays loaded and is reused below.
                                    if (m_Nesting.MaterialBlock != null)
                                    {
                                        if (m_Nesting.MaterialBlock.PreformPlacementUsed || m_Nesting.MaterialBlock.MaterialDescriptorInstance == null)
                                        {
                                            m_Nesting.Clear(); //Restore GUI to defaults, cancel possible previous preform placement or empty no-length blank
                                        }
                                    }

                                    // A missing machine, or one differing from the remembered
                                    // machine, leaves the selector unchanged and adds a warning.
                                    // Example: remembered M1 and imported M2 found → a warning,
                                    // the selector stays on M1, and machineDescriptor remains M2
                                    // for the descriptor steps below.
                                    if (machineDescriptor == null || (toolpathMachineOfLoadedBlank != null && toolpathMachineOfLoadedBlank != machineDescriptor))
                                    {
                                        stabilizerActivationRequired = true;
                                        notificationWarnings += Translation.StringFormat("ExternalImportedPlacementFeatureWarning.MissingMachine", machineNameGeneric ?? machineDescriptorLong) + Environment.NewLine;
                                    }
                                    else
                                    {
                                        cncMachineSelector.SelectedMachine = machineDescriptor;
                                    }

                                    // Without a resolved machine the remembered one fills in,
                                    // which can itself be null. Nesting.CurrentMachineDescriptor
                                    // is the last fallback once a descriptor is known.
                                    if (machineDescriptor == null)
                                    {
                                        machineDescriptor = toolpathMachineOfLoadedBlank;
                                    }

                                    //Ermittle ob Nochmal nachgefragt werden muss
                                    if (Nesting.MaterialBlock != null && Nesting.MaterialBlock.MaterialDescriptorInstance != null)
                                    {
                                        // Recorded from the blank loaded before any new one is
                                        // chosen. If no blank with a descriptor instance is
                                        // loaded, the value from an earlier iteration (initially
                                        // false) stays. It later decides whether stored colors may
                                        // replace the blank's color.
                                        existingBlankHasMaterialColor = !string.IsNullOrWhiteSpace(Nesting.MaterialBlock.MaterialColor);
                                    }

                                    //neu einlesen, da nach dem Reset ggf. gewählte Blank/BlankType zurückgesetzt wurden. Sie müssen aber im weiteren Verlauf zur Auswahl angeboten werden
                                    string blankColorName = rec.GetMeshData_String(keyPrefix + "BlankColorName" + samePostFixForAllKeys);
                                    // Both stored color names are tried later as preselection and
                                    // color lookup. When the stored lot number is blank, the
                                    // configured default lot number is preselected instead.
                                    string materialColor = rec.GetMeshData_String(keyPrefix + "MaterialColor" + samePostFixForAllKeys);
                                    string materialBlockID = rec.GetMeshData_String(keyPrefix + "BlankMateriaBlockLotNr" + samePostFixForAllKeys);

                                    //try to refine descriptor, maybe there is a special one (for special colors) for it
                                    MaterialBlockTypeDescriptor? materialBlockTypeInstance = Nesting.MaterialBlockTypeProvider.GetMaterialDescriptorByName(materialDescriptor);

                                    // This flag is passed as forceAssignedBlank when placing. It
                                    // starts true only for an unknown descriptor, and every
                                    // warning path below (proxy conversion, slot or holder
                                    // mismatch, a different existing blank) sets it true again.
                                    bool materialBlockMatchesToolpathMachine = (materialBlockTypeInstance == null); //if we did not even import the blank, then it does not matter at all which machine you use

                                    double? materialBlockWidth = rec.GetMeshData_Double(keyPrefix + "BlankWidth" + samePostFixForAllKeys);
                                    double? materialBlockLength = rec.GetMeshData_Double(keyPrefix + "BlankLength" + samePostFixForAllKeys);
                                    double? materialBlockHeight = rec.GetMeshData_Double(keyPrefix + "BlankHeight" + samePostFixForAllKeys);
                                    // All four values are optional. Missing dimensions are filled
                                    // from the descriptor below, and a missing scale factor
                                    // becomes NaN in the check further down.
                                    double? materialBlockScaleFactor = rec.GetMeshData_Double(keyPrefix + "BlankScaleFactor" + samePostFixForAllKeys);

                                    DentalNesting.NestingScaleFactorDisplayType? materialBlockScaleFactorPreferedDisplayType = null;
                                    bool materialBlockScaleFactorMustBeConfirmed = true;
                                    bool materialBlockScaleFactorForceReenter = false;
                                    // A missing entry yields -1. Only a non-negative value that is
                                    // defined in the enum becomes the preferred display type; any
                                    // other value leaves it null.
                                    int materialBlockScaleFactorPreferedDisplayTypeInt = rec.GetMeshData_Int(keyPrefix + "BlankScaleFactorPreferedDisplayType" + samePostFixForAllKeys) ?? -1;
                                    if ((materialBlockScaleFactorPreferedDisplayTypeInt >= 0) && Enum.IsDefined(typeof(DentalNesting.NestingScaleFactorDisplayType), materialBlockScaleFactorPreferedDisplayTypeInt))
                                    {
                                        materialBlockScaleFactorPreferedDisplayType = (DentalNesting.NestingScaleFactorDisplayType)materialBlockScaleFactorPreferedDisplayTypeInt;
                                    }

                                    // A null scale factor turns into NaN here and takes the else
                                    // branch. With a readable factor in the visible GUI, a
                                    // missing, zero or negative "entered by user" flag forces
                                    // re-entry, and the setting decides confirmation. Hidden mode
                                    // never asks for it.
                                    if (!double.IsNaN(materialBlockScaleFactor ?? double.NaN))
                                    {
                                        if (!IsHiddenNestingGUIMode)
                                        {
                                            int materialBlockScaleFactorEnteredByUser = rec.GetMeshData_Int(keyPrefix + "BlankScaleFactorWasEnteredByUser" + samePostFixForAllKeys) ?? -1;
                                            if (materialBlockScaleFactorEnteredByUser < 1)
                                            {
                                                materialBlockScaleFactorForceReenter = true;
                                            }

                                            materialBlockScaleFactorMustBeConfirmed = DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementBlankScaleFactorMustBeConfirmedInStandardNesting;
                                        }
                                        else
                                        {
                                            materialBlockScaleFactorMustBeConfirmed = false;
                                        }

                                        if (materialBlockScaleFactorMustBeConfirmed)
                                        {
                                            // Disabling the reuse of empty library blanks gives
                                            // the creator dialog a chance to show the factor.
                                            // Because this overwrites the parameter, it also holds
                                            // for all later reconstructions in this call.
                                            allowToFindSuitableExistingEmptyBlanks = false;
                                        }
                                    }
                                    else //ScaleFactor not readable, cannot use it
                                    {
                                        materialBlockScaleFactorMustBeConfirmed = true; //if false then CNC workflow would go on without chance to review!
                                        materialBlockScaleFactorForceReenter = true;
                                    }

                                    // Dimensions missing from the file are taken from the named
                                    // descriptor. Values present in the file are kept at this
                                    // point.
                                    if (materialBlockTypeInstance != null)
                                    {
                                        if (materialBlockWidth == null)
                                        {
                                            materialBlockWidth = materialBlockTypeInstance.Width;
                                        }
                                        if (materialBlockLength == null)
                                        {
                                            materialBlockLength = materialBlockTypeInstance.Length;
                                        }
                                        if (materialBlockHeight == null)
                                        {
                                            materialBlockHeight = materialBlockTypeInstance.Height;
                                        }
                                    }

                                    //see if real material is something else and adapt
                                    bool materialBlockWasConvertedFromNestingInCAD = false;
                                    // A descriptor that names a proxy target is resolved through
                                    // the provider using the current dimensions. If that lookup
                                    // returns null, the instance becomes null and the next block
                                    // retries with the raw descriptor string.
                                    if (materialBlockTypeInstance != null && !string.IsNullOrWhiteSpace(materialBlockTypeInstance.UseForNestingInCADAsProxyFor))
                                    {
                                        materialBlockTypeInstance = Nesting.MaterialBlockTypeProvider.GetMaterialDescriptorFromNestingInCADAsProxy(materialBlockTypeInstance.UseForNestingInCADAsProxyFor, materialBlockHeight, materialBlockWidth, materialBlockLength, null);
                                        if (materialBlockTypeInstance != null)
                                        {
                                            materialBlockWasConvertedFromNestingInCAD = true;
                                        }
                                    }
                                    if (materialBlockTypeInstance == null) //could not use proxy from "readable descriptor without dimensions", try to find the nesting in CAD proxy from the dimensions in file first
                                    {
                                        // The raw descriptor string and the file dimensions are
                                        // tried as the proxy key. This covers descriptors the
                                        // library does not know by name.
                                        materialBlockTypeInstance = Nesting.MaterialBlockTypeProvider.GetMaterialDescriptorFromNestingInCADAsProxy(materialDescriptor, materialBlockHeight, materialBlockWidth, materialBlockLength, null);
                                        if (materialBlockTypeInstance != null)
                                        {
                                            materialBlockWasConvertedFromNestingInCAD = true;
                                        }
                                    }
                                    // After a proxy conversion, descriptor name and all three
                                    // dimensions come from the target. Example: a file width of 98
                                    // is replaced by the target's own width if the two differ.
                                    if (materialBlockWasConvertedFromNestingInCAD)
                                    {
                                        materialBlockMatchesToolpathMachine = true; //if we did not even import the blank, then it does not matter at all which machine you use
                                        materialDescriptor = materialBlockTypeInstance!.MaterialDescriptor; //update real descriptor from proxy
                                        materialBlockWidth = materialBlockTypeInstance.Width; //update again, if it is now the default destination width from nesting
                                        materialBlockLength = materialBlockTypeInstance.Length;
                                        materialBlockHeight = materialBlockTypeInstance.Height;
                                    }

                                    MaterialBlockTypeDescriptor? materialBlockTypeInstanceMatchingMachine = null;
                                    // An unknown descriptor adds a warning and loads no blank. The
                                    // reconstruction can still be placed further down if a blank
                                    // is already loaded.
                                    if (materialBlockTypeInstance == null)
                                    {
                                        notificationWarnings += Translation.StringFormat("ExternalImportedPlacementFeatureWarning.UnknownMaterialDescriptor", materialDescriptor) + Environment.NewLine;
                                        materialBlockMatchesToolpathMachine = true; //if we did not even import the blank, then it does not matter at all which machine you use
                                    }
                                    else
                                    {
                                        if (machineDescriptor == null)
                                        {
                                            machineDescriptor = Nesting.CurrentMachineDescriptor;
                                        }
                                        // The exact stored slot is tried first. If that fails, a
                                        // second attempt allows a slot mismatch, and the slot
                                        // warning is added whether or not that attempt returns an
                                        // instance.
                                        materialBlockTypeInstanceMatchingMachine = Nesting.MaterialBlockTypeProvider.CreateMaterialDescriptorInstance(machineDescriptor, materialDescriptor, slotIndex);
                                        if (materialBlockTypeInstanceMatchingMachine == null)
                                        {
                                            materialBlockTypeInstanceMatchingMachine = Nesting.MaterialBlockTypeProvider.CreateMaterialDescriptorInstance(machineDescriptor, materialDescriptor, slotIndex, expectedSlotIsMissingAllowMismatch: true);
                                            notificationWarnings += Translation.StringFormat("ExternalImportedPlacementFeatureWarning.SlotMismatch", slotIndex) + Environment.NewLine;
                                            materialBlockMatchesToolpathMachine = true; //if we did not even import the blank, then it does not matter at all which machine you use
                                        }
                                        // Unlike the pre-check, this comparison is case-sensitive
                                        // and accepts an empty stored holder. Example: stored ""
                                        // against descriptor holder "X" → exactly one is empty →
                                        // warning. Two different non-empty names produce no
                                        // warning.
                                        if (materialBlockTypeInstanceMatchingMachine != null && holderName != null && !string.Equals(materialBlockTypeInstanceMatchingMachine.HolderConfigurationName, holderName) && string.IsNullOrEmpty(materialBlockTypeInstanceMatchingMachine.HolderConfigurationName) != string.IsNullOrEmpty(holderName))
                                        {
                                            notificationWarnings += Translation.StringFormat("ExternalImportedPlacementFeatureWarning.HolderNameMismatch", holderName) + Environment.NewLine;
                                            materialBlockMatchesToolpathMachine = true; //if we did not even import the blank, then it does not matter at all which machine you use
                                        }
                                    }

                                    // A blank is loaded or created only with a machine-specific
                                    // instance. Without one, placement depends on a blank that is
                                    // already loaded.
                                    if (materialBlockTypeInstanceMatchingMachine != null)
                                    {
                                        if (m_Nesting.MaterialBlock != null)
                                        {
                                            // An existing blank is kept even when its descriptor
                                            // differs; only a warning is added. This comparison is
                                            // case-sensitive, while the updateNesting check below
                                            // ignores case.
                                            if (m_Nesting.MaterialBlock.MaterialDescriptor != materialDescriptor)
                                            {
                                                notificationWarnings += Translation.StringFormat("ExternalImportedPlacementFeatureWarning.WarningUsingExistingBlank", materialDescriptor, m_Nesting.MaterialBlock.MaterialDescriptor) + Environment.NewLine;
                                                materialBlockMatchesToolpathMachine = true; //if we did not even import the blank, then it does not matter at all which machine you use
                                            }
                                        }
                                        else
                                        {
                                            //Fallback - Blank - Auswahl!
                                            if (_MaterialBlockLibrary == null)
                                            {
                                                // Thrown inside the outer try, so it is logged by
                                                // the catch, null is returned, and the finally block
                                                // still runs.
                                                throw new Exception("MaterialBlockLibrary  null");
                                            }
                                            // Waits for asynchronous loading so Entries is
                                            // complete before it is searched.
                                            _MaterialBlockLibrary.WaitLoadingAsyncToFinishIfRunning();
                                            MaterialBlockLibraryEntry? chosenMaterialBlockLibraryEntry = null;
                                            // Reuse requires the same descriptor (ignoring case)
                                            // and no queue files, saved parts or CNC files. The
                                            // entry must also not be done, legacy or a prototype,
                                            // and must have a descriptor instance. Null queue or
                                            // part lists exclude an entry, while null CNC files
                                            // are accepted. The newest material file is tried
                                            // first.
                                            if (allowToFindSuitableExistingEmptyBlanks)
                                            {
                                                foreach (var mbl in _MaterialBlockLibrary.Entries.Where(me =>
                                                                                                    string.Equals(me.MaterialDescriptor, materialDescriptor, StringComparison.InvariantCultureIgnoreCase) &&
                                                                                                    me.NestingQueueFileNames != null && me.NestingQueueFileNames.Count == 0 &&
                                                                                                    me.SaveFileNamesOfParts != null && me.SaveFileNamesOfParts.Count == 0 &&
                                                                                                    (me.CNCFileNames == null || me.CNCFileNames.Count == 0) &&
                                                                                                    !me.IsMarkedAsDone && !me.IsMarkedAsLegacy && !me.IsPrototype &&
                                                                                                    me.MaterialDescriptorInstance != null)
                                                                                            .OrderByDescending(me => me.MaterialFileDateUTC))
                                                {
                                                    // An entry is passed over when any entry sharing its
                                                    // material block ID is marked done.
                                                    var listOfJobsWithThatBlank = _MaterialBlockLibrary.FindEntriesByMaterialBlockID(mbl.MaterialBlockID);
                                                    if (listOfJobsWithThatBlank != null && listOfJobsWithThatBlank.Count > 0)
                                                    {
                                                        if (listOfJobsWithThatBlank.Any(o => o.IsMarkedAsDone))
                                                        {
                                                            continue; //at least one of them is done and not cleaned up
                                                        }
                                                    }

                                                    double currentReconstructionScaleFactor = materialBlockScaleFactor ?? double.NaN;
                                                    // Missing, NaN or non-positive factors count as 1 on
                                                    // both sides. Example: reconstruction factor null
                                                    // and blank factor 0 → 1 vs 1 → match. 1.0 vs
                                                    // 1.00002 → difference 0.00002 is not below 0.00001
                                                    // → no match.
                                                    if (double.IsNaN(currentReconstructionScaleFactor) || currentReconstructionScaleFactor <= 0d) currentReconstructionScaleFactor = 1d;
                                                    double currentBlankScaleFactor = mbl.ScaleFactor;
                                                    if (double.IsNaN(currentBlankScaleFactor) || currentBlankScaleFactor <= 0d) currentBlankScaleFactor = 1d;
                                                    if (Math.Abs(currentReconstructionScaleFactor - currentBlankScaleFactor) < 0.00001d)
                                                    {
                                                        chosenMaterialBlockLibraryEntry = mbl;
                                                        break;
                                                    }
                                                }
                                            }

                                            if (chosenMaterialBlockLibraryEntry != null)
                                            {
                                                bool abortWholeNesting = false;
                                                // Loads the found entry through the library view's
                                                // load handler with the resolved machine. If the
                                                // handler requests an abort, null is returned and
                                                // the finally block still runs.
                                                _NestingMaterialBlockLibraryView_NestingMaterialBlockLibraryViewOnLoadEvent(chosenMaterialBlockLibraryEntry, machineDescriptor, ref abortWholeNesting);
                                                if (abortWholeNesting)
                                                {
                                                    return null;
                                                }
                                            }

                                            // The creator is used when no entry was found, or when
                                            // loading the entry left no blank in the nesting.
                                            if (chosenMaterialBlockLibraryEntry == null || Nesting.MaterialBlock == null)
                                            {
                                                // Every stored value is handed over as a
                                                // preselection, so the dialog opens on the imported
                                                // descriptor, slot, holder, colors, lot number and
                                                // scale factor.
                                                var materialBlockCreator = new NestingMaterialBlockCreator(_MaterialBlockLibrary, machineDescriptor, true, NestingGUIHiddenMode);
                                                materialBlockCreator.PreselectionForMaterialTypeDescriptor = materialDescriptor;
                                                materialBlockCreator.PreselectionForMateriaSlotId = slotIndex;
                                                materialBlockCreator.PreselectionForHolderName = holderName;
                                                materialBlockCreator.PreselectionForColor = blankColorName;
                                                materialBlockCreator.PreselectionForColor2 = materialColor;
                                                // Auto-accept needs the setting, plus either hidden
                                                // mode or no full-nesting override disabling
                                                // automatic creation.
                                                materialBlockCreator.PreselectAutoAccept = DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementBlankCreationAutoAccept &&
                                                                                           (IsHiddenNestingGUIMode || !DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementBlankCreationAutoDisabledInFullNesting);
                                                materialBlockCreator.OverrideMaterialBlockLotNrEnabledAndRequired = DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementBlankOverrideMaterialBlockLotNrEnabledAndRequired;
                                                materialBlockCreator.PreselectionForLotNr = !string.IsNullOrWhiteSpace(materialBlockID) ? materialBlockID : DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementBlankOverrideMaterialBlockLotNrDefault;
                                                materialBlockCreator.PreselectionForScaleFactor = materialBlockScaleFactor;
                                                materialBlockCreator.PreselectionForScaleFactorDisplayType = materialBlockScaleFactorPreferedDisplayType;
                                                materialBlockCreator.PreselectionForScaleFactorMustBeConfirmed = materialBlockScaleFactorMustBeConfirmed;
                                                materialBlockCreator.PreselectionForScaleFactorForceReenter = materialBlockScaleFactorForceReenter;
                                                materialBlockCreator.prototypesView.CurrentMachineDescriptor = machineDescriptor;
                                                // The prototype list is filtered by machine only
                                                // when a machine is known.
                                                materialBlockCreator.prototypesView.FilterByMachine = machineDescriptor != null;
                                                materialBlockCreator.prototypesView.SetReconstructionMaterials(recs, updateGUI: true);
                                                if (_NestingMaterialBlockLibraryView != null)
                                                {
                                                    materialBlockCreator.prototypesView.MaxConstructionHeight = _NestingMaterialBlockLibraryView.MaxConstructionHeight;
                                                }
                                                // The order matters here. The height-filter flag is
                                                // set before RefreshFilter so the filter uses the
                                                // max construction height. The refresh is called by
                                                // hand because the control isn't shown yet, and
                                                // visual refreshes are turned back on afterwards.
                                                materialBlockCreator.prototypesView.ActivateMaxConstructionHeightUsedInFilterOnReconstructionHeightChange = true; //later during the filtering, which will be triggered in a few lines, all have now things set properly
                                                materialBlockCreator.prototypesView.RefreshFilter(); //it cannot happen automatically, we are not yet active as visible GUI control
                                                materialBlockCreator.prototypesView.IgnoreVisualRefreshes = false;
                                                materialBlockCreator.UpdateCurrentReconstructionInfo();

                                                // The shared field is reset before subscribing to
                                                // the accept event and is read below as the
                                                // acceptance signal. A value left at null or false
                                                // counts as not accepted.
                                                _mc_InitExternalImportedPlacementIfPossible_NestingMaterialBlockCreatorAcceptEventUseNowInNesting = null;
                                                materialBlockCreator.NestingMaterialBlockCreatorAcceptEvent += mc_InitExternalImportedPlacementIfPossible_NestingMaterialBlockCreatorAcceptEvent;
                                                DentalToolWindow matBlockCreatorToolWindow = new DentalToolWindow(ContainerWindowAsOwnerForDentalToolWindowDisplay,
                                                                                                                        Scene,
                                                                                                                        materialBlockCreator,
                                                                                                                        Translation["Nesting.MaterialBlockSelector"],
                                                                                                                        "NestingMaterialBlockSelector",
                                                                                                                        true);

                                                // Applying the preselection can already lead to
                                                // acceptance. In that case the dialog is never shown
                                                // and the tool window is disposed right away.
                                                materialBlockCreator.ApplyPreselection(materialBlockCreator.SelectedEntryDescriptor != null);
                                                if (!_mc_InitExternalImportedPlacementIfPossible_NestingMaterialBlockCreatorAcceptEventUseNowInNesting.GetValueOrDefault(false))
                                                {
                                                    var nestingMaterialBlockCreatorAcceptEnabled = materialBlockCreator.UpdateAcceptEnabled(isPaint: false, showErrorMessage: true);
                                                    // The dialog is shown only when accept isn't enabled
                                                    // or the creator requires user interaction. If
                                                    // accept is enabled, no interaction is required and
                                                    // acceptance has still not happened, no dialog
                                                    // appears and the failure branch below is taken.
                                                    if (nestingMaterialBlockCreatorAcceptEnabled.GetValueOrDefault(false) == false || materialBlockCreator.RequireUserInteraction == true)
                                                    {
                                                        if (!_mc_InitExternalImportedPlacementIfPossible_NestingMaterialBlockCreatorAcceptEventUseNowInNesting.GetValueOrDefault(false))
                                                        {
                                                            // The wait cursor is switched off while the modal
                                                            // dialog is open.
                                                            using (new HourGlassHolder.TemporaryDisabledLock())
                                                            {
                                                                matBlockCreatorToolWindow.ShowDialog();
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    matBlockCreatorToolWindow.Dispose(); //it is bound to be destroyed anyway after its next cycle, but who knows when now (no dispose by outer object)
                                                }

                                                // Without acceptance a warning is added and res is
                                                // returned, possibly holding earlier
                                                // reconstructions. The remaining reconstructions are
                                                // not processed.
                                                if (!_mc_InitExternalImportedPlacementIfPossible_NestingMaterialBlockCreatorAcceptEventUseNowInNesting.GetValueOrDefault(false))
                                                {
                                                    notificationWarnings += Translation.StringFormat("ExternalImportedPlacementFeatureWarning.BlankCreationFailed") + Environment.NewLine;
                                                    return res; //nicht weitermachen
                                                }
                                            }

                                            // Example: no machine mismatch, no proxy conversion,
                                            // and a loaded blank "abc" against descriptor "ABC" →
                                            // true. Any of those failing → false, and later
                                            // iterations can't raise it back.
                                            if (updateNesting == null || updateNesting == true)
                                            {
                                                updateNesting = !stabilizerActivationRequired && !materialBlockWasConvertedFromNestingInCAD && Nesting.MaterialBlock != null &&
                                                                 string.Equals(Nesting.MaterialBlock.MaterialDescriptor, materialDescriptor, StringComparison.InvariantCultureIgnoreCase);
                                            }
                                            blankWasLoadedOrCreated = true;
                                        }
                                    }

                                    // The GUI is refreshed after the blank change and before
                                    // placing, so the slot update below works on the current
                                    // state.
                                    UpdateGUIFromNesting();

                                    List<Support> addedSupportsByImportOp = new List<Support>();
                                    if (Nesting.MaterialBlock != null)
                                    {
                                        // The stored slot id and holder are applied to the loaded
                                        // blank. The blank is checked again afterwards, because
                                        // the placement steps depend on it still being present.
                                        UpdateSlotSelection(slotIndex, holderName, null);
                                        if (Nesting.MaterialBlock != null)
                                        {
                                            if (Nesting.MaterialBlock.MaterialDescriptorInstance != null)
                                            {
                                                //check/restore material color
                                                MaterialBlockTypeDescriptor mb = Nesting.MaterialBlock!.MaterialDescriptorInstance;
                                                // The stored color is restored when the previous
                                                // blank had no color, when the current blank has
                                                // none, or when the protecting setting is off.
                                                if (!existingBlankHasMaterialColor || string.IsNullOrWhiteSpace(Nesting.MaterialBlock.MaterialColor) || !DentalData.Config.ApplicationSettings.NestingAlwaysPreselectAColorIfMaterialColorListIsPresentButNotWithExistingBlankThatHasColor)
                                                {
                                                    if (Nesting.MaterialBlock.MaterialColorTypeIsConfigurable || (mb.MaterialColorList != null && mb.MaterialColorList.Count > 0))
                                                    {
                                                        // Lookup order: stored blank color name, then
                                                        // material color, then the main color when the
                                                        // setting demands a color and the list is non-empty.
                                                        // The result is written to both the descriptor
                                                        // instance and the block.
                                                        MaterialBlockColorType? foundMaterialColor = mb.FindColorByColorName(blankColorName);
                                                        if (foundMaterialColor == null)
                                                        {
                                                            foundMaterialColor = mb.FindColorByColorName(materialColor);
                                                        }
                                                        if (foundMaterialColor == null && DentalData.Config.ApplicationSettings.NestingAlwaysPreselectAColorIfMaterialColorListIsPresent && mb.MaterialColorList != null && mb.MaterialColorList.Count > 0)
                                                        {
                                                            foundMaterialColor = mb.MaterialColorTypeMain;
                                                        }
                                                        if (foundMaterialColor != null)
                                                        {
                                                            mb.MaterialColor = foundMaterialColor.ColorName;
                                                            Nesting.MaterialBlock.MaterialColor = foundMaterialColor.ColorName;
                                                        }
                                                    }
                                                }

                                                //does it have supports?
                                                int supportCount = rec.GetMeshData_Int(keyPrefix + "SupportCount" + samePostFixForAllKeys) ?? -1;
                                                // A missing count reads as -1 and keeps existing
                                                // supports. Any positive count removes them before
                                                // the stored ones are rebuilt.
                                                if (supportCount > 0) //delete all existing
                                                {
                                                    rec.DeleteSupports(); //remove all existing, clear everything - it will be filled with the new ones in following code
                                                }

                                                // The current transform is baked into the mesh
                                                // before the reconstruction is added and placed.
                                                rec.ApplyTransformationToMesh();
                                                List<KeyValuePair<ViewerObject, Matrix4>>? supportShapesWithMatrix = null;

                                                // Passed support shapes raise the count when there
                                                // are more of them than stored entries. Example:
                                                // stored 2 and 3 shapes → 3 iterations. The third
                                                // finds no stored start point, throws, and is
                                                // reported as support 3.
                                                if (supportShapesWithMatrixToReco != null && supportShapesWithMatrixToReco.Count > 0 &&
                                                    supportShapesWithMatrixToReco.TryGetValue(rec, out supportShapesWithMatrix) && supportShapesWithMatrix?.Count > 0)
                                                {
                                                    supportCount = Math.Max(supportShapesWithMatrix.Count, supportCount);
                                                }

                                                //first set scene coordiantes (adding it to nesting moves it to the first material block by default as well)
                                                if (!rec.IsAddedToNesting)
                                                {
                                                    // The IsAddedToNesting check prevents adding twice.
                                                    // With supports, alignment is turned off (false);
                                                    // otherwise null is passed.
                                                    Nesting.AddReconstruction(rec, doABarcodeSearch: true, addToOtherNestingExecutionDependentLists: true, alignToWorldXYAndMoveIntoBlank: supportCount > 0 ? false : null);
                                                }
                                                // The reconstruction counts as a result even if
                                                // placing by matrix fails below; that failure only
                                                // adds a warning and sets updateNesting to false.
                                                res.Add(rec);

                                                Matrix4 blankMatrix = rec.GetMeshData_Matrix4(keyPrefix + "BlankMatrix" + samePostFixForAllKeys) ?? Matrix4.Zero;
                                                bool blankMatrixLoaded = false;
                                                // A missing matrix reads as Zero and is never
                                                // applied. Only an explicit true result of the
                                                // placement counts as loaded, so null counts as
                                                // failure.
                                                if (!blankMatrix.isNaN_Or_Infinity && !blankMatrix.isZero)
                                                {
                                                    blankMatrixLoaded = Nesting.PlaceReconstructionAccordingToExternalImportedNestingInformation(rec, updateGUI: null, forceAssignedBlank: materialBlockMatchesToolpathMachine) == true;
                                                }

                                                if (!blankMatrixLoaded)
                                                {
                                                    notificationWarnings += Translation.StringFormat("ExternalImportedPlacementFeatureWarning.BlankGenericMatrixMissing") + Environment.NewLine;
                                                    // When no blank matrix could be applied, the stored
                                                    // supports are not rebuilt at all.
                                                    updateNesting = false; //somethign missing - Execute CNC and user jump should not happen, all must be checked in Nesting and Plaement page
                                                }
                                                else
                                                {
                                                    //apply scene coordiantes from generic TLC matrix
                                                    for (int supportIndex = 0; supportIndex < supportCount; supportIndex++)
                                                    {
                                                        // Each support has its own try, so one failing index
                                                        // adds a warning and logs a session event without
                                                        // stopping the others. Indices are shown one-based.
                                                        try
                                                        {
                                                            // Point keys put the index before the suffix, giving
                                                            // a double underscore. Example: index 0 →
                                                            // "SubObject_ExternalImportedNesting_SupportStartPoint_0__0".
                                                            Vec3 supportStartPoint = rec.GetMeshData_Point(keyPrefix + "SupportStartPoint_" + supportIndex.ToString() + "_" + samePostFixForAllKeys, true) ?? Vec3.NaN;
                                                            if (supportStartPoint.isNaN_Or_Infinity)
                                                            {
                                                                throw new Exception("SupportStartPoint is NaN");
                                                            }

                                                            Vec3 supportEndPoint = rec.GetMeshData_Point(keyPrefix + "SupportEndPoint_" + supportIndex.ToString() + "_" + samePostFixForAllKeys, true) ?? Vec3.NaN;
                                                            if (supportEndPoint.isNaN_Or_Infinity)
                                                            {
                                                                supportEndPoint = rec.GetMeshData_Point(keyPrefix + "SupportEndoint_" + supportIndex.ToString() + "_" + samePostFixForAllKeys, true) ?? Vec3.NaN; //deprecated old spelling!
                                                            }
                                                            if (supportEndPoint.isNaN_Or_Infinity)
                                                            {
                                                                throw new Exception("SupportEndPoint is NaN");
                                                            }

                                                            // The diameter defaults to 0 and the allow flag to
                                                            // 0. Any positive allow flag sets the
                                                            // reconstruction-wide permission, and nothing here
                                                            // resets it.
                                                            double supportDiameter = rec.GetMeshData_Double(keyPrefix + "SupportDiameter_" + supportIndex.ToString() + "_" + samePostFixForAllKeys) ?? 0.0d;
                                                            int supportAllowBelowPreparation = rec.GetMeshData_Int(keyPrefix + "SupportAllowBelowPreparation_" + supportIndex.ToString() + "_" + samePostFixForAllKeys) ?? 0;
                                                            if (supportAllowBelowPreparation > 0)
                                                            {
                                                                rec.AllowSupportToPreparationArea = true;
                                                            }

                                                            // A shape is created only when the passed list has
                                                            // an entry for this index; otherwise the support is
                                                            // built without a shape.
                                                            ViewerObject? newSupportShape = supportShapesWithMatrix != null && supportIndex < supportShapesWithMatrix.Count ? new ViewerObject(rec.Viewer) : null;
                                                            try
                                                            {
                                                                if (newSupportShape != null)
                                                                {
                                                                    var sourceSupportShape = supportShapesWithMatrix![supportIndex].Key;

                                                                    // The copy starts from the source's world matrix and
                                                                    // mesh. It is then post-multiplied by the passed
                                                                    // matrix combined with the stored starting matrix
                                                                    // and the reconstruction's world matrix.
                                                                    newSupportShape.MatrixToWorld = sourceSupportShape.MatrixToWorld;
                                                                    newSupportShape.CopyMeshFrom(sourceSupportShape);

                                                                    Matrix4 supportMatrix = supportShapesWithMatrix[supportIndex].Value;

                                                                    // The ! relies on the starting matrix having been
                                                                    // stored at the top of this iteration.
                                                                    Matrix4 m_workOnExisting_importStartingMatrixOfInputReconstruction = rec.GetMeshData_Matrix4(meshdatakey_workOnExisting_startingLastImportOperationMatrix)!.Value * rec.MatrixToWorld;
                                                                    supportMatrix *= m_workOnExisting_importStartingMatrixOfInputReconstruction;

                                                                    if (!supportMatrix.isNaN_Or_Infinity && !supportMatrix.isZero && !supportMatrix.isZero)
                                                                    {
                                                                        newSupportShape.MatrixToWorld *= supportMatrix;
                                                                    }
                                                                    // The combined transform is baked into the copied
                                                                    // mesh before the support is built from it.
                                                                    newSupportShape.ApplyTransformationToMesh();
                                                                }

                                                                // The temporary shape is disposed in finally whether
                                                                // or not the support is added.
                                                                Support newSupport = new Support(Nesting, rec, supportStartPoint, Nesting.MaterialBlock, supportEndPoint, supportDiameter,
                                                                                                applyEndPosOffsetForRotation: true, supportShapeForTypeOnEndPoint: newSupportShape);

                                                                // A support that produced no triangles is dropped
                                                                // silently, without a warning.
                                                                if (newSupport.TriangleCount > 0)
                                                                {
                                                                    Nesting.AddSupport(newSupport);

                                                                    // The stored percentage is applied only when present
                                                                    // and not NaN. Nesting settings are applied first,
                                                                    // and the stored value overrides them only when the
                                                                    // rounded values differ. Example: stored 40.4 and
                                                                    // settings 40 → kept at 40. Stored 55 and settings
                                                                    // 40 → set to 55 and marked user-defined.
                                                                    double? disconnectAfterMillingPercentage = rec.GetMeshData_Double(keyPrefix + "SupportDisconnectAfterMillingPercentage_" + supportIndex.ToString() + "_" + samePostFixForAllKeys);
                                                                    if (disconnectAfterMillingPercentage != null && !double.IsNaN(disconnectAfterMillingPercentage!.Value))
                                                                    {
                                                                        newSupport.DisconnectAfterMillingSetFromNestingSettings(disconnectAfterMillingPercentage != null, userDefined: true);
                                                                        double supportDisconnectAfterMillingPercentage = newSupport.DisconnectAfterMillingPercentage;
                                                                        if (double.IsNaN(supportDisconnectAfterMillingPercentage) || Math.Round(supportDisconnectAfterMillingPercentage) != Math.Round(disconnectAfterMillingPercentage!.Value))
                                                                        {
                                                                            newSupport.DisconnectAfterMillingPercentage = disconnectAfterMillingPercentage!.Value;
                                                                            newSupport.DisconnectParamsWhereDefinedByUserMark();
                                                                        }
                                                                    }

                                                                    // Supports added here are kept out of the forced
                                                                    // update after support creation below.
                                                                    addedSupportsByImportOp.Add(newSupport);
                                                                }
                                                            }
                                                            finally
                                                            {
                                                                newSupportShape?.Dispose();
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // The full exception text goes to the session log;
                                                            // the user sees only the one-based support number.
                                                            ErrorReporting.AddSessionEvent($"WarningExternalImportedPlacementFeatureWarning.SupportImportFailed(SupportId={supportIndex + 1}, Exception={ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex)})");
                                                            notificationWarnings += Translation.StringFormat("ExternalImportedPlacementFeatureWarning.SupportImportFailed", supportIndex + 1) + Environment.NewLine;
                                                        }
                                                    }
                                                }

                                                //move RawScan (is what matters for the starting matrix that the machine will be fed with) away from holder
                                                var requiredMoveAwayFromHolderToStayConform = Nesting.MoveReconstructionAwayFromMaterialBlockSupportHolderAreaIfRequired(rec, false, double.NaN) ?? Vec3.NaN;
                                                // A move is reported only when the vector is finite,
                                                // non-zero and longer than 0.01, with the length
                                                // shown to two decimals.
                                                if (!requiredMoveAwayFromHolderToStayConform.isNaN_Or_Infinity && !requiredMoveAwayFromHolderToStayConform.isZeroVector && requiredMoveAwayFromHolderToStayConform.GetLength() > 0.01)
                                                {
                                                    notificationWarnings += Translation.StringFormat("ExternalImportedPlacementFeatureWarning.MoveAwayFromHolderNeeded", UserInputFloat.ToString(requiredMoveAwayFromHolderToStayConform.GetLength(), 2, false, false)) + Environment.NewLine;
                                                }

                                                //update machine descriptor that was used
                                                toolpathMachineOfLoadedBlank = Nesting.CurrentMachineDescriptor;

                                                // Taken before CreateSupports. The loop below
                                                // force-updates only supports that are in this list
                                                // and were not added by the import.
                                                List<Support> notTouchedSupports = rec.Supports;

                                                if (rec.CreateSupportsRequired)
                                                {
                                                    Nesting.CreateSupports(rec);
                                                }

                                                foreach (var support in rec.Supports)
                                                {
                                                    if (!addedSupportsByImportOp.Contains(support))
                                                    {
                                                        if (notTouchedSupports.Contains(support)) //only update unchanged supports
                                                        {
                                                            support.Update(forceUpdate: true);
                                                        }
                                                    }
                                                }

                                                // The transform is baked again and support movement
                                                // and the support update queue are refreshed, after
                                                // all supports have been added or updated.
                                                rec.ApplyTransformationToMesh();
                                                rec.UpdateSupportMovement();
                                                Nesting.UpdateSupportsEnqueueRemove(rec);

                                                // The scene is drawn at once. A disposed
                                                // reconstruction, or one still needing supports,
                                                // sets updateNesting to false so no automatic step
                                                // follows.
                                                Nesting.Scene.EnforceDrawNow();
                                                if (rec.IsDisposedViewerObject || rec.CreateSupportsRequired)
                                                {
                                                    updateNesting = false; //something went wrong here. User now must check (in iod main window)
                                                }

                                                // A blank with a support holder area ends the loop
                                                // after the first placed reconstruction. The
                                                // remaining ones are handled by the post-loop
                                                // cleanup.
                                                if (Nesting.MaterialBlockSupportHolderArea != null)
                                                {
                                                    usedGenericMatrix = true;
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // No blank is loaded after all blank handling, so
                                            // automatic continuation is ruled out.
                                            updateNesting = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Runs only when exactly one reconstruction was placed on a holder-area blank.
                // Every other input reconstruction still in the nesting is removed, but only once
                // a queue entry for it exists or could be created.
                if (usedGenericMatrix && res.Count == 1)
                {
                    //reconstructions that should come via TLC but did not were removed while importing respective jobs
                    //maybe the user loaded model from old nesting queue entries but forget not to delete the respective TLCs (which would be highly unwise in 99% of all cases)

                    foreach (Reconstruction rec in recs)
                    {
                        if (rec.IsAddedToNesting && !res.Contains(rec))
                        {
                            string recNestingQueueFileNameFromMeshData = rec.NestingQueueFileNameFromMeshData;
                            // The queue is searched by the file name stored in mesh data, falling
                            // back to the reconstruction's own file name when that is blank.
                            NestingQueueEntry? thcEntryOfReconstruction = _NestingQueue.FindEntry(string.IsNullOrWhiteSpace(recNestingQueueFileNameFromMeshData) ? rec.FileName : recNestingQueueFileNameFromMeshData);

                            if (thcEntryOfReconstruction == null && allowToPutRestInQueue && _NestingQueue != null)
                            {
                                bool? restorePausedState = true;
                                // Enqueuing happens only when no entry exists and the caller
                                // allows it. The paused state is passed by reference, set to true.
                                thcEntryOfReconstruction = _NestingQueue.Enqueue(rec, null, null, null, null, ref restorePausedState, null); //only put in queue if it was not there already (would have been restored with user info)    
                            }

                            if (thcEntryOfReconstruction != null)
                            {
                                Nesting.RemoveReconstruction(rec);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The wrapped exception is reported without stopping the application. Null is
                // returned, and the finally block still shows warnings and refreshes the GUI.
                ErrorReporting.HandleException(new Exception("InitExternalImportedPlacement", ex), false);
                return null; //otherwise UpdateGUIFromNesting may crash
            }
            finally
            {
                // The finally block runs on every exit, including the early returns inside the
                // loop, so warnings gathered so far are always shown once.
                if (!string.IsNullOrWhiteSpace(notificationWarnings))
                {
                    SolverenNotification.Show(notificationWarnings, "ExternalImportedPlacementFeatureWarnings", MessageBoxImage.Warning, autoHideNotificationWhenChangesFinished: true);
                }

                UpdateGUIFromNesting();
                Nesting.UpdateRenderEffects();
                actionButtonSollaDor_UpdateFromNesting();
                ModeRadioButton_Checked(null, null);
                // The default view is set only when a blank was loaded or created in this call.
                if (blankWasLoadedOrCreated)
                {
                    Nesting.SetDefaultView(true);
                }
            }

            //trigger tool path + auto advance to production
            if (res != null && res.Count == 1 && Nesting.ReconstructionsCountWithoutStabilizerAndCollisionObjects == 1)
            {
                // A null autoRunToolPathIfPossible passes this check, but when updateNesting is
                // null only an explicit true continues. Example: parameter null, updateNesting
                // true, hidden mode and the show-tool-path setting on → proceeds, with the
                // auto-run setting deciding the tool path run.
                if (autoRunToolPathIfPossible ?? true)
                {
                    if (IsHiddenNestingGUIMode || !DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementBlankCreationAutoDisabledInFullNesting || (autoRunToolPathIfPossible == true && userReallyWantsThePrenestingEvenInMismatches))
                    {
                        if (updateNesting ?? (autoRunToolPathIfPossible == true))
                        {
                            if (DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementBlankCreationAutoAcceptAutoShowToolPath || autoRunToolPathIfPossible == true)
                            {
                                if (IsHiddenNestingGUIMode || !DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementBlankCreationAutoDisabledInFullNesting || autoRunToolPathIfPossible == true)
                                {
                                    BeginInvokeAutoProceedToProductionAfterExistingPlacement(DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementBlankCreationAutoAcceptAutoRunToolPath);
                                }
                            }
                        }
                        else if (updateNesting == false) //only operations that reported false, not those that reported null
                        {
                            // Only an explicit false leads here, not null. An error notification
                            // asks for user interaction, under the same mode conditions as
                            // proceeding.
                            if (DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementBlankCreationAutoAcceptAutoShowToolPath)
                            {
                                if (IsHiddenNestingGUIMode || !DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementBlankCreationAutoDisabledInFullNesting || autoRunToolPathIfPossible == true)
                                {
                                    SolverenNotification.Show(@"ProceedToSavingOrToolPathCalculationFailed.InteractionNeccessary", @"ProceedToSavingOrToolPathCalculation.Failed", MessageBoxImage.Error, autoHideNotificationWhenChangesFinished: true);
                                }
                            }
                        }
                    }
                }
            }

            // Holds every reconstruction added in this call. It is empty when none qualified, and
            // null was already returned on failure or abort.
            return res;
        }
    }
}
