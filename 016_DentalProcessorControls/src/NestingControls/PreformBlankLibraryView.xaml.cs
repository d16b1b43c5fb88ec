/*
 * Imports an external placement stored in a reconstruction's mesh data into the current nesting,
 * as one partial piece of the nesting GUI. The only method first sends a single preform-denture
 * part to its own path. Otherwise it walks each reconstruction that carries external nesting data
 * and reads the machine, material descriptor, blank size, scale factor, slot, holder, colour and
 * supports from keyed mesh-data strings. It resolves each of these against the machine selector,
 * the material type provider and the material block library. It may reuse an empty library blank
 * or open a blank-creator dialog, then places the part and rebuilds its supports. Warnings are
 * gathered into one string that a finally block shows. The flag doNotImportExistingBlank then
 * decides whether production starts on its own after the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DentalBaseDotNet;
using DentalNesting;
using DentalConfig;
using DentalData.Config;

namespace DentalProcessorControls.NestingControls {
   public partial class NestingGUI {
      /// <summary>
      /// Returns null when there is no nesting or input, on an exception, or when an existing
      /// library blank was loaded instead. It returns an empty list when nothing was imported or
      /// the user declined, and otherwise the reconstructions that were placed. A null
      /// autoRunToolPathIfPossible counts as true. allowToFindSuitableExistingEmptyBlanks may be
      /// switched off inside the loop when a scale factor still needs confirming.
      /// </summary>
      public List<Reconstruction> InitExternalImportedPlacementIfPossible (bool askUser, List<Reconstruction> recs, bool allowToPutRestInQueue, bool? autoRunToolPathIfPossible = null, bool allowToFindSuitableExistingEmptyBlanks = true) {
         if (m_Nesting == null || recs == null || recs.Count == 0)
            return null;
         // A lone reconstruction that is a preform blank denture part bypasses the
         // external-placement path entirely and returns the input list on success.
         if (recs.Count == 1 && FindPreformBlankDentureNestingPossiblePart (recs) != null) {
            if (InitPreformBlankDenture (askUser, recs))
               return recs;
            else
               return null;
         }
         if (!ApplicationSettings.NestingAllowImportOfExternalPlacement)
            return null;
         List<Reconstruction> reconsUsed = new List<Reconstruction>();
         if (recs.Count == 0) {
            return reconsUsed;
         }
         // Only reconstructions flagged with external nesting information are processed, so later
         // recs in the input list that lack it are never placed by this method.
         List<Reconstruction> candidateRecs = recs.Where (rec => rec.HasExternalNestingInformation).ToList ();
         if (candidateRecs.Count == 0)
            return reconsUsed;
         // only in empty nesting
         if (candidateRecs.Count == 1 && _NestingMaterialBlockLibraryView != null && IsMaterialLibraryVisible && ApplicationSettings.NestingAllowImportOfExternalPlacementBlankHideBlankLibrary) {
            // The counter is raised only for the duration of the hide call, and the finally block
            // lowers it again even if hiding throws, so the count stays balanced.
            _NestingMaterialBlockLibraryViewWindow_Closing_NeverAskLockCount++;
            try {
               HideMaterialBlockLibrary ();
            } finally {
               _NestingMaterialBlockLibraryViewWindow_Closing_NeverAskLockCount--;
            }
         }
         // Stays null until a reconstruction with a material descriptor is processed. It becomes
         // true only when the imported descriptor matches the blank now in the nesting without a
         // proxy, and any later failure step resets it to false.
         bool? doNotImportExistingBlank = null;
         string warning = "";
         bool showWarnings = false;
         MachineDescriptor curMachine = null;
         // Set when a blank was created or chosen from the library, so the finally block resets
         // the default view only when the nesting was actually changed.
         bool anyChanges = false;
         try {
            foreach (Reconstruction rec in candidateRecs) {
               // The hourglass is scoped per reconstruction, and a break out of the loop still
               // disposes it through the using block.
               using (new DentalGUIHelper.HourGlassHolder ())
               {
                  if (rec.TriangleCount > 0 && rec.HasExternalNestingInformation)
                  {
                     // Every mesh-data key is built as prefix + name + postfix, for example
                     // "SubObject_ExternalImportedNesting_MaterialDescriptor_0". Only the index 0
                     // entry is ever read.
                     string subObjectPrefix = "SubObject_ExternalImportedNesting_";
                     string postFix = "_" + 0;
                     string materialDescriptor = rec.GetMeshData_String (subObjectPrefix + "MaterialDescriptor" + postFix);
                     if (!string.IsNullOrEmpty (materialDescriptor)) {
                        // The question is asked at most once per call because askUser is cleared
                        // right after the answer. Without asking, the result is treated as Yes.
                        int result = (askUser && ApplicationSettings.NestingAllowImportOfExternalPlacementAskUser) ? (int) SolverenMessageBox.Show (ConfigBase.Translation["ExternalImportedPlacementFeatureQuestion"] + Environment.NewLine, ConfigBase.Translation["Nesting"], System.Windows.MessageBoxButton.YesNo) : (int) System.Windows.MessageBoxResult.Yes;
                        if (result == (int) System.Windows.MessageBoxResult.No) {
                           // Declining discards any reconstructions already used in earlier
                           // iterations and returns an empty list.
                           reconsUsed.Clear ();
                           return reconsUsed;
                        }
                        askUser = false;
                        if (m_Nesting.MaterialBlock != null) {
                           // An existing blank that came from a preform placement, or that has no
                           // descriptor instance, is cleared with saving before the imported blank
                           // is set up.
                           if (m_Nesting.MaterialBlock.PreformPlacementUsed || m_Nesting.MaterialBlock.MaterialDescriptorInstance == null) {
                              // Programm welcher imported wird, soll auch grosse Platten zum Material usw. haben.
                              m_Nesting.Clear (save: true);
                           }
                        }
                        string machineDescriptorLong = rec.GetMeshData_String (subObjectPrefix + "MachineDescriptorLong" + postFix);
                        string machineDescriptorInterop = rec.GetMeshData_String (subObjectPrefix + "MachineNameInterop" + postFix);
                        string machineDescriptorGeneric = rec.GetMeshData_String (subObjectPrefix + "MachineNameGeneric" + postFix);
                        // On the first pass curMachine is null, so the machine is looked up from
                        // mesh data. Once a placement has set curMachine, later reconstructions
                        // reuse it and skip the lookups.
                        MachineDescriptor usedMachine = curMachine; // best pratice, curMachine kann sich während der Schleife ändern
                        // vorhandene sind im  cncMachineSelector (via combobox) accessible
                        if (cncMachineSelector.MachineDescriptorsForDisplay != null && cncMachineSelector.MachineDescriptorsForDisplay.Count > 1) {
                           // cncMachineSelector.MachineDescriptorsForDisplay already filtered by locks + "Constrain computing"
                           if (usedMachine == null && !string.IsNullOrEmpty (machineDescriptorLong)) {
                              // Lookup priority is the long descriptor name, then the interop
                              // name, then the generic name, each tried only while no machine has
                              // been found. This first search runs only when the selector offers
                              // more than one machine.
                              usedMachine = cncMachineSelector.MachineDescriptorsForDisplay.FirstOrDefault ((m) => m.LongDescriptorName == machineDescriptorLong);
                           }
                           if (usedMachine == null && !string.IsNullOrEmpty (machineDescriptorInterop)) {
                              usedMachine = cncMachineSelector.MachineDescriptorsForDisplay.FirstOrDefault ((m) => m.MachineNameInterop == machineDescriptorInterop);
                           }
                           if (usedMachine == null && !string.IsNullOrEmpty (machineDescriptorGeneric)) {
                              usedMachine = cncMachineSelector.MachineDescriptorsForDisplay.FirstOrDefault ((m) => m.MachineNameGeneric == machineDescriptorGeneric);
                           }
                        }
                        // nicht - aber dann kommt Warnung ob der Rechner verfügbar ist (sofern RunCNCProcess aktiv ist)
                        if (usedMachine == null) {
                           // The fallback list puts unlocked machines that can compute tool paths
                           // first, with default machines ahead. The remaining machine descriptors
                           // are then appended, also default first and without duplicates, so a
                           // match among usable machines wins.
                           List<MachineDescriptor> machines = RunCNCProcess.MachineDescriptorsWithToolPathCalculationPossibleAndUnlocked.OrderByDescending (m => m.IsDefaultMachine).ToList (); // - kann auch bei anderem Computing existieren
                           foreach (MachineDescriptor m2 in RunCNCProcess.MachineDescriptors.OrderByDescending (m2 => m2.IsDefaultMachine)) {
                              if (!machines.Contains (m2))
                                 machines.Add (m2);
                           }
                           if (usedMachine == null && !string.IsNullOrEmpty (machineDescriptorLong))
                              usedMachine = machines.FirstOrDefault ((m) => m.LongDescriptorName == machineDescriptorLong);
                           if (usedMachine == null && !string.IsNullOrEmpty (machineDescriptorInterop))
                              usedMachine = machines.FirstOrDefault ((m) => m.MachineNameInterop == machineDescriptorInterop);
                           if (usedMachine == null && !string.IsNullOrEmpty (machineDescriptorGeneric))
                              usedMachine = machines.FirstOrDefault ((m) => m.MachineNameGeneric == machineDescriptorGeneric);
                        }
                        // A warning is added when no machine matched. Otherwise the selector is
                        // switched to the resolved machine, which fires the selector's events.
                        if (usedMachine == null || (curMachine != null && !object.ReferenceEquals (curMachine, usedMachine))) {
                           warning += ConfigBase.Translation.StringFormat ("ExternalImportedPlacementFeatureWarning.MissingMachine", machineDescriptorGeneric ?? machineDescriptorLong) + Environment.NewLine;
                        } else {
                           cncMachineSelector.SelectedMachine = usedMachine; // mit Events
                        }
                        doNotImportExistingBlank = false;
                        string blankHolderName = rec.GetMeshData_String (subObjectPrefix + "BlankHolderName" + postFix);
                        string blankMaterialSlotId = rec.GetMeshData_String (subObjectPrefix + "BlankSlotId" + postFix);
                        string blankMaterialColorName = rec.GetMeshData_String (subObjectPrefix + "BlankColorName" + postFix);
                        string blankMaterialColorName2 = rec.GetMeshData_String (subObjectPrefix + "MaterialColor" + postFix);
                        string blankMaterialBlockLotNr = rec.GetMeshData_String (subObjectPrefix + "BlankMateriaBlockLotNr" + postFix);
                        // Width, length and height read as null when absent from mesh data and are
                        // then filled from the named descriptor further down.
                        MaterialBlockTypeDescriptor mbd = Nesting.MaterialBlockTypeProvider.GetMaterialDescriptorByName (materialDescriptor);
                        double? width = rec.GetMeshData_Double (subObjectPrefix + "BlankWidth" + postFix);
                        double? length = rec.GetMeshData_Double (subObjectPrefix + "BlankLength" + postFix);
                        double? height = rec.GetMeshData_Double (subObjectPrefix + "BlankHeight" + postFix);
                        double? blankScaleFactor = rec.GetMeshData_Double (subObjectPrefix + "BlankScaleFactor" + postFix);
                        NestingScaleFactorDisplayType? blankScaleFactorPreferedDisplayType = null;
                        bool blankScaleFactorMustBeConfirmed = true;
                        bool blankScaleFactorForceReenter = false;
                        // A missing value reads as -1 and is ignored. Only values defined in
                        // NestingScaleFactorDisplayType become the preferred display type.
                        int preferredDisplayType = rec.GetMeshData_Int (subObjectPrefix + "BlankScaleFactorPreferedDisplayType" + postFix) ?? -1;
                        if (preferredDisplayType >= 0 && Enum.IsDefined (typeof (NestingScaleFactorDisplayType), preferredDisplayType)) {
                           blankScaleFactorPreferedDisplayType = (NestingScaleFactorDisplayType) preferredDisplayType;
                        }
                        // With a scale factor present in the standard GUI, re-entry is forced
                        // unless the mesh data marks it as entered by the user with a value of at
                        // least 1, and confirmation follows the application setting. In hidden GUI
                        // mode no confirmation is required. A null or NaN factor always forces
                        // both confirmation and re-entry.
                        if (!double.IsNaN (blankScaleFactor ?? double.NaN)) {
                           if (!IsHiddenNestingGUIMode) {
                              if ((rec.GetMeshData_Int (subObjectPrefix + "BlankScaleFactorWasEnteredByUser" + postFix) ?? -1) < 1)
                                 blankScaleFactorForceReenter = true;
                              blankScaleFactorMustBeConfirmed = ApplicationSettings.NestingAllowImportOfExternalPlacementBlankScaleFactorMustBeConfirmedInStandardNesting;
                           } else {// Dental-CAD
                              blankScaleFactorMustBeConfirmed = false;
                           }
                           // When the factor must be confirmed, existing empty blanks are not
                           // reused, so the creator dialog path is taken and the user decides.
                           if (blankScaleFactorMustBeConfirmed)
                              allowToFindSuitableExistingEmptyBlanks = false; // User must decide if he use it
                        } else {
                           blankScaleFactorMustBeConfirmed = true;
                           blankScaleFactorForceReenter = true;
                        }
                        // Dimensions present in mesh data take priority, and only the missing ones
                        // are taken from the descriptor. For example, a width of 98.5 from mesh
                        // data is kept while length and height come from mbd.
                        if (mbd != null) { // if toolpath was computed delivery of intial descriptor data
                           if (width == null)
                              width = mbd.Width;
                           if (length == null)
                              length = mbd.Length;
                           if (height == null)
                              height = mbd.Height;
                        }
                        // check if nesting/mc or BT uses proxy - should be the case
                        bool proxyUsed = false;
                        // When the named descriptor declares a proxy, it is replaced by the proxy
                        // descriptor matching the current dimensions. If no descriptor was found
                        // by name at all, the imported name itself is tried as a proxy key.
                        if (mbd != null && !string.IsNullOrWhiteSpace (mbd.UseForNestingInCADAsProxyFor)) {
                           mbd = Nesting.MaterialBlockTypeProvider.GetMaterialDescriptorFromNestingInCADAsProxy (mbd.UseForNestingInCADAsProxyFor, height, width, length);
                           if (mbd != null)
                              proxyUsed = true;
                        }
                        if (mbd == null) {
                           mbd = Nesting.MaterialBlockTypeProvider.GetMaterialDescriptorFromNestingInCADAsProxy (materialDescriptor, height, width, length);
                           if (mbd != null)
                              proxyUsed = true;
                        }
                        // When a proxy is used, its name and dimensions override the imported
                        // ones, and later proxyUsed prevents doNotImportExistingBlank from
                        // becoming true.
                        if (proxyUsed) {
                           materialDescriptor = mbd.MaterialDescriptor;
                           width = mbd.Width;
                           length = mbd.Length;
                           height = mbd.Height;
                        }
                        MaterialBlockTypeDescriptor preselectedMbd = null;
                        if (mbd == null) {
                           warning += ConfigBase.Translation.StringFormat ("ExternalImportedPlacementFeatureWarning.UnknownMaterialDescriptor", materialDescriptor) + Environment.NewLine;
                        } else {
                           // Without a resolved machine, the nesting's current machine descriptor
                           // is used for creating the descriptor instance and the creator dialog.
                           if (usedMachine == null)
                              usedMachine = Nesting.CurrentMachineDescriptor;
                           preselectedMbd = Nesting.MaterialBlockTypeProvider.CreateMaterialDescriptorInstance (usedMachine, materialDescriptor, blankMaterialSlotId, false, true, false);
                           // When the first creation attempt fails, it is retried with the last
                           // argument true, and the retry is reported as a slot mismatch for the
                           // imported slot id.
                           if (preselectedMbd == null) {
                              preselectedMbd = Nesting.MaterialBlockTypeProvider.CreateMaterialDescriptorInstance (usedMachine, materialDescriptor, blankMaterialSlotId, false, true, true);
                              warning += ConfigBase.Translation.StringFormat ("ExternalImportedPlacementFeatureWarning.SlotMismatch", blankMaterialSlotId) + Environment.NewLine;
                           }
                           if (preselectedMbd != null && blankHolderName != null) {
                              // The holder warning appears only when the names differ and exactly
                              // one side is empty. For example, "" against "H1" warns, but "H1"
                              // against "H2" does not.
                              if (!string.Equals (preselectedMbd.HolderConfigurationName, blankHolderName) && (string.IsNullOrEmpty (preselectedMbd.HolderConfigurationName) != string.IsNullOrEmpty (blankHolderName))) { // We assume that combination p_w_shaped and p_l_shaped is needed only
                                 warning += ConfigBase.Translation.StringFormat ("ExternalImportedPlacementFeatureWarning.HolderNameMismatch", blankHolderName) + Environment.NewLine;
                              }
                           }
                           if (preselectedMbd != null) {
                              if (m_Nesting.MaterialBlock != null) {
                                 // If a blank already exists it is kept even when its descriptor
                                 // differs; the mismatch only produces a warning.
                                 if (m_Nesting.MaterialBlock.MaterialDescriptor != materialDescriptor) {
                                    warning += ConfigBase.Translation.StringFormat ("ExternalImportedPlacementFeatureWarning.WarningUsingExistingBlank", materialDescriptor, m_Nesting.MaterialBlock.MaterialDescriptor) + Environment.NewLine;
                                 }
                              } else {
                                 if (_MaterialBlockLibrary == null)
                                    throw new Exception ("MaterialBlockLibrary  null");

                                 // Any running asynchronous library load is awaited before Entries
                                 // is queried, so the search below sees the full library.
                                 _MaterialBlockLibrary.WaitLoadingAsyncToFinishIfRunning ();

                                 MaterialBlockLibraryEntry entryFound = null;
                                 // Candidates must match the descriptor case-insensitively, have
                                 // empty but non-null queue and part lists, have no CNC files, not
                                 // be done, legacy or prototype, and carry a descriptor instance.
                                 // They are tried newest first by material file date.
                                 if (allowToFindSuitableExistingEmptyBlanks) {
                                    // first rule : Find exact match
                                    var entriesByDate = _MaterialBlockLibrary.Entries.Where (me =>
                                       string.Equals (me.MaterialDescriptor, materialDescriptor, StringComparison.InvariantCultureIgnoreCase) &&
                                       (me.NestingQueueFileNames != null && me.NestingQueueFileNames.Count == 0) &&
                                       (me.SaveFileNamesOfParts != null && me.SaveFileNamesOfParts.Count == 0) &&
                                       (me.CNCFileNames == null || me.CNCFileNames.Count == 0) &&
                                       !me.IsMarkedAsDone && !me.IsMarkedAsLegacy && !me.IsPrototype && me.MaterialDescriptorInstance != null).OrderByDescending (me => me.MaterialFileDateUTC);
                                    foreach (MaterialBlockLibraryEntry me in entriesByDate) {
                                       // A candidate is skipped when any library entry sharing its
                                       // MaterialBlockID is marked done.
                                       var all = _MaterialBlockLibrary.FindEntriesByMaterialBlockID (me.MaterialBlockID);
                                       if (all != null && all.Count > 0) {
                                          if (all.Any (o => o.IsMarkedAsDone))
                                             continue; // non empty - solved physiacally
                                       }
                                       // A null, NaN or non-positive factor on either side counts
                                       // as 1. For example, a missing imported factor matches an
                                       // entry at 1.0, while 1.02 against 1.0 differs by 0.02 and
                                       // is rejected against the 0.00001 tolerance.
                                       double wunschScaleFactor = blankScaleFactor ?? double.NaN;
                                       if (double.IsNaN (wunschScaleFactor) || wunschScaleFactor <= 0)
                                          wunschScaleFactor = 1;
                                       double meScaleFactor = me.ScaleFactor;
                                       if (double.IsNaN (meScaleFactor) || meScaleFactor <= 0)
                                          meScaleFactor = 1;
                                       if (Math.Abs (wunschScaleFactor - meScaleFactor) < 0.00001) {
                                          entryFound = me;
                                          break;
                                       }
                                    }
                                 }
                                 if (entryFound != null) {
                                    bool use = false;
                                    // The library view's load handler reports through the ref flag
                                    // whether the entry was taken into the nesting. If so, the
                                    // method returns null, and the finally block still shows
                                    // warnings and refreshes the GUI.
                                    _NestingMaterialBlockLibraryView_NestingMaterialBlockLibraryViewOnLoadEvent (entryFound, usedMachine, ref use);
                                    if (use) {
                                       reconsUsed = null;
                                       return null;
                                    }
                                 }
                                 // The creator path is taken when no entry was found or when
                                 // loading the entry still left the nesting without a blank.
                                 if (entryFound == null || Nesting.MaterialBlock == null) {
                                    NestingMaterialBlockCreator mc = new NestingMaterialBlockCreator (_MaterialBlockLibrary, usedMachine, true, false);
                                    mc.PreselectionForMaterialTypeDescriptor = materialDescriptor;
                                    mc.PreselectionForMateriaSlotId = blankMaterialSlotId;
                                    mc.PreselectionForHolderName = blankHolderName;
                                    mc.PreselectionForColor = blankMaterialColorName;
                                    mc.PreselectionForColor2 = blankMaterialColorName2;
                                    mc.PreselectAutoAccept = ApplicationSettings.NestingAllowImportOfExternalPlacementBlankCreationAutoAccept;
                                    mc.OverrideMaterialBlockLotNrEnabledAndRequired = ApplicationSettings.NestingAllowImportOfExternalPlacementBlankOverrideMaterialBlockLotNrEnabledAndRequired;
                                    // A lot number from mesh data wins, and a blank one falls back
                                    // to the configured default lot number.
                                    mc.PreselectionForLotNr = !string.IsNullOrWhiteSpace (blankMaterialBlockLotNr)
                                          ? blankMaterialBlockLotNr
                                          : ApplicationSettings.NestingAllowImportOfExternalPlacementBlankOverrideMaterialBlockLotNrDefault;
                                    mc.PreselectionForScaleFactor = blankScaleFactor;
                                    mc.PreselectionForScaleFactorDisplayType = blankScaleFactorPreferedDisplayType;
                                    mc.PreselectionForScaleFactorMustBeConfirmed = blankScaleFactorMustBeConfirmed;
                                    mc.PreselectionForScaleFactorForceReenter = blankScaleFactorForceReenter;
                                    mc.prototypesView.CurrentMachineDescriptor = usedMachine;
                                    // Filtering by machine is switched on only when a machine was
                                    // resolved.
                                    mc.prototypesView.checkBoxFilterMaterialBlocksByMachine.IsChecked = !object.Equals (usedMachine, null);
                                    // only allow material types of the recs + im column 'constructionheight', 'newvalue button,
                                    mc.prototypesView.SetReconstructionMaterials (recs, true);
                                    if (_NestingMaterialBlockLibraryView != null)
                                       mc.prototypesView.MaxConstructionHeightUsedInFilter = _NestingMaterialBlockLibraryView.MaxConstructionHeightUsedInFilter;
                                    mc.prototypesView.ActivateMaxConstructionHeightUsedInFilterOnReconstructionHeightChange = true;
                                    // Create = > MaterialBlock invalid (bcs nesting/window not visible/allways valid) > set it valid (bcs user has accepted)
                                    mc.prototypesView.RefreshFilter ();
                                    mc.prototypesView.IgnoreVisualRefreshes = false;
                                    // The accept flag is reset before subscribing, so a value left
                                    // over from an earlier call cannot be mistaken for acceptance
                                    // now.
                                    this._mc_InitExternalImportedPlacementIfPossible_NestingMaterialBlockCreatorAcceptEventUseNowInNesting = null;
                                    mc.NestingMaterialBlockCreatorAcceptEvent += new NestingMaterialBlockCreator.NestingMaterialBlockCreatorAcceptEventHandler (mc_InitExternalImportedPlacementIfPossible_NestingMaterialBlockCreatorAcceptEvent);
                                    var ext = new DentalHelperLib.DentalToolWindow (ContainerWindowAsOwnerForDentalToolWindowDisplay, Scene, mc, ConfigBase.Translation["Nesting.MaterialBlockSelector"], "NestingMaterialBlockSelector");
                                    // Applying the preselection can already raise the accept
                                    // event, for example with auto-accept, which sets the flag
                                    // checked next.
                                    mc.ApplyPreselection (mc.SelectedEntryDescriptor != null);

                                    if (!this._mc_InitExternalImportedPlacementIfPossible_NestingMaterialBlockCreatorAcceptEventUseNowInNesting.GetValueOrDefault (false)) {
                                       // The dialog is shown only when accepting is not yet
                                       // possible or user interaction is required. The hourglass
                                       // is disabled while the modal dialog is open.
                                       if (mc.UpdateAcceptEnabled () != true || mc.RequireUserInteraction == true) {
                                          if (!this._mc_InitExternalImportedPlacementIfPossible_NestingMaterialBlockCreatorAcceptEventUseNowInNesting.GetValueOrDefault (false))
                                             using (new DentalGUIHelper.HourGlassHolder.TemporaryDisabledLock ())
                                                ext.ShowDialog ();
                                       }
                                    }
                                    else
                                       ext.Dispose ();

                                    // Without acceptance the import stops here and returns the
                                    // recs used so far. The failure warning added just before the
                                    // return is still shown by the finally block.
                                    if (!this._mc_InitExternalImportedPlacementIfPossible_NestingMaterialBlockCreatorAcceptEventUseNowInNesting.GetValueOrDefault (false)) {
                                       warning += ConfigBase.Translation.StringFormat ("ExternalImportedPlacementFeatureWarning.BlankCreationFailed") + Environment.NewLine;
                                       return reconsUsed;
                                    }
                                 }
                                 // Case-insensitive comparison of the blank now in the nesting
                                 // with the imported descriptor decides whether the
                                 // existing-placement path can later proceed to production without
                                 // interaction.
                                 doNotImportExistingBlank = !proxyUsed && Nesting.MaterialBlock != null && string.Equals (Nesting.MaterialBlock.MaterialDescriptor, materialDescriptor, StringComparison.InvariantCultureIgnoreCase); // null or false
                                 anyChanges = true;
                              }
                           }
                        }
                        // Runs for every reconstruction with a descriptor, even when blank setup
                        // produced only warnings, so the GUI reflects the current nesting before
                        // slot and colour are applied.
                        UpdateGUIFromNesting ();
                        if (Nesting.MaterialBlock != null) {
                           UpdateSlotSelection (blankMaterialSlotId, blankHolderName);
                           // Farbe nicht durchreichen, wenn der User eine Auswahl hat - immer überschreiben
                           MaterialBlock mb = Nesting.MaterialBlock;
                           if (mb != null) {
                              MaterialBlockTypeDescriptor mbtd = mb.MaterialDescriptorInstance;
                              if (mbtd != null) {
                                 // Colour lookup tries the blank colour name first, then the
                                 // material colour. If neither matches and the setting is on, the
                                 // descriptor's main colour is used when its colour list is
                                 // non-empty. The chosen colour is written to both the descriptor
                                 // instance and the block.
                                 if (mb.MaterialColorTypeIsConfigurable || (mbtd.MaterialColorList != null && mbtd.MaterialColorList.Count > 0)) {
                                    MaterialBlockColorType newMBCT = mbtd.FindColorByColorName (blankMaterialColorName);
                                    if (newMBCT == null)
                                       newMBCT = mbtd.FindColorByColorName (blankMaterialColorName2);
                                    if (newMBCT == null && ApplicationSettings.NestingAlwaysPreselectAColorIfMaterialColorListIsPresent) {
                                       // preselect colorliste hat Vorrang bzw wir wählen den ersten
                                       if (mbtd.MaterialColorList != null && mbtd.MaterialColorList.Count > 0) {
                                          newMBCT = mbtd.MaterialColorTypeMain;
                                       }
                                    }
                                    if (newMBCT != null) {
                                       mbtd.MaterialColor = newMBCT.ColorName;
                                       mb.MaterialColor = newMBCT.ColorName;
                                    }
                                 }
                                 // A missing count reads as -1. Any positive count deletes the
                                 // reconstruction's own supports and makes AddReconstruction
                                 // receive false instead of null for its last argument.
                                 int supportCount = rec.GetMeshData_Int (subObjectPrefix + "SupportCount" + postFix) ?? -1;
                                 if (supportCount > 0) {
                                    rec.DeleteSupports ();
                                 }
                                 if (!rec.IsAddedToNesting)
                                    Nesting.AddReconstruction (rec, true, true, supportCount > 0 ? (bool? )false : null);
                                 reconsUsed.Add (rec);
                                 Matrix4 blankMatrix = rec.GetMeshData_Matrix4 (subObjectPrefix + "BlankMatrix" + postFix) ?? Matrix4.Zero;
                                 // The part is placed only when the stored blank matrix exists, is
                                 // finite and non-zero, and placement succeeds. Otherwise imported
                                 // supports are skipped and a missing-matrix warning is added.
                                 if (!blankMatrix.isNaN_Or_Infinity && !blankMatrix.isZero && Nesting.PlaceReconstructionAccordingToExternalImportedNestingInfromation (rec) == true) {
                                    // Each support is read and added on its own. A failure in one
                                    // index adds a warning numbered from 1 and continues with the
                                    // next support.
                                    for (int si = 0; si < supportCount; si++) {
                                       try {
                                          Vec3 startPoint = rec.GetMeshData_Point (subObjectPrefix + "SupportStartPoint_" + si + "_" + postFix).GetValueOrDefault (Vec3.NaN);
                                          if (startPoint.isNaN_Or_Infinity)
                                             throw new Exception ("SupportStartPoint is NaN");
                                          Vec3 endPoint = rec.GetMeshData_Point (subObjectPrefix + "SupportEndPoint_" + si + "_" + postFix).GetValueOrDefault (Vec3.NaN);
                                          if (endPoint.isNaN_Or_Infinity)
                                             endPoint = rec.GetMeshData_Point (subObjectPrefix + "SupportEndoint_" + si + "_" + postFix).GetValueOrDefault (Vec3.NaN);// due typo
                                          if (endPoint.isNaN_Or_Infinity)
                                             throw new Exception ("SupportEndPoint is NaN");
                                          double diameter = rec.GetMeshData_Double (subObjectPrefix + "SupportDiameter_" + si + "_" + postFix).GetValueOrDefault (0d);
                                          // If any single support allows it, the
                                          // reconstruction-wide flag permitting supports into the
                                          // preparation area is switched on.
                                          bool allowBelowPreparation = (rec.GetMeshData_Int (subObjectPrefix + "SupportAllowBelowPreparation_" + si + "_" + postFix).GetValueOrDefault (0) > 0);
                                          if (allowBelowPreparation)
                                             rec.AllowSupportToPreparationArea = true;
                                          Support support = new Support (Nesting, rec, startPoint, Nesting.MaterialBlock, endPoint, diameter);
                                          // Supports that produced no triangles are dropped
                                          // silently, and added ones keep their exact position and
                                          // their disconnection settings.
                                          if (support.TriangleCount > 0) {
                                             Nesting.AddSupport (support);
                                             support.DisconnectAfterMillingSetFromNestingSettings (keepExactPosition: true, keepDisconnectionToMaterialUnchanged: true);
                                          }
                                       } catch (Exception) {
                                          warning += ConfigBase.Translation.StringFormat ("ExternalImportedPlacementFeatureWarning.SupportImportFailed", si + 1) + Environment.NewLine;
                                       }
                                    }
                                 } else {
                                    warning += ConfigBase.Translation.StringFormat ("ExternalImportedPlacementFeatureWarning.BlankGenericMatrixMissing") + Environment.NewLine;
                                    doNotImportExistingBlank = false;
                                 }
                                 // Keep IsAddedToNesting - we need infos about support data
                                 Vec3 moveAwayFromHolderNeeded = Nesting.MoveReconstructionAwayFromMaterialBlockSupportHolderAreaIfRequired (rec, false).GetValueOrDefault (Vec3.NaN);
                                 // Only shifts longer than 0.01 are reported, formatted to two
                                 // decimals; a NaN result means no move information and gives no
                                 // warning.
                                 if (moveAwayFromHolderNeeded.isNaN_Or_Infinity == false && !moveAwayFromHolderNeeded.isZeroVector && moveAwayFromHolderNeeded.GetLength () > 0.01) {
                                    warning += ConfigBase.Translation.StringFormat ("ExternalImportedPlacementFeatureWarning.MoveAwayFromHolderNeeded", UserInputFloat.ToString (moveAwayFromHolderNeeded.GetLength (), 2)) + Environment.NewLine;
                                 }
                                 // The machine now in use is remembered so that later
                                 // reconstructions in the loop reuse it instead of searching mesh
                                 // data again.
                                 curMachine = Nesting.CurrentMachineDescriptor; // eventuell im loop update
                                 Nesting.CreateSupports (rec);
                                 Nesting.UpdateSupports (createSupportsIfNeeded: false, drawNow: true, addSupportsToReconstruction: true);
                                 Nesting.Scene.EnforceDrawNow ();
                                 // A disposed reconstruction, or one that still needs supports
                                 // created, cannot go straight to production, so the auto-proceed
                                 // flag is cleared.
                                 if (rec.IsDisposedViewerObject || rec.CreateSupportsRequired)//We await an immediate reaction to this modification.
                                    doNotImportExistingBlank = false;
                                 // When the blank has a support holder area, the loop stops after
                                 // this first placed reconstruction and the remaining ones are
                                 // handled below.
                                 if (Nesting.MaterialBlockSupportHolderArea != null) {
                                    showWarnings = true;
                                    break;
                                 }
                              }
                           } else {
                              // A blank without a descriptor instance blocks automatic progression
                              // to production.
                              doNotImportExistingBlank = false;
                           }
                        }
                     }
                  }
               }
            }
            // Applies only after the holder-area stop with a single placed reconstruction. Other
            // input reconstructions already in the nesting are looked up in the queue by their
            // mesh-data queue file name, or by file name when that is blank. If none is found they
            // are enqueued when allowed, and they are removed from the nesting only when a queue
            // entry exists.
            if (showWarnings && reconsUsed.Count == 1) {
               // other reconstructions are non production capable - move into matbox
               foreach (Reconstruction r in recs)
                  if (r.IsAddedToNesting && !reconsUsed.Contains (r)) {
                     NestingQueueEntry entry2 = _NestingQueue.FindEntry (string.IsNullOrWhiteSpace (r.NestingQueueFileNameFromMeshData) ? r.FileName : r.NestingQueueFileNameFromMeshData);
                     if (entry2 == null)
                        if (allowToPutRestInQueue && _NestingQueue != null) {
                           bool? suppressErrorDialog = true;
                           entry2 = _NestingQueue.Enqueue (r, null, null, null, null, ref suppressErrorDialog);
                        }
                     if (entry2 != null)
                        Nesting.RemoveReconstruction (r);
                  }
            }
         } catch (Exception addException) {
            // Any exception is wrapped with a context message, reported without throwing further,
            // and turns the result into null.
            ErrorReporting.HandleException (new Exception ("InitExternalImportedPlacement", addException), false);
            return null;
         } finally {
            // The finally block runs on every exit from the try, including the early returns, so
            // collected warnings are always shown and the GUI, render effects and mode are
            // refreshed.
            if (!string.IsNullOrWhiteSpace (warning))
               DentalGUIHelper.SolverenNotification.Show (warning, "ExternalImportedPlacementFeatureWarnings", System.Windows.MessageBoxImage.Warning);
            UpdateGUIFromNesting ();
            Nesting.UpdateRenderEffects ();
            ModeRadioButton_Checked (null, null); // Standard oder fine, besser wohl kein fine wenn das vorher nicht da ist
            if (anyChanges) {
               Nesting.SetDefaultView (true);
            }
         }
         // Lasse Toolpath machen falls möglich
         if (reconsUsed != null && reconsUsed.Count == 1 && Nesting.ReconstructionsCountWithoutStabilizerAndCollisionObjects == 1 &&
            (autoRunToolPathIfPossible ?? true)) {
            // A true flag with the auto-show setting starts the deferred proceed-to-production,
            // passing the auto-run setting. Null or false with the same setting shows an error
            // notification that interaction is needed.
            if (doNotImportExistingBlank == true && DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementBlankCreationAutoAcceptAutoShowToolPath) {
               BeginInvokeAutoProceedToProductionAfterExistingPlacement (DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementBlankCreationAutoAcceptAutoRunToolPath);
            } else if (doNotImportExistingBlank != true && DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementBlankCreationAutoAcceptAutoShowToolPath) {
               DentalGUIHelper.SolverenNotification.Show ("ProceedToSavingOrToolPathCalculation.InteractionNeccessary", "ProceedToSavingOrToolPathCalculation.Failed", System.Windows.MessageBoxImage.Error);
            }
         }
         return reconsUsed;
      }
   }
}
