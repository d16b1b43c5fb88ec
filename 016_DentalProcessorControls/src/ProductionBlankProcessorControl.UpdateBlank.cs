/*
 * Builds or restores the production blank (the material block a restoration is milled from) for
 * one production unit and attaches it to the unit's teeth. UpdateBlank first gathers the blank
 * parts already on the unit's teeth. It then deletes stale ones, keeps a single matching blank, or
 * rebuilds it. The blank comes either from a fixed-size restriction block or from a material block
 * library entry resolved against a machine, slot and colour on the shared temporary nesting
 * `NestingTemp`. When supports can be used, that nesting is handed to `_ProductionUnitNestings`
 * for the unit. Finally the blank's metadata, placement, decoration parts, edit interface and GUI
 * are updated.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;
using DentalGUIHelper;
using DentalNesting;
using DentalProcessors;
using DentalProcessorControls.NestingControls;
using static DentalProcessorControls.NestingControls.SetProductionBlankMaterialBlockLibraryView;
using Control = System.Windows.Forms.Control;
using Keys = System.Windows.Forms.Keys;
#pragma warning disable IDE0130 // Namespace does not match folder structure
namespace DentalProcessorControls;
#pragma warning restore IDE0130 // Namespace does not match folder structure

public partial class ProductionBlankProcessorControl : IProcessorControl, IComponentConnector, IStyleConnector
{
    /// <summary>
    /// The optional flags change how an existing blank is treated. forceUpdateDueToReinitialize
    /// rebuilds a blank that matches instead of keeping it. The two reload flags take colour, or
    /// colour and slot, from the forced library view. forceToSwitchToThisMachineDescriptor replaces
    /// the machine of the old blank. forceMoveAway makes EnforceDistanceToBlank run. At most one
    /// blank is produced per call, because the tooth loop returns after its first success.
    /// </summary>
    public void UpdateBlank(ProductionUnit? pu, MaterialBlockLibraryEntryView? forceUseThisMaterialBlankView, bool forceUpdateDueToReinitialize = false, bool reloadCurrentColorAndSlotFromLibraryView = false, bool reloadCurrentColorFromLibraryView = false, MachineDescriptor? forceToSwitchToThisMachineDescriptor = null, bool forceMoveAway = false)
    {
        // The set of units now being processed is created lazily and is shared by nested calls. A
        // unit is added here and removed again in the outer finally block.
        _UpdateBlankIsCurrentlyUpdatingTheseUnits ??= [];
        // HashSet.Add returns false when the unit is already in the set. That happens when a
        // handler called further down re-enters UpdateBlank for the same unit. The nested call
        // returns before the try block on purpose, so that its finally block cannot remove the
        // entry that still belongs to the outer, running call.
        if (!_UpdateBlankIsCurrentlyUpdatingTheseUnits.Add(pu!)) //protect against re-entrancy!
        {
            return;
        }
        using HourGlassHolder hg = new();
        // The outer try exists only for its finally block. That block clears the re-entrancy entry
        // and the per-unit running flag on every exit path, including the many early returns
        // below.
        try
        {
            try
            {
                if (pu != null)
                {
                    // The flag is set before mesh events are flushed, so that code reacting to
                    // those events can tell that a blank update is in progress for this unit. It
                    // is reset in the outer finally.
                    pu.UpdateBlankIsCurrentlyRunningForThisProductionUnit = true;

                    // Pending mesh-change events of every part are processed first. The triangle
                    // counts and metadata read below then reflect the current meshes. Parts that
                    // are null are skipped.
                    for (var i = 0; i < pu.Count; i++)
                    {
                        var pt = pu[i];

                        pt?.ProcessMeshChangedEvents(true);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while flushing events is only reported. The blank update carries on
                // with whatever mesh state is present.
                ErrorReporting.HandleException(new Exception("rec.ProcessMeshChangedEvents", ex), true);
            }

            {
                var toothEnum = new ToothList(pu);
                // Holding Shift while the update starts sets forceGenerateNewRestrictionBlank.
                // That flag later stops a stored placement matrix from being reused, so the blank
                // gets a freshly computed orientation.
                bool forceGenerateNewRestrictionBlank = (Control.ModifierKeys & Keys.Shift) != 0;
                _ = Control.ModifierKeys;
                // This is captured before anything below assigns a library view to the unit. It
                // decides at the end whether the material-mismatch notification is shown: that
                // happens only when the unit had no view and entry on entry.
                bool existingMaterialBlankView = pu!.MaterialBlockLibraryEntryView != null && pu!.MaterialBlockLibraryEntry != null;

                List<ToothPart> notNeededParts = [];
                bool? anyExistingBlankVisible = null;
                bool anyTriangles = false;
                string? oldBlankMatrixMaterialDescriptor = null;
                // Teeth of one bridge share the same blank part, so Contains removes duplicates.
                // Example: a three-unit bridge whose teeth all reference one blank with triangles
                // gives a single entry in notNeededParts. The first non-blank "MaterialDescriptor"
                // met is remembered as the old blank's material. It is used later to decide
                // whether scaling must be reset and whether the blank must be moved away.
                foreach (var o in toothEnum) //check for orphans
                {
                    ToothPart? opUnit = o[pu.ProductionBlankType];
                    if (opUnit != null && opUnit.TriangleCount > 0 && !notNeededParts.Contains(opUnit))
                    {
                        if (string.IsNullOrWhiteSpace(oldBlankMatrixMaterialDescriptor))
                        {
                            oldBlankMatrixMaterialDescriptor = opUnit.GetMeshData_String("MaterialDescriptor");
                        }
                        notNeededParts.Add(opUnit);
                        anyTriangles = true;
                    }
                    // Decoration visibility is taken only from the first decoration part that has
                    // triangles. Later teeth cannot change it once it has a value.
                    if (!anyExistingBlankVisible.HasValue)
                    {
                        if (o[pu.ProductionBlankDecorationType] != null && o[pu.ProductionBlankDecorationType]!.TriangleCount > 0)
                        {
                            anyExistingBlankVisible = o[pu.ProductionBlankDecorationType]!.Visible;
                        }
                    }
                }
                // If none of this unit's teeth carries a decoration, the visibility is copied from
                // any applicable tooth of the processor that does. Failing that, it comes from the
                // ProductionBlankProcessorShowHolders setting. This keeps holder visibility
                // consistent across units.
                if (!anyExistingBlankVisible.HasValue)
                {
                    var tooth = m_processor!.ApplicableTeeth.FirstOrDefault(t => t[pu.ProductionBlankDecorationType] != null && t[pu.ProductionBlankDecorationType]!.TriangleCount > 0);
                    if (tooth != null)
                    {
                        anyExistingBlankVisible = tooth[pu.ProductionBlankDecorationType]!.Visible;
                    }
                    else
                    {
                        anyExistingBlankVisible = ApplicationSettings.ProductionBlankProcessorShowHolders;
                    }
                }

                // Blanks are deleted unless there is exactly one and it covers exactly the unit's
                // teeth. Example: a blank made for teeth 11–12 while the unit is now 11–13 does
                // not match and is deleted. When deletion would be needed but the control must not
                // change blanks or data, the whole update stops and leaves the existing blanks
                // untouched.
                if (notNeededParts.Count > 0)
                {
                    if (!(notNeededParts.Count == 1 && ToothList.AreEqual(toothEnum, notNeededParts[0].Teeth))) //If only one blank part exists that is useable for this element leave it alone!
                    {
                        if (VisualizationOnlyMode && VisualizationOnlyModeNeverChangeBlanksOrData || NeverInitProductionBlankProcessorLibrary)
                        {
                            return;
                        }
                        foreach (ToothPart tp in notNeededParts)
                        {
                            DeleteBlank(tp);
                        }
                        // After deletion the list is empty, so later steps see no existing blank
                        // to reuse.
                        notNeededParts.Clear();
                    }
                }
                // anyTriangles stays true even after the deletion above. This check therefore also
                // stops the update when a single matching blank exists but blanks must not be
                // changed, or when the library is never initialised.
                if (anyTriangles)
                {
                    if (VisualizationOnlyMode && VisualizationOnlyModeNeverChangeBlanksOrData || NeverInitProductionBlankProcessorLibrary)
                    {
                        return;
                    }
                }
                {
                    // Without a forced view, a single blank that matches exactly is simply shown
                    // again and re-rendered, and the call ends. Only a reinitialising call goes on
                    // to rebuild it. The rebuild uses a library view recovered from the unit or
                    // from the blank's stored metadata.
                    if ((forceUseThisMaterialBlankView == null) && notNeededParts.Count == 1) //If only one blank part exists that is useable for this element leave it alone!
                    {
                        var useOld = notNeededParts[0];
                        if (useOld != null && useOld.TriangleCount > 0 && ToothList.AreEqual(toothEnum, useOld.Teeth))
                        {
                            useOld.Visible = true;
                            UpdateBlankRendering(useOld);
                            if (!forceUpdateDueToReinitialize)
                            {
                                return;
                            }
                            //Select the materialBlock view for this old blank
                            if (MaterialBlockLibrary is not null)
                            {
                                if (pu.MaterialBlockLibraryEntryView != null)
                                {
                                    // A view already on the unit wins. Its selection then drives
                                    // the rebuild instead of the blank's stored material.
                                    forceUseThisMaterialBlankView = pu.MaterialBlockLibraryEntryView;
                                }
                                else
                                {
                                    // Without a view, the material, long machine descriptor and
                                    // translated machine name stored on the old blank are read
                                    // back. The translated name falls back to the long descriptor,
                                    // so the warnings below always have some name to show.
                                    var oldBlankMaterialDescriptor = useOld.GetMeshData_String("MaterialDescriptor");

                                    var oldBlankMachineDescriptorLong = useOld.GetMeshData_String("BlankMachineDescriptorLong");
                                    var oldBlankMachineNameTranslated = useOld.GetMeshData_String("BlankMachineNameTranslated");
                                    if (string.IsNullOrWhiteSpace(oldBlankMachineNameTranslated))
                                    {
                                        oldBlankMachineNameTranslated = oldBlankMachineDescriptorLong;
                                    }
                                    if (!string.IsNullOrEmpty(oldBlankMaterialDescriptor) && MaterialBlockLibrary is not null)
                                    {
                                        using HourGlassHolder hgOld = new();
                                        {
                                            // The flag starts true and is cleared only when the
                                            // stored material is known to the type provider and
                                            // also has an entry in the library. If either lookup
                                            // fails, the "material not available" notification is
                                            // shown.
                                            bool oldMaterialDescriptorDisappeared = true;
                                            var oldMaterialBlockTypeDescriptor = DentalNesting.Nesting.MaterialBlockTypeProvider.GetMaterialDescriptorByName(oldBlankMaterialDescriptor);
                                            if (oldMaterialBlockTypeDescriptor != null)
                                            {
                                                var matchingEntry = MaterialBlockLibrary.Entries.FirstOrDefault(e => e.MaterialDescriptor == oldBlankMaterialDescriptor);
                                                if (matchingEntry != null)
                                                {
                                                    // A new view is built on the matching library entry.
                                                    // Its machine filter is preset to the machine
                                                    // recovered from the old blank, so the rebuild
                                                    // targets that machine.
                                                    forceUseThisMaterialBlankView = new MaterialBlockLibraryEntryView(matchingEntry);
                                                    oldMaterialDescriptorDisappeared = false;

                                                    MachineDescriptor? oldBlankMachineDescriptor = GetMachineOfExistingBlank(useOld);
                                                    forceUseThisMaterialBlankView.CurrentMachineDescriptorFilter = oldBlankMachineDescriptor;

                                                    if (!string.IsNullOrWhiteSpace(oldBlankMachineDescriptorLong))
                                                    {
                                                        string oldSlotId = useOld.GetMeshData_String("BlankSlotId");
                                                        // If the old blank's machine cannot be resolved but
                                                        // the blank recorded one, every machine known to the
                                                        // library view is tried in order. The first machine
                                                        // for which a descriptor instance can be created
                                                        // with the old material and slot ID is taken as the
                                                        // replacement. A machine that throws is reported and
                                                        // skipped.
                                                        if (oldBlankMachineDescriptor == null && _NestingMaterialBlockLibraryView != null && _NestingMaterialBlockLibraryView.AllMachinesIfCurrentMachineDescriptorFilterDisabled != null && _NestingMaterialBlockLibraryView.AllMachinesIfCurrentMachineDescriptorFilterDisabled.Count > 0)
                                                        {
                                                            foreach (var testMachine in _NestingMaterialBlockLibraryView.AllMachinesIfCurrentMachineDescriptorFilterDisabled)
                                                            {
                                                                try
                                                                {
                                                                    if (Nesting.MaterialBlockTypeProvider.CreateMaterialDescriptorInstance(testMachine, oldMaterialBlockTypeDescriptor.MaterialDescriptor, oldSlotId, false, false, true) != null)
                                                                    {
                                                                        oldBlankMachineDescriptor = testMachine;
                                                                        forceUseThisMaterialBlankView.CurrentMachineDescriptorFilter = oldBlankMachineDescriptor;
                                                                        break;
                                                                    }
                                                                }
                                                                catch (Exception ex4)
                                                                {
                                                                    ErrorReporting.HandleException(new Exception("ProductionBlankOldMachineDisappearedMappingException TestMachine=" + testMachine.LongDescriptorName + " TestMaterialDescriptor=" + oldMaterialBlockTypeDescriptor.MaterialDescriptor, ex4));
                                                                }
                                                            }
                                                        }
                                                        // The user is warned in two cases: when no machine
                                                        // could be found, and when a different machine,
                                                        // compared by long descriptor name, was substituted.
                                                        // Both cases are also logged as session events with
                                                        // the unit name.
                                                        if (oldBlankMachineDescriptor == null)
                                                        {
                                                            //Notify User ProductionBlankOldMachineDisappeared
                                                            ErrorReporting.AddSessionEvent("ProductionBlankOldMachineDisappeared(OldMachine=" + oldBlankMachineDescriptorLong + ", ProductionUnit=" + pu.UnitName + ")");
                                                            _ = DentalGUIHelper.SolverenNotification.Show(ConfigBase.Translation.StringFormat("ProductionBlank.MachineNotAvailableInThisSystemWarning", oldBlankMachineNameTranslated), ConfigBase.Translation["ProductionBlank.MachineConfigurationIsDiffernetInThisSystem"], MessageBoxImage.Warning, false);
                                                        }
                                                        else if (!string.Equals(oldBlankMachineDescriptor.LongDescriptorName, oldBlankMachineDescriptorLong))
                                                        {
                                                            ErrorReporting.AddSessionEvent("ProductionBlankOldMachineSwitchedToNewMachine(OldMachine=" + oldBlankMachineDescriptorLong + ", NewMachine=" + oldBlankMachineDescriptor.LongDescriptorName + ", ProductionUnit=" + pu.UnitName + ")");

                                                            //Notify User ProductionBlankOldMachineSwitchedToNewMachine
                                                            _ = DentalGUIHelper.SolverenNotification.Show(ConfigBase.Translation.StringFormat("ProductionBlank.MachineSwitchedInThisSystemWarning", oldBlankMachineNameTranslated, oldBlankMachineDescriptor.MachineNameForDisplay), ConfigBase.Translation["ProductionBlank.MachineConfigurationIsDiffernetInThisSystem"], MessageBoxImage.Warning, false);
                                                        }
                                                    }

                                                    // The recovered view becomes the unit's view. Both
                                                    // reload flags are cleared, so the rebuild restores
                                                    // the slot and colour stored on the old blank rather
                                                    // than whatever the view has selected.
                                                    pu.MaterialBlockLibraryEntryView = forceUseThisMaterialBlankView;

                                                    reloadCurrentColorAndSlotFromLibraryView = false;
                                                    reloadCurrentColorFromLibraryView = false;
                                                }
                                            }
                                            if (oldMaterialDescriptorDisappeared)
                                            {
                                                //Notify User ProductionBlankOldMaterialDescriptorDisappeared
                                                ErrorReporting.AddSessionEvent("ProductionBlankOldMaterialDescriptorDisappeared(OldMachine=" + oldBlankMachineDescriptorLong + ", ProductionUnit=" + pu.UnitName + ", OldMaterialDescriptor=" + oldBlankMatrixMaterialDescriptor + ")");
                                                _ = DentalGUIHelper.SolverenNotification.Show(ConfigBase.Translation.StringFormat("ProductionBlank.ExistingBlankMaterialIsNotAvailable", pu.UnitName, oldBlankMatrixMaterialDescriptor, oldBlankMachineNameTranslated), ConfigBase.Translation["ProductionBlank.MachineConfigurationIsDiffernetInThisSystem"], MessageBoxImage.Warning, false);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    using HourGlassHolder hg4 = new();
                    // Each tooth of the unit is tried in turn until one produces a blank. A
                    // successful tooth returns from the whole method. A tooth that is skipped or
                    // throws moves on to the next.
                    foreach (Tooth t in (ToothList)toothEnum)
                    {
                        bool isProcessorControllableAbutment = false;
                        double restrictionType = t.GetConstructionParam(ConstructionParam.ProductionBlankRestrictionType);
                        // The abutment-specific restriction parameters are used only without a
                        // forced view, for a single tooth that is neither an analog nor an
                        // implant, on an abutment or build-up structure unit. They replace the
                        // normal ones only when the abutment restriction type is set (not NaN).
                        // The length, width and height are then also read from the abutment
                        // variants.
                        if (forceUseThisMaterialBlankView == null && toothEnum.Count == 1 && t.ImplantType != ImplantType.Analog && t.ImplantType != ImplantType.Implant)
                        {
                            if (pu.IsAbutment || pu[0].PartType == ToothPartType.FullProductionBuildupStructure || pu[0].PartType == ToothPartType.ProductionBaseBuildupStructure)
                            {
                                var restrictionTypeReplacementValue = t.GetConstructionParam(ConstructionParam.ProductionBlankRestrictionType_Abutment);
                                if (!double.IsNaN(restrictionTypeReplacementValue))
                                {
                                    restrictionType = restrictionTypeReplacementValue;
                                    isProcessorControllableAbutment = true;
                                }
                            }
                        }
                        // Restriction type values are normalised. Anything at or below -10 becomes
                        // 0, which means no restriction block. Other negative values count by
                        // their magnitude. Example: -2 becomes 2 and -15 becomes 0.
                        if (restrictionType <= -10)
                        {
                            restrictionType = 0;
                        }
                        double restraintLength = 0;
                        double restraintWidth = 0;
                        double restraintHeight = 0;
                        bool restraintsUsable = false;
                        if (!double.IsNaN(restrictionType))
                        {
                            if (restrictionType < 0)
                            {
                                restrictionType = -restrictionType;
                            }
                            // Dimensions are read only for types below 3. The block counts as
                            // usable only when length and width are both positive numbers. Height
                            // is read but not checked here.
                            if (restrictionType < 3)
                            {
                                restraintLength = t.GetConstructionParam(isProcessorControllableAbutment ? ConstructionParam.ProductionBlankRestrictionLength_Abutment : ConstructionParam.ProductionBlankRestrictionLength); //x
                                restraintWidth = t.GetConstructionParam(isProcessorControllableAbutment ? ConstructionParam.ProductionBlankRestrictionWidth_Abutment : ConstructionParam.ProductionBlankRestrictionWidth); //y
                                restraintHeight = t.GetConstructionParam(isProcessorControllableAbutment ? ConstructionParam.ProductionBlankRestrictionHeight_Abutment : ConstructionParam.ProductionBlankRestrictionHeight); //z
                                restraintsUsable = !double.IsNaN(restraintWidth) && restraintWidth > 0 &&
                                        !double.IsNaN(restraintLength) && restraintLength > 0;
                            }
                        }

                        if (forceUseThisMaterialBlankView == null)
                        {
                            // Without a forced view, a tooth whose type is NaN or 0 produces no
                            // blank. Neither does a type of 3 or more, or a type with unusable
                            // dimensions. Every tooth that gets past these checks without a forced
                            // view therefore has a usable restriction block with a type between 0
                            // and 3.
                            if (double.IsNaN(restrictionType) || restrictionType == 0)
                            {
                                //use Wafering - no action needed here.
                                continue;
                            }
                            if (restrictionType >= 3 || !restraintsUsable)
                            {
                                continue;
                            }
                            if (restrictionType == 1 || restrictionType == 2)
                            {
                                if (!restraintsUsable)
                                {
                                    if (MaterialBlockLibrary == null || MaterialBlockLibrary.Entries.Count == 0)
                                    {
                                        ErrorReporting.HandleException(new DentalNestingConfigurationException("ProductionBlankRestrictionType==1 or 2  was specified but ProductionBlankRestrictionHeight or ProductionBlankRestrictionLength are missing!"));
                                        continue;
                                    }
                                }
                            }
                        }
                        // `bu` holds a temporary snapshot of the old blank. The finally block of
                        // this tooth disposes it on every path.
                        ToothPart? bu = null;
                        try
                        {
                            // Incremented before any parts are changed and decremented in the
                            // finally block, so the count stays balanced even when this tooth
                            // fails or returns.
                            _ignoreVisibilityUpdates++;
                            MaterialBlock? mb = null;
                            MachineDescriptor? machineD = null;

                            MaterialBlockSlot? forcedSlot = null;
                            MaterialBlockColorType? forcedColor = null;
                            string? oldColorName = null;
                            string? oldStrategy = null;

                            string? oldSlotId = null;
                            object? oldSlotName = null;

                            // After the pruning above, notNeededParts is either empty or holds the
                            // one blank that exactly matches the teeth. That blank is rebuilt in
                            // place.
                            ToothPart? existingBlank = notNeededParts.Count != 1 ? null : notNeededParts[0];
                            double scaleFactorForBlank = 1;
                            bool useUserScale = false;
                            bool? userScaleFactorWasReused = null;
                            NestingScaleFactorDisplayType scaleFactorDisplayTypeForBlank = NestingScaleFactorDisplayType.Undefined;
                            if (existingBlank != null)
                            {
                                // The mesh-change handler is detached while the blank is rebuilt,
                                // so the rebuild does not trigger blank_OnMeshChanged. It is
                                // attached again, exactly once, near the end.
                                existingBlank.OnMeshChanged -= blank_OnMeshChanged;

                                oldColorName = existingBlank.GetMeshData_String("MaterialColor");
                                oldStrategy = existingBlank.GetMeshData_String("BlankProductionStrategy");
                                // A stored scale factor is reused only if it was marked as
                                // user-entered and is a positive number. Example: flag 1 with a
                                // stored factor of 1.15 gives useUserScale true and a scale of
                                // 1.15. Flag 0 keeps the default scale of 1.
                                var oldScaleFactorInt = existingBlank.GetMeshData_Int("BlankScaleFactorWasEnteredByUser");
                                if (oldScaleFactorInt > 0)
                                {
                                    var oldScaleFactorDbl = existingBlank.GetMeshData_Double("BlankScaleFactor");
                                    if (oldScaleFactorDbl != null && !double.IsNaN(oldScaleFactorDbl.Value) && oldScaleFactorDbl.Value > 0)
                                    {
                                        useUserScale = true;
                                        scaleFactorForBlank = oldScaleFactorDbl.Value;
                                        if (pu.ScaleFactorTypeSelected != NestingScaleFactorDisplayType.Undefined)
                                        {
                                            scaleFactorDisplayTypeForBlank = pu.ScaleFactorTypeSelected;
                                        }
                                    }
                                }
                            }

                            double? blankHeight = null;
                            double? blankWidth = null;
                            double? blankLength = null;
                            DentalNesting.MaterialBlockGeometryType? blankGeometryType = null;
                            bool shouldPlaceBlankIntoMachine = false;

                            bool? blankSupportWasUsed = null;
                            // Supports start disabled for this run. Support tasks still running
                            // for the unit are finished first, so they do not work on a nesting
                            // that is about to be replaced.
                            pu.ProductionBlankCreateSupport = false;
                            if (_ProductionUnitNestings != null)
                            {
                                CreateSupportTasksRunningFinishThis(pu, true);
                            }

                            double blankAllowedDistance = double.NaN;

                            {
                                // This preset applies only to the restriction-block path. The
                                // library path resets the distance and resolves it again with more
                                // specific overrides.
                                if (!double.IsNaN(ApplicationSettings.ProductionBlankOverrideAllowedBlankDistance)) //ApplicationSettings.AllowedBlankDistance is not set since the old approach is not used anymore.
                                {
                                    blankAllowedDistance = ApplicationSettings.ProductionBlankOverrideAllowedBlankDistance;
                                }
                            }

                            MaterialBlockTypeDescriptor? blankResultMaterialDescriptor = null;

                            // This path builds a synthetic block from the tooth's restriction
                            // dimensions. The geometry type index is the restriction type minus
                            // one, so type 1 gives index 0 and type 2 gives index 1. The temporary
                            // nesting is created lazily and set to no machine. machineD therefore
                            // stays null, and the blank later records empty machine names and an
                            // axis count of 0.
                            if (forceUseThisMaterialBlankView == null && restraintsUsable && restrictionType < 3)
                            {
                                var geometryType = (MaterialBlockGeometryType)((int)restrictionType - 1);
                                if (NestingTemp == null)
                                {
                                    NestingTemp = new DentalNesting.Nesting(ForNesting: true);
                                }
                                NestingTemp.SetCurrentMachineDescriptor(null, true); //Allow nesting refs
                                // The restriction axes are rotated into the block's axes: the
                                // block's width is the restriction length, its height the
                                // restriction height, and its length the restriction width.
                                // Example: length 14.03, width 12, height 20 give a descriptor
                                // ending "_w=14_l=20_h=12".
                                var toLength = restraintWidth;
                                var toWidth = restraintLength;
                                var toHeight = restraintHeight;
                                blankLength = toHeight;
                                blankWidth = toWidth;
                                blankHeight = toLength;
                                blankGeometryType = geometryType;
                                mb = new MaterialBlock(NestingTemp, toWidth, toHeight, toLength, false, geometryType);
                                mb.MaterialDescriptor = string.Format(ProductionBlankRestrictionTag + "_{0}_w={1}_l={2}_h={3}", geometryType.ToString(), Math.Round(toWidth, 1), Math.Round(toHeight, 1), Math.Round(toLength, 1));
                                // Supports from a previous blank are removed, because a
                                // restriction block never keeps a sub-nesting.
                                // shouldPlaceBlankIntoMachine stays false on this path.
                                RemoveCurrentBlankSupports(pu);
                                try
                                {
                                    var cmb = new MaterialBlockLibraryEntryForBlankSizeCheckOnly(mb, geometryType);
                                    MaterialBlockLibraryEntryView newCmb = new(cmb);
                                    // Whether the user may pick another blank depends on the
                                    // library: with no library it is disabled, otherwise it
                                    // follows
                                    // ProductionBlankAllowForBlankSizeCheckingWorkflowAllowOthers.
                                    // The size-check-only entry becomes the unit's view. A failure
                                    // here is only reported.
                                    if (MaterialBlockLibrary == null)
                                    {
                                        pu.AllowBlankSelection = false;
                                    }
                                    else
                                    {
                                        if (ApplicationSettings.ProductionBlankAllowForBlankSizeCheckingWorkflowAllowOthers)
                                        {
                                            pu.AllowBlankSelection = true;
                                        }
                                        else
                                        {
                                            pu.AllowBlankSelection = false;
                                        }
                                    }
                                    pu.MaterialBlockLibraryEntryView = newCmb;
                                }
                                catch (Exception ex)
                                {
                                    //Not really important to handle this exception.
                                    ErrorReporting.HandleException(new Exception("ProductionBlankProcessor.MaterialBlockLibraryEntryForBlankSizeCheckOnly.Error", ex));
                                }
                            }
                            else
                            {
                                // The earlier checks skip every tooth that has no forced view and
                                // no usable restriction, so a forced library view is always
                                // present on this path. That is why the code below can read its
                                // members directly. If the temporary nesting cannot be created,
                                // processing stops with StopProcessorControlWithoutErrorException.
                                try
                                {
                                    if (NestingTemp == null)
                                    {
                                        NestingTemp = new DentalNesting.Nesting(ForNesting: true);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorReporting.HandleException(new Exception("ProductionBlankProcessor could not initialize Nesting", ex));
                                    throw new StopProcessorControlWithoutErrorException();
                                }
                                // The shared nesting is cleared before use, so block and collision
                                // data from an earlier unit do not carry over.
                                NestingTemp.Clear();
                                machineD = null;
                                MachineDescriptor? oldMachine = null;
                                // Machine choice, from weakest to strongest: the view's machine
                                // filter, used only if nothing else is set; the old blank's
                                // machine, unless slot and colour are being reloaded, and only if
                                // a CNC machine selector exists; the explicitly forced machine;
                                // and finally, when reloading slot and colour, the view's filter
                                // or the selected slot's machine.
                                if (!reloadCurrentColorAndSlotFromLibraryView && existingBlank != null && cncMachineSelector != null)
                                {
                                    oldMachine = GetMachineOfExistingBlank(existingBlank);
                                }
                                if (!reloadCurrentColorAndSlotFromLibraryView && machineD == null)
                                {
                                    machineD = oldMachine;
                                }
                                if (forceToSwitchToThisMachineDescriptor != null)
                                {
                                    machineD = forceToSwitchToThisMachineDescriptor;
                                }
                                if (reloadCurrentColorAndSlotFromLibraryView | reloadCurrentColorFromLibraryView)
                                {
                                    if (forceUseThisMaterialBlankView != null)
                                    {
                                        // Reloading from the view always forces a resave. Only the
                                        // colour is taken when reloading colour alone.
                                        // oldColorName is also replaced, so the material colour
                                        // stored at the end follows the new selection.
                                        forceResave = true; //only used if existing blank is selected.

                                        var forceMatView = forceUseThisMaterialBlankView;
                                        if (forceMatView != null)
                                        {
                                            if (forceMatView.SelectedColor is not null)
                                            {
                                                forcedColor = forceMatView.SelectedColor.MaterialBlockColorType;
                                                oldColorName = forcedColor.ColorName;
                                            }
                                            if ((forceMatView.SelectedSlot is not null) && reloadCurrentColorAndSlotFromLibraryView)
                                            {
                                                forcedSlot = forceMatView.SelectedSlot.MaterialBlockSlot;
                                                if (forceMatView.CurrentMachineDescriptorFilter != null)
                                                {
                                                    machineD = forceMatView.CurrentMachineDescriptorFilter;
                                                }
                                                else if (forceMatView.SelectedSlot.MachineDescriptor != null)
                                                {
                                                    machineD = forceMatView.SelectedSlot.MachineDescriptor;
                                                }
                                            }
                                        }
                                    }
                                }
                                if (machineD == null)
                                {
                                    machineD = forceUseThisMaterialBlankView.CurrentMachineDescriptorFilter;
                                }
                                // The descriptor and slot are resolved only if the nesting
                                // actually switched to the requested machine (reference equality).
                                // Otherwise the slot and colour chosen so far are passed on
                                // unchecked.
                                NestingTemp.SetCurrentMachineDescriptor(machineD, true); //Allow nesting refs

                                var currentMaterialBlockLibraryEntry = forceUseThisMaterialBlankView.MaterialBlockLibraryEntry;

                                if (NestingTemp.CurrentMachineDescriptor != null && machineD == NestingTemp.CurrentMachineDescriptor)
                                {

                                    var materialDescriptor = currentMaterialBlockLibraryEntry.MaterialDescriptor;
                                    List<MaterialBlockSlot>? listSlotList = null;
                                    if (forcedSlot != null)
                                    {
                                        listSlotList = [forcedSlot];
                                    }
                                    // First the descriptor is built restricted to the requested
                                    // slot. If that fails, it is built without any slot, so a slot
                                    // that does not exist does not stop the material from
                                    // resolving.
                                    var materialBlockTypeDescriptor = DentalNesting.Nesting.MaterialBlockTypeProvider.CreateMaterialDescriptorInstance(machineD, materialDescriptor, forcedSlot?.ID, false, true, false, listSlotList);
                                    if (materialBlockTypeDescriptor == null)
                                    {
                                        materialBlockTypeDescriptor = DentalNesting.Nesting.MaterialBlockTypeProvider.CreateMaterialDescriptorInstance(machineD, materialDescriptor, null, false, true, false, null); //First create without slot if it should not exist.
                                    }
                                    if (materialBlockTypeDescriptor != null)
                                    {
                                        // Without a forced colour, the old blank's stored
                                        // "BlankColorName" is mapped onto the resolved
                                        // descriptor's colour list by name. This applies unless
                                        // slot and colour are being reloaded. If the name is not
                                        // in the list, the colour stays unset.
                                        if (forcedColor == null && existingBlank != null && materialBlockTypeDescriptor.MaterialColorList != null && !reloadCurrentColorAndSlotFromLibraryView)
                                        {
                                            var colorName = existingBlank.GetMeshData_String("BlankColorName");
                                            if (!string.IsNullOrEmpty(colorName))
                                            {
                                                forcedColor = materialBlockTypeDescriptor.MaterialColorList.FirstOrDefault(c => c.ColorName == colorName);
                                            }
                                        }

                                        // A requested slot is kept only if the resolved descriptor
                                        // contains it, by reference or by ID. Otherwise the slot
                                        // is looked up again in this order: the requested slot's ID
                                        // (the old blank's "BlankSlotId" unless reloading from the
                                        // library view) in the descriptor's own slots, then the
                                        // same ID in other holder configurations, then the default
                                        // slot of the first configuration that has a support
                                        // connector (named or with a positive size), has slots,
                                        // and is not a premill abutment.
                                        if (forcedSlot == null || (!materialBlockTypeDescriptor.Slots.Contains(forcedSlot) && !materialBlockTypeDescriptor.Slots.Any(s => s.ID == forcedSlot.ID)))
                                        {
                                            oldSlotId = forcedSlot?.ID;
                                            if (forcedSlot != null)
                                            {
                                                oldSlotName = forcedSlot.ID;
                                            }
                                            forcedSlot = null;
                                            if (existingBlank != null && !reloadCurrentColorAndSlotFromLibraryView)
                                            {
                                                oldSlotId = existingBlank.GetMeshData_String("BlankSlotId");
                                            }

                                            if (!string.IsNullOrEmpty(oldSlotId) && materialBlockTypeDescriptor.Slots != null)
                                            {
                                                forcedSlot = materialBlockTypeDescriptor.Slots.FirstOrDefault(s => s.ID == oldSlotId);
                                            }
                                            if (forcedSlot == null && materialBlockTypeDescriptor != null && materialBlockTypeDescriptor.OtherPossibleHolderConfigurations != null && materialBlockTypeDescriptor.OtherPossibleHolderConfigurations.Count > 0)
                                            {
                                                if (!string.IsNullOrEmpty(oldSlotId))
                                                {
                                                    foreach (var configOther in materialBlockTypeDescriptor.OtherPossibleHolderConfigurations)
                                                    {
                                                        if (configOther.Slots != null && configOther.Slots.Count > 0)
                                                        {
                                                            forcedSlot = configOther.Slots.FirstOrDefault(s => s.ID == oldSlotId); //best restoration
                                                            if (forcedSlot != null)
                                                            {
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                                if (forcedSlot == null)
                                                {
                                                    var configOtherL = materialBlockTypeDescriptor.OtherPossibleHolderConfigurations.FirstOrDefault(o => (!string.IsNullOrWhiteSpace(o.SupportConnector) || (!double.IsNaN(o.SupportConnectorSize) && o.SupportConnectorSize > 0)) && (o.Slots != null && o.Slots.Count > 0) && (!o.IsPremillAbutment));
                                                    forcedSlot = configOtherL?.GetDefaultSlot(null);
                                                }
                                            }
                                        }
                                    }
                                }

                                // A machine different from the old blank's forces a resave, so the
                                // new machine's data is written with the blank.
                                if (oldMachine != NestingTemp.CurrentMachineDescriptor)
                                {
                                    forceResave = true;
                                }

                                try
                                {
                                    // The autosave name is "ProductionBlankProcessor_" plus the
                                    // project name plus the unit's tooth numbers in file-name
                                    // form. It is passed, with an empty extension, to the block
                                    // creation below.
                                    var autoSaveFileName = "ProductionBlankProcessor_" + GetJaw().ProjectName + "_" + toothEnum.ToothNumbersForFileNames(true);
                                    var autoSaveLongExtension = "";
                                    if (currentMaterialBlockLibraryEntry.MaterialDescriptor is not null)
                                    {
                                        // Only a material known to the type provider marks the
                                        // blank for placement into the machine. That is required
                                        // before supports can be used. The material's catalogue
                                        // dimensions and geometry serve as defaults until the
                                        // created block supplies its own.
                                        var currentMaterial = DentalNesting.Nesting.MaterialBlockTypeProvider.GetMaterialDescriptorByName(currentMaterialBlockLibraryEntry.MaterialDescriptor);
                                        if (currentMaterial != null)
                                        {
                                            shouldPlaceBlankIntoMachine = true;
                                            blankHeight = currentMaterial.Height;
                                            blankWidth = currentMaterial.Width;
                                            blankLength = currentMaterial.Length;
                                            blankGeometryType = currentMaterial.GeometryType;
                                            if (currentMaterial.HasScaleFactor)
                                            {
                                                var restrangeMidMillScaleFactorOldScaleFactorDbl = false;
                                                // If the unit carries a scale factor but the
                                                // material differs from the old blank's, the unit's
                                                // scale override is reset and the user's factor is
                                                // dropped. Example: old material A, new material B,
                                                // unit scale 1.25 means the override is cleared and
                                                // B's default factor applies.
                                                if (!double.IsNaN(pu.ScaleFactorSystemIndependent)) //small blanks are being used but the new blank is more restrictive - scaling is not allowed anymore!
                                                {

                                                    if (!string.IsNullOrWhiteSpace(oldBlankMatrixMaterialDescriptor) && oldBlankMatrixMaterialDescriptor != currentMaterialBlockLibraryEntry.MaterialDescriptor) //Blank setup is different!
                                                    {
                                                        restrangeMidMillScaleFactorOldScaleFactorDbl = true;
                                                    }
                                                    if (restrangeMidMillScaleFactorOldScaleFactorDbl)
                                                    {
                                                        pu.ScaleFactorSystemIndependendOverride(double.NaN);
                                                        useUserScale = false;
                                                    }
                                                }
                                                // Scale priority: the kept user factor, flagged as
                                                // reused for the notification below; then the
                                                // material's positive default; otherwise a warning
                                                // that the default is missing.
                                                if (!double.IsNaN(scaleFactorForBlank) && scaleFactorForBlank > 0 && useUserScale && !restrangeMidMillScaleFactorOldScaleFactorDbl)
                                                {
                                                    userScaleFactorWasReused = true;
                                                }
                                                else if (!double.IsNaN(currentMaterial.ScaleFactorDefault) && currentMaterial.ScaleFactorDefault > 0)
                                                {
                                                    scaleFactorForBlank = currentMaterial.ScaleFactorDefault;
                                                }
                                                else
                                                {
                                                    DentalGUIHelper.SolverenNotification.Show("SetProductionBlankMissingDefaultScaleFactor", this.Title, MessageBoxImage.Warning, true);
                                                }
                                            }
                                            else
                                            {
                                                // A material without a scale factor clears any unit
                                                // scale override and drops the user factor.
                                                if (!double.IsNaN(pu.ScaleFactorSystemIndependent)) //small blanks are being used but the new blank is more restrictive - scaling is not allowed anymore!
                                                {
                                                    pu.ScaleFactorSystemIndependendOverride(double.NaN);
                                                    useUserScale = false;
                                                }
                                            }
                                        }
                                    }
                                    // The block is created from the library prototype on the
                                    // temporary nesting. It uses the chosen machine, scale factor,
                                    // slot and colour name, with the base-resolution display type.
                                    mb = DentalNesting.MaterialBlockLibrary.CreateBlockFromPrototypeOnTemporaryNesting(NestingTemp, machineD, currentMaterialBlockLibraryEntry, autoSaveFileName, autoSaveLongExtension, null, scaleFactorForBlank, forcedSlot, forcedColor?.ColorName, null, null, 0, null, null, NestingScaleFactorDisplayType.FactorWithBaseResolution);

                                    if (mb != null)
                                    {
                                        if (!double.IsNaN(scaleFactorForBlank) && scaleFactorForBlank > 0 && useUserScale)
                                        {
                                            // When a user factor was requested, the created block
                                            // is expected to carry it to within 0.0001.
                                            Trace.Assert(Math.Abs(scaleFactorForBlank - mb.ScaleFactorCurrently) < 0.0001, "Math.Abs(scaleFactorForBlank - mb.ScaleFactorCurrently) < 0.0001");
                                        }

                                        {
                                            // The slot and colour the block actually received
                                            // replace the requested ones. That way the metadata,
                                            // the view and the unit selections below agree with
                                            // the block.
                                            if (mb.MaterialBlockSlot != null)
                                            {
                                                forcedSlot = mb.MaterialBlockSlot;
                                            }
                                            if (mb.MaterialColorType is not null)
                                            {
                                                forcedColor = mb.MaterialColorType;
                                            }
                                            var blockMatDescr = mb.MaterialDescriptorInstance;
                                            if (blockMatDescr != null)
                                            {
                                                // Each dimension prefers the block's descriptor
                                                // instance and falls back to the block's own size
                                                // when the instance value is NaN.
                                                blankHeight = double.IsNaN(blockMatDescr.Height) ? mb.Height : blockMatDescr.Height;
                                                blankWidth = double.IsNaN(blockMatDescr.Width) ? mb.Width : blockMatDescr.Width;
                                                blankLength = double.IsNaN(blockMatDescr.Length) ? mb.Length : blockMatDescr.Length;
                                                blankGeometryType = blockMatDescr.GeometryType;
                                            }
                                            {
                                                // If the unit already shows this view, it is updated
                                                // in place with the machine, slot and colour.
                                                // Otherwise a fresh view is built from the same
                                                // entry with the nesting's machine and the block's
                                                // slot and colour, and stored both locally and on
                                                // the unit. The old production strategy is restored
                                                // only when one was recorded.
                                                if (pu.MaterialBlockLibraryEntryView != forceUseThisMaterialBlankView)
                                                {
                                                    var newBlankView = new MaterialBlockLibraryEntryView(forceUseThisMaterialBlankView.MaterialBlockLibraryEntry, NestingTemp.CurrentMachineDescriptor, mb.MaterialBlockSlot, mb.MaterialColorType);
                                                    forceUseThisMaterialBlankView = newBlankView;
                                                    pu.MaterialBlockLibraryEntryView = newBlankView;
                                                }
                                                else
                                                {
                                                    forceUseThisMaterialBlankView.CurrentMachineDescriptorFilter = machineD;
                                                    forceUseThisMaterialBlankView.UpdateMaterialBlockTypeDescriptor(forcedSlot, forcedColor);
                                                }

                                                pu.SetSelectedSlot(forcedSlot);
                                                pu.SetSelectedColor(forcedColor);
                                                if (!string.IsNullOrWhiteSpace(oldStrategy))
                                                {
                                                    pu.SetSelectedProductionStrategy(oldStrategy);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without a block, the blank is not placed into the
                                        // machine, so no support sub-nesting is attempted for it.
                                        shouldPlaceBlankIntoMachine = false;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Unlike the per-tooth handler, a failure while creating the
                                    // block ends the whole update. The finally blocks still undo
                                    // the counter, snapshot and re-entrancy state.
                                    ErrorReporting.HandleException(ex, false);
                                    return;
                                }
                                NestingTemp.SetMaterialBlock(mb, true, machineD);

                                // The allowed blank distance is resolved again. The first non-NaN
                                // value wins, in this order: the selected slot holder's override,
                                // the material descriptor's override, the application override. If
                                // all are NaN, the block's empty space is left unchanged.
                                blankAllowedDistance = double.NaN;
                                blankResultMaterialDescriptor ??= mb.MaterialDescriptorInstance;
                                if (pu.SelectedSlotHolder != null && pu.SelectedSlotHolder.ProductionBlankOverrideAllowedBlankDistance.HasValue && !double.IsNaN(pu.SelectedSlotHolder.ProductionBlankOverrideAllowedBlankDistance.Value))
                                {
                                    blankAllowedDistance = pu.SelectedSlotHolder.ProductionBlankOverrideAllowedBlankDistance.Value;
                                }
                                else if (blankResultMaterialDescriptor != null && blankResultMaterialDescriptor.ProductionBlankOverrideAllowedBlankDistance.HasValue && !double.IsNaN(blankResultMaterialDescriptor.ProductionBlankOverrideAllowedBlankDistance.Value))
                                {
                                    blankAllowedDistance = blankResultMaterialDescriptor.ProductionBlankOverrideAllowedBlankDistance.Value;
                                }
                                else if (!double.IsNaN(ApplicationSettings.ProductionBlankOverrideAllowedBlankDistance)) //ApplicationSettings.AllowedBlankDistance is not set since the old approach is not used anymore.
                                {
                                    blankAllowedDistance = ApplicationSettings.ProductionBlankOverrideAllowedBlankDistance;
                                }

                                if (!double.IsNaN(blankAllowedDistance) && mb is not null)
                                {
                                    mb.SetMaterialEmptySpace(blankAllowedDistance, 0);
                                }

                                // After the block is set, the machine coordinate system and
                                // collision objects are rebuilt. A support holder area then exists
                                // only if the holder configuration provides one. If it does,
                                // supports follow ProductionBlankCreateSupport when that setting
                                // is set, otherwise whether tool paths can be calculated.
                                NestingTemp.UpdateMaterialBlockCoordinateSystemForMachine(true);

                                NestingTemp.ReloadCollisionObjects(true);
                                if (NestingTemp.MaterialBlockSupportHolderArea != null)
                                {
                                    blankSupportWasUsed = true;
                                    pu.ProductionBlankCreateSupport = ApplicationSettings.ProductionBlankCreateSupport ?? pu.ToolPathCalculationPossible;
                                }
                                else
                                {
                                    pu.ProductionBlankCreateSupport = false;
                                }

                                // The scale is reported when it differs from 1, or when the unit
                                // both shows and requires a scale factor. The value is rounded to
                                // four decimals, so 1.234567 reads "1.2346". A converted form is
                                // appended for display types other than Undefined and
                                // FactorWithBaseResolution.
                                if (mb.ScaleFactorCurrently != 1 || (pu != null && pu.ShowScaleFactorInThisStep && pu.IsScaleFactorRequired))
                                {
                                    var round = Math.Round(mb.ScaleFactorCurrently, 4);
                                    string scale = round.ToString();
                                    var scaleDisplayType = "";
                                    if (pu != null)
                                    {
                                        if (pu.Scaling_SelectedEntryDescriptor != null)
                                        {
                                            var scaleConversion = pu.ScaleFactorTypeSelected;
                                            if (scaleConversion != NestingScaleFactorDisplayType.Undefined && scaleConversion != NestingScaleFactorDisplayType.FactorWithBaseResolution)
                                            {
                                                scaleDisplayType = " = " + NestingScalingTools.GetDescription(scaleConversion) + ": " + Nesting.ConvertScaleFactorForDisplayString(pu.Scaling_SelectedEntryDescriptor, scaleConversion, mb.ScaleFactorCurrently);
                                            }
                                        }
                                    }
                                    // Notifications shown for an earlier scale factor are hidden
                                    // by their stored text and forgotten, so only the current
                                    // factor is announced.
                                    if (pu != null && pu.ScaleFactorOldSolverenNotifications != null && pu.ScaleFactorOldSolverenNotifications.Count > 0)
                                    {
                                        foreach (string s in pu.ScaleFactorOldSolverenNotifications)
                                        {
                                            DentalGUIHelper.SolverenNotification.Hide(s, this.Title);
                                        }
                                        pu.ScaleFactorOldSolverenNotifications.Clear();
                                        Trace.Assert(double.IsNaN(pu.ScaleFactorSystemIndependent) || Math.Abs(mb.ScaleFactorCurrently - pu.ScaleFactorSystemIndependent) < 0.0001, "Double.IsNaN(pu.ScaleFactorSystemIndependent) || Math.Abs(mb.ScaleFactorCurrently - pu.ScaleFactorSystemIndependent) < 0.0001");
                                    }

                                    // Only a reinitialising call announces the factor: as
                                    // information when the user's factor was reused, otherwise as
                                    // a warning. The text is kept on the unit so the next run can
                                    // hide it.
                                    if (forceUpdateDueToReinitialize)
                                    {
                                        string? solverenNotString = null;
                                        if (userScaleFactorWasReused == true)
                                        {
                                            _ = DentalGUIHelper.SolverenNotification.Show(solverenNotString = ConfigBase.Translation.StringFormat("SetProductionBlankUsingOldUserDefinedScaleFactor", scale + scaleDisplayType), this.Title, MessageBoxImage.Information, true);
                                        }
                                        else
                                        {
                                            _ = DentalGUIHelper.SolverenNotification.Show(solverenNotString = ConfigBase.Translation.StringFormat("SetProductionBlankUsingScaleFactor", scale + scaleDisplayType), this.Title, MessageBoxImage.Warning, true);
                                        }
                                        if (!string.IsNullOrWhiteSpace(solverenNotString) && pu != null)
                                        {
                                            pu.ScaleFactorOldSolverenNotifications ??= [];
                                            pu.ScaleFactorOldSolverenNotifications.Add(solverenNotString);
                                        }
                                    }

                                    Trace.Assert(double.IsNaN(pu.ScaleFactorSystemIndependent) || Math.Abs(scaleFactorForBlank - pu.ScaleFactorSystemIndependent) < 0.0001, "Double.IsNaN(pu.ScaleFactorSystemIndependent) || Math.Abs(scaleFactorForBlank - pu.ScaleFactorSystemIndependent) < 0.0001");
                                    // From here on the factor the block really uses is what gets
                                    // stored and applied to the mesh.
                                    scaleFactorForBlank = mb.ScaleFactorCurrently;
                                }
                            }

                            // A missing, NaN or zero machine matrix is replaced by identity, so
                            // the inverse exists. The inverse brings the support holder area axis
                            // and the machine X axis into the blank's generic coordinates. The X
                            // axis later decides which tilt limit belongs to which blank axis.
                            var assumedMachineMatrix = mb!.MatrixGenericMaterialBlankToMachineCoordinateSystem ?? Matrix4.Identity;
                            if (assumedMachineMatrix.isNaN_Or_Infinity || assumedMachineMatrix.isZero)
                            {
                                assumedMachineMatrix = Matrix4.Identity;
                            }

                            var inverseMachineMatrix = assumedMachineMatrix.Inverse();
                            var animationAxis = inverseMachineMatrix.MultDirMatrix(NestingTemp.MaterialBlockSupportHolderAreaAxis);
                            var machineAxisX = inverseMachineMatrix.MultDirMatrix(NestingTemp.MachineAxisX);
                            _ = inverseMachineMatrix.MultDirMatrix(NestingTemp.MachineAxisY);

                            bu = null;

                            ToothPart? blankSupportHolderArea = null;
                            ToothPart? blankAllowedAreaMarker = null;
                            var undoBlankAnimationError = false;

                            // Supports need all four conditions: a nesting, supports enabled for
                            // the unit, a blank placed into the machine, and a support holder area
                            // found after the collision reload.
                            var blankSupportIsUsable = NestingTemp != null && pu.ProductionBlankCreateSupport && shouldPlaceBlankIntoMachine && blankSupportWasUsed == true;

                            if (NestingTemp is not null)
                            {
                                // The allowed-area marker copies the trimmed non-collision area
                                // into blank coordinates. It is hidden, excluded from
                                // serialization, and added to the viewer only by setting. When the
                                // area is empty, undoBlankAnimationError is set, so any old marker
                                // is removed from the teeth later.
                                ViewerObject? blankSupportHolderAreaNearestLightYellow = NestingTemp.MaterialBlockAllowedNonCollisionAreaWhereMaterialSpaceDistanceWasTrimmedAway;
                                if (blankSupportHolderAreaNearestLightYellow is not null && blankSupportHolderAreaNearestLightYellow.TriangleCount > 0)
                                {
                                    blankAllowedAreaMarker = new ToothPart(pu.ProductionBlankAllowedAreaMarkerType, GetScene());
                                    blankAllowedAreaMarker.SetMeshFrom(blankSupportHolderAreaNearestLightYellow);

                                    blankAllowedAreaMarker.MatrixToWorld = inverseMachineMatrix;
                                    blankAllowedAreaMarker.ApplyTransformationToMesh();

                                    blankAllowedAreaMarker.SetMeshData_Matrix4("BlankMatrix", Matrix4.Identity);

                                    blankAllowedAreaMarker.SetProcessorsUsed(m_processor!.GetType());
                                    blankAllowedAreaMarker.IsAddedToViewer = ApplicationSettings.ProductionBlankAddAllowedAreaToViewer;

                                    blankAllowedAreaMarker.Visible = false;
                                    blankAllowedAreaMarker.SerializationDisabled = true;
                                }
                                else
                                {
                                    undoBlankAnimationError = true;
                                }
                                // The decoration uses the support holder area. If that is empty,
                                // it uses the machine orbit decorator instead, unless the setting
                                // says machine colliders are ignored when there is no slot holder.
                                // With neither, no decoration part is made.
                                ViewerObject? animationSpaceArea = NestingTemp.MaterialBlockSupportHolderArea;
                                if (animationSpaceArea is null || animationSpaceArea.TriangleCount == 0)
                                {
                                    if (!ApplicationSettings.ProductionBlankIgnoreMachineCollidersWhenItsNotASlotHolder)
                                    {
                                        animationSpaceArea = NestingTemp.MachineOrbitDecorator;
                                    }
                                }
                                if (animationSpaceArea != null && animationSpaceArea.TriangleCount > 0)
                                {
                                    blankSupportHolderArea = new ToothPart(pu.ProductionBlankDecorationType, GetScene());
                                    // The mesh is taken with CopyMeshFrom when supports are
                                    // usable, because the nesting then lives on as the unit's
                                    // sub-nesting. Otherwise SetMeshFrom is used.
                                    if (!blankSupportIsUsable)
                                    {
                                        blankSupportHolderArea.SetMeshFrom(animationSpaceArea);
                                    }
                                    else
                                    {
                                        blankSupportHolderArea.CopyMeshFrom(animationSpaceArea);
                                    }
                                    blankSupportHolderArea.MatrixToWorld = inverseMachineMatrix;
                                    blankSupportHolderArea.ApplyTransformationToMesh();
                                    blankSupportHolderArea.SetMeshData_Matrix4("BlankMatrix", Matrix4.Identity);

                                    blankSupportHolderArea.SetProcessorsUsed(m_processor!.GetType());
                                    blankSupportHolderArea.IsAddedToViewer = true;
                                }
                            }
                            // A block without a descriptor is recorded under the bare restriction
                            // tag. The metadata and the per-material placement keys below
                            // therefore always have a non-empty name.
                            string? actualMaterialDescriptor = mb.MaterialDescriptor;
                            if (string.IsNullOrEmpty(actualMaterialDescriptor))
                            {
                                actualMaterialDescriptor = ProductionBlankRestrictionTag;
                            }

                            forceResave = true;

                            // The edit interface of the old blank is removed before its mesh is
                            // replaced. A new one is set up for the rebuilt blank at the end.
                            if (editInterfaceCoordinator != null)
                            {
                                editInterfaceCoordinator.RemoveEditInterface(existingBlank, this);
                            }
                            ToothPart? normalBlank = null;
                            // The old blank object is reused so that the teeth keep referencing
                            // the same part. Its old mesh, matrix, metadata and merged sources are
                            // first copied into the snapshot `bu`. Then the original is cleared
                            // and filled with the new block mesh. From then on `existingBlank`
                            // refers to the snapshot, so the old placement data is read from the
                            // copy.
                            if (existingBlank != null)
                            {
                                bu = new ToothPart(pu.ProductionBlankType, GetScene());
                                bu.MatrixToWorld = existingBlank.MatrixToWorld;
                                bu.CopyMeshFrom(existingBlank);

                                bu.SetMeshData_FromMesh(existingBlank, true);
                                bu.MergedPartSourceToothPartsAddList(existingBlank.MergedPartSourceToothParts);
                                existingBlank.ClearMesh();
                                existingBlank.ClearMeshData();
                                existingBlank.CopyMeshFrom(mb);

                                normalBlank = existingBlank;

                                existingBlank = bu;



                                // The rework and wizard request flags are copied back from the
                                // snapshot, so rebuilding the blank does not reset those requests.
                                normalBlank.SetMeshData_FromMesh_For_Name(existingBlank, "NestingProductionProcessorRequestProduceAgain"); //Do not Overwrite RequestForRework State...
                                normalBlank.SetMeshData_FromMesh_For_Name(existingBlank, "NestingProductionProcessorWizardRequested");//Do not Overwrite Wizard request State...
                                normalBlank.SetRenderEffect(null);
                            }
                            else
                            {
                                normalBlank = new ToothPart(pu.ProductionBlankType, GetScene());
                                if (!blankSupportIsUsable)
                                {
                                    normalBlank.SetMeshFrom(mb);
                                }
                                else
                                {
                                    normalBlank.CopyMeshFrom(mb);
                                }
                            }
                            // Both the nesting's own allowed distance and the resolved override
                            // (possibly NaN) are stored on the blank.
                            normalBlank.SetMeshData_Double("BlankAllowedDistance", mb.Nesting.GetNestingParameterOrDefault(NestingParam.AllowedDistance));
                            normalBlank.SetMeshData_Double("BlankAllowedDistanceOverride", blankAllowedDistance);

                            // Support tasks are finished, then the unit's previous sub-nesting is
                            // disposed and removed under the dictionary lock, before a new one may
                            // be registered.
                            if (_ProductionUnitNestings != null)
                            {
                                CreateSupportTasksRunningFinishThis(pu, true);

                                lock (_ProductionUnitNestings)
                                {
                                    if ((_ProductionUnitNestings != null) && _ProductionUnitNestings.ContainsKey(pu))
                                    {
                                        _ProductionUnitNestings[pu].Dispose();
                                        _ProductionUnitNestings.Remove(pu);
                                    }
                                }
                            }

                            bool nestingParameterSet = false;
                            if (blankSupportIsUsable)
                            {
                                // The dictionary is created on first use. A throwaway
                                // NestingProcessor is pointed at the temporary nesting to merge
                                // the reconstructions into it.
                                _ProductionUnitNestings ??= [];
                                try
                                {
                                    using DentalProcessors.NestingProcessor dummyNestingProcessor = new();
                                    {
                                        dummyNestingProcessor.m_NestingObject = NestingTemp;
                                        try
                                        {
                                            List<ToothPart> mergedNestingMember = [.. pu];
                                            // Element indices within the bridge are computed for
                                            // all parts before any sub-object data is written.
                                            var elementIndexLookup = ToothSorter.GetElementIndicesInBridge(mergedNestingMember); //Prepare (and strip StlProcessorIndexInBridge information stored in shared MeshData)

                                            for (int i = 0; i < mergedNestingMember.Count; i++)
                                            {
                                                var m = mergedNestingMember[i];

                                                // Only parts that are not merged parts and were not
                                                // produced by a merge processor are tagged. Each of
                                                // their sub-objects gets the element index, the
                                                // tooth number (0 for a part spanning several
                                                // teeth), the comma-separated tooth numbers, and the
                                                // insertion and occlusal axes in world coordinates.
                                                // For bottom parts the longest margin boundary is
                                                // stored as well.
                                                if (!ToothPartTypeCollection.MergedParts.Contains(m.PartType) && !m.GetProcessorsUsed(typeof(MergePartsToWaxupProcessor)) && !m.GetProcessorsUsed(typeof(MergePartsProcessor)))
                                                {
                                                    DentalProcessors.NestingProcessor.AppendMeshDataIntToAllSubObjects(m, "SubObject_ElementIndexInBridge", elementIndexLookup[m]);
                                                    if (m.Teeth.Count == 1)
                                                    {
                                                        DentalProcessors.NestingProcessor.AppendMeshDataIntToAllSubObjects(m, "SubObject_ToothNumber", m.Tooth.ToothNumber);
                                                    }
                                                    else
                                                    {
                                                        DentalProcessors.NestingProcessor.AppendMeshDataIntToAllSubObjects(m, "SubObject_ToothNumber", 0);
                                                    }
                                                    DentalProcessors.NestingProcessor.AppendMeshDataStringToAllSubObjects(m, "SubObject_ToothNumbers", ToothList.ToothNumbersCommaseparated(m.Teeth, true));

                                                    DentalProcessors.NestingProcessor.AppendMeshDataDirectionToAllSubObjects(m, "SubObject_AxisInsertion", m.MatrixToWorld.MultDirMatrix(DentalData.Tooth.AxisInsertionForBridge(m.Teeth)));
                                                    DentalProcessors.NestingProcessor.AppendMeshDataDirectionToAllSubObjects(m, "SubObject_AxisO", m.MatrixToWorld.MultDirMatrix(m.AxisOcclusal));
                                                    if (ToothPartTypeCollection.Bottoms.Contains(m.PartType)) //speed up GenericPrepProcessors the marginline is known here
                                                    {
                                                        var margin = MeshWay.GetLongestBoundary(m, FeatureLabel.Unknown, FeatureLabel.MarginLine | FeatureLabel.AlignedMargin | FeatureLabel.MarginLinePreferredEnabled);
                                                        if (margin != null)
                                                        {
                                                            var mWorld = margin.Points;
                                                            m.SetMeshData_PointArray("SubObject_MarginForTemporaryProductionBlankPurposes", mWorld);
                                                        }
                                                    }

                                                }
                                            }
                                            // The reconstructions must merge into exactly one part
                                            // with triangles. Any other result throws. The outer
                                            // handler then removes the supports and reports a
                                            // sub-nesting failure.
                                            var newTpsL = dummyNestingProcessor.AddReconstructionsAsOneSingleMergedPart([.. pu], false);

                                            if (newTpsL == null || newTpsL.Count == 0)
                                            {
                                                throw new Exception("NoNestableParts");
                                            }
                                            if (newTpsL.Count != 1)
                                            {
                                                throw new Exception("TooManyNestedParts");
                                            }
                                            var anyValidRestorationOfSize = newTpsL[0];

                                            if (anyValidRestorationOfSize == null || anyValidRestorationOfSize.TriangleCount == 0)
                                            {
                                                throw new Exception("InvalidNestParts");
                                            }

                                            // The temporary nesting becomes the unit's sub-nesting
                                            // under the lock, after the sprue editor model is
                                            // built if that setting is enabled.
                                            lock (_ProductionUnitNestings)
                                            {
                                                if (ApplicationSettings.ProductionBlankCreateSupportShowSprueEditorAllowDisconnectAfterMillingPercentage)
                                                {
                                                    CreateOrUpdateSprueEditorModel(pu, NestingTemp);
                                                }

                                                _ProductionUnitNestings[pu] = NestingTemp;
                                            }
                                            if (!double.IsNaN(blankAllowedDistance) && anyValidRestorationOfSize is not null)
                                            {
                                                anyValidRestorationOfSize.SetMaterialEmptySpace(blankAllowedDistance, 0);
                                            }

                                            // Ownership passes to the dictionary. NestingTemp is
                                            // set to null so the next update creates a fresh
                                            // temporary nesting. The processor's reference is
                                            // dropped before its using block ends.
                                            // nestingParameterSet records that the supports stay.
                                            NestingTemp.IsTemporaryHiddenNestingButForRemoteControl = true;
                                            NestingTemp = null;
                                            dummyNestingProcessor.m_NestingObject = null; //reassign

                                            nestingParameterSet = true;
                                        }
                                        catch
                                        {
                                            // On failure the nesting is cleared and detached from
                                            // the processor, then the exception is passed on to
                                            // the outer handler.
                                            NestingTemp.Clear(false);
                                            dummyNestingProcessor.m_NestingObject = null; //reassign
                                            throw;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    RemoveCurrentBlankSupports(pu);
                                    ErrorReporting.HandleException(new Exception("ProductionBlankSubNestingInitCrash", ex));
                                }
                            }

                            // Without a registered sub-nesting, the supports, the block and the
                            // temporary nesting contents are discarded, and supports are switched
                            // off for the unit.
                            if (!nestingParameterSet)
                            {
                                //We have added nestable reconstructions but as we didn't use the new reconstructions we need to remove them again
                                RemoveCurrentBlankSupports(pu);
                                mb!.Dispose();
                                NestingTemp?.Clear();
                                pu.ProductionBlankCreateSupport = false;
                            }

                            // The blank mesh is moved into blank coordinates with the inverse
                            // machine matrix. A scale factor other than 1 then shrinks or enlarges
                            // it by the reciprocal. Example: a factor of 1.25 scales the blank and
                            // the allowed-area marker by 0.8. The decoration is not rescaled.
                            normalBlank.MatrixToWorld = inverseMachineMatrix;
                            normalBlank.ApplyTransformationToMesh();
                            if (scaleFactorForBlank != 1)
                            {
                                var blankInsertScaling = Matrix4.Scaling(1 / scaleFactorForBlank, Vec3.Zero);
                                normalBlank.MatrixToWorld *= blankInsertScaling;
                                normalBlank.ApplyTransformationToMesh();
                                if (blankAllowedAreaMarker is not null)
                                {
                                    blankAllowedAreaMarker.MatrixToWorld *= blankInsertScaling;
                                    blankAllowedAreaMarker.ApplyTransformationToMesh();
                                }
                            }
                            if (ApplicationSettings.ProductionBlankProcessorExportBlanksToDebugFile)
                            {
                                normalBlank.__SaveToDebugFile("ProductionBlankProcessor_" + actualMaterialDescriptor + ".stl");
                            }

                            // Placements are remembered per material. The snapshot's valid
                            // "BlankMatrix" combined with its world matrix is saved under
                            // "BlankMatrix_" plus the old material name. For the same material
                            // that placement is reused. For another material, the placement saved
                            // earlier for that material is used, or zero if there is none.
                            // Example: switching A to B and back to A restores A's placement.
                            var oldBlankMatrix = Matrix4.Zero;
                            string? oldBlankMatrixMaterialDescriptor2 = null;
                            if (existingBlank != null)
                            {
                                var t2 = existingBlank.GetMeshData_Matrix4("BlankMatrix").GetValueOrDefault(Matrix4.Zero);
                                if (!t2.isNaN_Or_Infinity && !t2.isZero)
                                {
                                    oldBlankMatrixMaterialDescriptor2 = existingBlank.GetMeshData_String("MaterialDescriptor");
                                    if (!string.IsNullOrEmpty(oldBlankMatrixMaterialDescriptor2))
                                    {
                                        existingBlank.SetMeshData_Matrix4("BlankMatrix_" + oldBlankMatrixMaterialDescriptor2, t2 * existingBlank.MatrixToWorld);
                                    }
                                    if (!string.Equals(oldBlankMatrixMaterialDescriptor2, actualMaterialDescriptor))
                                    {
                                        oldBlankMatrix = existingBlank.GetMeshData_Matrix4("BlankMatrix_" + actualMaterialDescriptor).GetValueOrDefault(Matrix4.Zero);
                                    }
                                    else
                                    {
                                        oldBlankMatrix = t2 * existingBlank.MatrixToWorld;
                                    }
                                    // Every valid per-material placement on the snapshot,
                                    // including the one just saved, is copied to the rebuilt
                                    // blank, so the history survives the rebuild.
                                    foreach (string key in existingBlank.GetMeshDataKeys())
                                    {
                                        if (key.StartsWith("BlankMatrix_"))
                                        {
                                            t2 = existingBlank.GetMeshData_Matrix4(key).GetValueOrDefault(Matrix4.Zero);
                                            if (!t2.isNaN_Or_Infinity && !t2.isZero)
                                            {
                                                normalBlank.SetMeshData_Matrix4(key, t2);
                                            }
                                        }
                                    }
                                }
                            }
                            // The slot, holder, colour and machine names are stored so that a
                            // later update can recover the machine and slot, as the code above
                            // does. Empty strings stand for "none".
                            normalBlank.SetMeshData_Direction("BlankSupportHolderAreaDirection", animationAxis, createNewByClone: true);
                            normalBlank.SetMeshData_String("BlankSlotId", forcedSlot != null ? forcedSlot.ID : "");
                            normalBlank.SetMeshData_String("BlankHolderName", forcedSlot != null ? forcedSlot.HolderName : "");
                            normalBlank.SetMeshData_String("BlankColorName", forcedColor != null ? forcedColor.ColorName : null);
                            normalBlank.SetMeshData_String("BlankMachineDescriptorLong", machineD != null ? machineD.LongDescriptorName : "");
                            normalBlank.SetMeshData_String("BlankMachineNameInterop", machineD != null ? machineD.MachineNameInterop : "");
                            normalBlank.SetMeshData_String("BlankMachineNameGeneric", machineD != null ? machineD.MachineNameGeneric : "");
                            normalBlank.SetMeshData_String("BlankMachineNameTranslated", machineD != null ? machineD.MachineNameTranslated : "");
                            normalBlank.SetMeshData_Matrix4("BlankMatrixGenericMaterialBlankToMachineCoordinateSystem", assumedMachineMatrix);
                            normalBlank.SetMeshData_String("MaterialDescriptor", actualMaterialDescriptor);

                            // The mesh is already in blank coordinates, so the blank frame itself
                            // is identity with origin zero and the standard axes. The placement
                            // lives in MatrixToWorld.
                            normalBlank.SetMeshData_Matrix4("BlankMatrix", Matrix4.Identity);
                            normalBlank.SetMeshData_Point("BlankZero", Vec3.Zero);

                            normalBlank.SetMeshData_Direction("BlankAxisZ", Vec3.AxisZ, createNewByClone: true);
                            normalBlank.SetMeshData_Direction("BlankAxisX", Vec3.AxisX, createNewByClone: true);
                            normalBlank.SetMeshData_Direction("BlankAxisY", Vec3.AxisY, createNewByClone: true);

                            double? blankAxisXmaxTiltAngle = null;
                            double? blankAxisYmaxTiltAngle = null;
                            int? machineAxisCount = 0;
                            // Tilt limits are clamped to the machine's own angles, and NaN limits
                            // count as 0. The axis count follows from how many limits exceed 1:
                            // none gives 3, one gives 4, two give 5. Example: A = 30 and B = 0.5
                            // give 4. Without a machine the count stays 0 and the tilt limits stay
                            // null.
                            if (machineD != null)
                            {
                                double maxAngleA = machineD.MaxUserManualRotationAngleA;
                                double maxAngleB = machineD.MaxUserManualRotationAngleB;
                                if (double.IsNaN(maxAngleA))
                                {
                                    maxAngleA = 0;
                                }
                                else if (maxAngleA > machineD.MachineAngleA)
                                {
                                    maxAngleA = machineD.MachineAngleA;
                                }
                                if (double.IsNaN(maxAngleB))
                                {
                                    maxAngleB = 0;
                                }
                                else if (maxAngleB > machineD.MachineAngleB)
                                {
                                    maxAngleB = machineD.MachineAngleB;
                                }
                                // Limit A belongs to the blank axis that the machine X axis is
                                // closer to. Example: a machine X axis of (0.2, 0.9, 0) is closer
                                // to blank Y, so A goes to Y and B to X.
                                if (Math.Abs(machineAxisX.Dot(Vec3.AxisX)) >= Math.Abs(machineAxisX.Dot(Vec3.AxisY)))
                                {
                                    blankAxisXmaxTiltAngle = maxAngleA;
                                    blankAxisYmaxTiltAngle = maxAngleB;
                                }
                                else
                                {
                                    blankAxisXmaxTiltAngle = maxAngleB;
                                    blankAxisYmaxTiltAngle = maxAngleA;
                                }

                                if (maxAngleA <= 1 && maxAngleB <= 1)
                                {
                                    machineAxisCount = 3;
                                }
                                else if (maxAngleA <= 1 || maxAngleB <= 1)
                                {
                                    machineAxisCount = 4;
                                }
                                else
                                {
                                    machineAxisCount = 5;
                                }
                            }
                            normalBlank.SetMeshData_Int("BlankMachineAxisCount", machineAxisCount);

                            normalBlank.SetMeshData_Double("BlankAxisXMaxTiltAngle", blankAxisXmaxTiltAngle);
                            normalBlank.SetMeshData_Double("BlankAxisYMaxTiltAngle", blankAxisYmaxTiltAngle);

                            // The oriented box comes from the blank's current bounding box, after
                            // the move and scaling into blank coordinates. The stored width,
                            // length and height are the material or restriction values resolved
                            // above.
                            normalBlank.SetMeshData_OBox3("BlankOBox", new OBox3(normalBlank.BoundingBox));
                            normalBlank.SetMeshData_Double("BlankWidth", blankWidth);
                            normalBlank.SetMeshData_Double("BlankLength", blankLength);
                            normalBlank.SetMeshData_Double("BlankHeight", blankHeight);
                            normalBlank.SetMeshData_String("BlankGeometryType", blankGeometryType.HasValue ? blankGeometryType.ToString() : " Unknown");
                            normalBlank.SetMeshData_String("BlankProductionStrategy", pu!.SelectedProductionStrategy == null ? null : pu.SelectedProductionStrategy.Id);

                            // A scale other than 1 is stored with its display type, and with the
                            // user-entered flag that the next update checks before reusing it. The
                            // unit's override is set to match, passing true for a user factor. A
                            // scale of 1 clears these entries and resets the override to 1.
                            if (scaleFactorForBlank != 1)
                            {
                                normalBlank.SetMeshData_Double("BlankScaleFactor", scaleFactorForBlank);
                                if (scaleFactorDisplayTypeForBlank != NestingScaleFactorDisplayType.Undefined)
                                {
                                    normalBlank.SetMeshData_Int("BlankScaleFactorPreferedDisplayType", (int)scaleFactorDisplayTypeForBlank);
                                }
                                else
                                {
                                    normalBlank.SetMeshData_Int("BlankScaleFactorPreferedDisplayType", null);
                                }
                                if (useUserScale)
                                {
                                    normalBlank.SetMeshData_Int("BlankScaleFactorWasEnteredByUser", 1);
                                    pu.ScaleFactorSystemIndependendOverride(scaleFactorForBlank, true);
                                }
                                else
                                {
                                    normalBlank.SetMeshData_Int("BlankScaleFactorWasEnteredByUser", 0);
                                    pu.ScaleFactorSystemIndependendOverride(scaleFactorForBlank);
                                }

                            }
                            else
                            {
                                normalBlank.SetMeshData_Double("BlankScaleFactor", null);
                                normalBlank.SetMeshData_Int("BlankScaleFactorWasEnteredByUser", null);
                                normalBlank.SetMeshData_Int("BlankScaleFactorPreferedDisplayType", null);

                                pu.ScaleFactorSystemIndependendOverride(1);
                            }

                            {
                                normalBlank.SetProcessorsUsed(m_processor!.GetType());
                                // The blank counts as rotation symmetric when its first two
                                // bounding box axes differ in length by less than 0.5. Example:
                                // 14.0 and 14.3 is symmetric, 14.0 and 16.0 is not. The marker
                                // then copies the blank's metadata and gets its own box.
                                if (Math.Abs(normalBlank.BoundingBox.GetAxis(0).GetLength() - normalBlank.BoundingBox.GetAxis(1).GetLength()) < 0.5f)
                                {
                                    normalBlank.SetMeshData_Int("BlankIsRotationSymmetric", 1);
                                }
                                else
                                {
                                    normalBlank.SetMeshData_Int("BlankIsRotationSymmetric", 0);
                                }

                                if (blankAllowedAreaMarker is not null)
                                {
                                    blankAllowedAreaMarker.SetMeshData_FromMesh(normalBlank, false);
                                    blankAllowedAreaMarker.SetMeshData_OBox3("BlankOBox", new OBox3(blankAllowedAreaMarker.BoundingBox));
                                }
                            }

                            // The material type, and the colour resolved from oldColorName against
                            // the descriptor, are stored. The descriptor is looked up by name when
                            // the block path did not supply one.
                            if (blankResultMaterialDescriptor is null)
                            {
                                blankResultMaterialDescriptor = DentalNesting.Nesting.MaterialBlockTypeProvider.GetMaterialDescriptorByName(actualMaterialDescriptor);
                            }
                            if (blankResultMaterialDescriptor != null)
                            {
                                MaterialBlockColorType? matColorT = blankResultMaterialDescriptor.GetMaterialColorType(oldColorName, true);
                                normalBlank.SetMeshData_String("MaterialType", blankResultMaterialDescriptor.MaterialType);
                                if (matColorT != null)
                                {
                                    normalBlank.SetMeshData_String("MaterialColor", matColorT.ColorName);
                                }
                            }

                            {
                                CalculateNestingDirections(pu, out var displayedVector, out var nestingAxis, out var distalAxis);
                                // The rebuilt blank is attached to every tooth of the unit,
                                // replacing other blanks of the same type.
                                foreach (Tooth tooth in (ToothList)toothEnum)
                                {
                                    if (t.GetPartByType(pu.ProductionBlankType) != normalBlank)
                                    {
                                        tooth.RemovePartByType(pu.ProductionBlankType);
                                    }
                                    if (!tooth.IsPart(normalBlank))
                                    {
                                        tooth.AddPart(normalBlank);
                                    }

                                    // An old decoration is detached from its tooth. It is disposed
                                    // unless the undo backup still references it, in which case it
                                    // is only hidden from the viewer so undo can restore it.
                                    if (t.GetPartByType(pu.ProductionBlankDecorationType) != blankSupportHolderArea)
                                    {
                                        ToothPart? oldDec = t[pu.ProductionBlankDecorationType];
                                        if (oldDec is not null)
                                        {
                                            oldDec.RemovePart();
                                            if (!m_processor!.UndoActionBackup.IsPartInBackupByReferenceCheckOnly(oldDec))
                                            {
                                                oldDec.Dispose();
                                            }
                                            else
                                            {
                                                oldDec.IsAddedToViewer = false;
                                            }
                                        }
                                    }
                                    if ((blankSupportHolderArea is not null) && !tooth.IsPart(blankSupportHolderArea))
                                    {
                                        tooth.AddPart(blankSupportHolderArea);
                                    }

                                    {
                                        // Old allowed-area markers are removed and disposed when
                                        // they differ from the new one, or when no new marker
                                        // could be built.
                                        if (t.GetPartByType(pu.ProductionBlankAllowedAreaMarkerType) != blankAllowedAreaMarker || undoBlankAnimationError)
                                        {
                                            ToothPart? oldMarker = t[pu.ProductionBlankAllowedAreaMarkerType];
                                            if (oldMarker != null)
                                            {
                                                t.RemovePartByType(pu.ProductionBlankAllowedAreaMarkerType);
                                                oldMarker.Dispose();
                                            }
                                        }
                                        if (blankAllowedAreaMarker != null && !tooth.IsPart(blankAllowedAreaMarker))
                                        {
                                            tooth.AddPart(blankAllowedAreaMarker);
                                        }
                                    }
                                }

                                // The box around all unit parts along the nesting axis gives the
                                // reconstruction centre. The new blank is positioned at this
                                // centre, and both centre and axis are stored on it.
                                var orbox = new OBox3(pu.ToList<ViewerObject>(), nestingAxis);

                                normalBlank.SetMeshData_Direction("ReconstructionMainAxis", nestingAxis, createNewByClone: true);
                                normalBlank.SetMeshData_Point("ReconstructionCenter", orbox.Center, createNewByClone: true);
                                // A stored placement for this material is reused unless Shift was
                                // held or none exists.
                                if (!oldBlankMatrix.isNaN_Or_Infinity && !oldBlankMatrix.isZero && !forceGenerateNewRestrictionBlank)
                                {
                                    normalBlank.MatrixToWorld = oldBlankMatrix;
                                }
                                else
                                {
                                    // The blank's horizontal direction starts as the displayed
                                    // vector projected onto the plane perpendicular to the nesting
                                    // axis. Bridges, or the distal-preference setting, use the
                                    // reversed distal axis instead. If there is no distal axis,
                                    // the direction is rotated 90° about the nesting axis.
                                    var projectedAxis = new CPlane(nestingAxis).projectVector(displayedVector).GetNormalized();
                                    if (toothEnum.Count > 1 || ApplicationSettings.ProductionBlankInitialPositioningAlwaysPreferDistalAxis)
                                    {
                                        if (!distalAxis.isNaN_Or_Infinity && !distalAxis.isZeroVector)
                                        {
                                            projectedAxis = new CPlane(nestingAxis).projectVector(-distalAxis).GetNormalized();
                                        }
                                        else
                                        {
                                            //Rotate axis 90°
                                            projectedAxis = Matrix4.Rotation(nestingAxis, (Math.PI / 2)).MultDirMatrix(projectedAxis);
                                        }
                                    }
                                    // With no support holder axis, the blank's own XY box decides.
                                    // Example: x = 10 and y = 20 give 10 < 14, so the second axis
                                    // is used. Sides within 70% of each other fall back to the Y
                                    // axis.
                                    if (animationAxis.isNaN_Or_Infinity || animationAxis.isZeroVector)
                                    {
                                        var bbx = normalBlank.GetBoundingBoxO_XY(Vec3.AxisZ); //horizontal = wider
                                        var xlength = bbx.GetAxis(0).GetLength();
                                        var ylength = bbx.GetAxis(1).GetLength();
                                        if (xlength < ylength * 0.7)
                                        {
                                            animationAxis = bbx.GetAxis(1).GetNormalized(); //X
                                        }
                                        else if (ylength < xlength * 0.7)
                                        {
                                            animationAxis = bbx.GetAxis(0).GetNormalized(); //Y
                                        }
                                        else
                                        {
                                            animationAxis = Vec3.AxisY;
                                        }
                                    }
                                    if (projectedAxis.isNaN_Or_Infinity || projectedAxis.isZeroVector)
                                    {
                                        projectedAxis = animationAxis;
                                    }
                                    var axisVertical = animationAxis;

                                    // The material can rotate the holder axis about Z. The bridge
                                    // angle applies for several teeth. Otherwise the single-crown
                                    // angle applies, or the veneer angle when any part is a veneer
                                    // and that angle is set. Degrees are converted to radians, so
                                    // 90 becomes π/2.
                                    if (blankResultMaterialDescriptor != null)
                                    {
                                        double angleOffset = 0;
                                        if (toothEnum.Count > 1)
                                        {
                                            angleOffset = blankResultMaterialDescriptor.SupportHolderReconstructionRotationAngleBridges;
                                        }
                                        else
                                        {
                                            angleOffset = blankResultMaterialDescriptor.SupportHolderReconstructionRotationAngleSingleCrowns;
                                            if (pu.Any(p => p.Tooth != null && p.Tooth.ReconstructionType == ReconstructionType.Veneer) && !double.IsNaN(blankResultMaterialDescriptor.SupportHolderReconstructionRotationAngleSingleVeneers))
                                            {
                                                angleOffset = blankResultMaterialDescriptor.SupportHolderReconstructionRotationAngleSingleVeneers;
                                            }
                                        }
                                        if (!double.IsNaN(angleOffset) && angleOffset != 0)
                                        {
                                            axisVertical = Matrix4.Rotation(Vec3.AxisZ, angleOffset / 180d * Math.PI).MultDirMatrix(axisVertical);
                                        }
                                    }

                                    // Projecting again keeps the direction perpendicular to the
                                    // nesting axis after the fallbacks. The matrix maps the
                                    // rotated holder axis and Z onto the negated direction and the
                                    // nesting axis.
                                    projectedAxis = new CPlane(nestingAxis).projectVector(projectedAxis).GetNormalized();

                                    normalBlank.MatrixToWorld = Matrix4.TransformationFromCoordinateSystem(Vec3.Zero, axisVertical, Vec3.AxisZ) * Matrix4.TransformationToCoordinateSystem(Vec3.Zero, -projectedAxis, nestingAxis);

                                    var skewAngle = normalBlank.MatrixToWorld.EstimateNonOrthogonality3(true);
                                    // The orthogonality checks of the new matrix run only when
                                    // Viewer.CustomerID is 0.
                                    if (Viewer.CustomerID == 0)
                                    {
                                        Trace.Assert(!double.IsNaN(skewAngle) && Math.Abs(skewAngle) <= Vec3.FEpsilon * 10f, "!Double.IsNaN(blankMatrixOrtho) && Math.Abs(blankMatrixOrtho) <= DentalBaseDotNet.Vec3.FEpsilon * 10.0f");


                                        var blankAxisX = normalBlank.MatrixToWorld.MultDirMatrix(Vec3.AxisX);
                                        var blankAxisY = normalBlank.MatrixToWorld.MultDirMatrix(Vec3.AxisY);
                                        var blankAxisZ = normalBlank.MatrixToWorld.MultDirMatrix(Vec3.AxisZ);

                                        Trace.Assert(Math.Abs(blankAxisX.Dot(blankAxisY)) <= Vec3.FEpsilon * 100f, "Math.Abs(blankAxisX.Dot(blankAxisY)) <= DentalBaseDotNet.Vec3.FEpsilon * 100.0f");
                                        Trace.Assert(Math.Abs(blankAxisX.Dot(blankAxisZ)) <= Vec3.FEpsilon * 100f, "Math.Abs(blankAxisX.Dot(blankAxisZ)) <= DentalBaseDotNet.Vec3.FEpsilon * 100.0f");
                                        Trace.Assert(Math.Abs(blankAxisY.Dot(blankAxisZ)) <= Vec3.FEpsilon * 100f, "Math.Abs(blankAxisY.Dot(blankAxisZ)) <= DentalBaseDotNet.Vec3.FEpsilon * 100.0f");
                                    }

                                    normalBlank.Location = orbox.Center;
                                }
                                // The decoration and marker take the blank's final matrix, so they
                                // stay aligned with it whether the placement was reused or
                                // computed.
                                if (blankSupportHolderArea is not null)
                                {
                                    blankSupportHolderArea.MatrixToWorld = normalBlank.MatrixToWorld;
                                }
                                if (blankAllowedAreaMarker is not null)
                                {
                                    blankAllowedAreaMarker.MatrixToWorld = normalBlank.MatrixToWorld;
                                }
                                normalBlank.AxisOcclusal = nestingAxis;
                                normalBlank.MergedPartSourceToothPartsAddListRecursive(pu, DentalData.ToothPartTypeCollection.Reconstructions);
                                // The blank is moved away when there was no blank before or when
                                // the material changed. Example: switching from material A to B
                                // triggers it.
                                var shouldMoveBlankAway = !anyTriangles || !string.Equals(actualMaterialDescriptor, oldBlankMatrixMaterialDescriptor);

                                // EnforceDistanceToBlank runs only when a decoration exists and at
                                // least one trigger holds: reloading slot and colour, a forced
                                // move, a new or changed material, or a reinitialisation. A new or
                                // changed material passes true as userSelectedPositionFound.
                                if (blankSupportHolderArea != null && (reloadCurrentColorAndSlotFromLibraryView || forceMoveAway || shouldMoveBlankAway || forceUpdateDueToReinitialize))
                                {
                                    bool userSelectedPositionFound = false;
                                    if (shouldMoveBlankAway)
                                    {
                                        userSelectedPositionFound = true;
                                    }
                                    EnforceDistanceToBlank(normalBlank, userSelectedPositionFound, default(bool?), false);
                                }

                                normalBlank.IsAddedToViewer = true;
                                normalBlank.SetColorAndOpacityByType();
                                UpdateBlankRendering(normalBlank);
                                if ((blankSupportHolderArea is not null))
                                {
                                    // The decoration visibility is the one gathered before the
                                    // rebuild, so the user's holder visibility survives.
                                    blankSupportHolderArea.Visible = anyExistingBlankVisible.GetValueOrDefault(ApplicationSettings.ProductionBlankProcessorShowHolders);
                                }
                                // When Viewer.CustomerID is 0, further checks run: the stored
                                // blank axes must be mutually orthogonal, and the blank matrix,
                                // normalised by its largest scale, must be close to orthonormal.
                                if (normalBlank is not null && Viewer.CustomerID == 0)
                                {
                                    var blankAxisX = normalBlank.GetMeshData_Direction("BlankAxisX", true).GetValueOrDefault(Vec3.NaN);
                                    var blankAxisY = normalBlank.GetMeshData_Direction("BlankAxisY", true).GetValueOrDefault(Vec3.NaN);
                                    var blankAxisZ = normalBlank.GetMeshData_Direction("BlankAxisZ", true).GetValueOrDefault(Vec3.NaN);

                                    Trace.Assert(Math.Abs(blankAxisX.Dot(blankAxisY)) <= Vec3.FEpsilon * 100f, "Math.Abs(blankAxisX.Dot(blankAxisY)) <= DentalBaseDotNet.Vec3.FEpsilon * 100.0f");
                                    Trace.Assert(Math.Abs(blankAxisX.Dot(blankAxisZ)) <= Vec3.FEpsilon * 100f, "Math.Abs(blankAxisX.Dot(blankAxisZ)) <= DentalBaseDotNet.Vec3.FEpsilon * 100.0f");
                                    Trace.Assert(Math.Abs(blankAxisY.Dot(blankAxisZ)) <= Vec3.FEpsilon * 100f, "Math.Abs(blankAxisY.Dot(blankAxisZ)) <= DentalBaseDotNet.Vec3.FEpsilon * 100.0f");
                                    var thisBlankMatrix = normalBlank.GetMeshData_Matrix4("BlankMatrix").GetValueOrDefault(Matrix4.Zero) * normalBlank.MatrixToWorld;
                                    Trace.Assert(!thisBlankMatrix.isNaN_Or_Infinity && !thisBlankMatrix.isZero, "!blankMatrix.isNaN_Or_Infinity && !blankMatrix.isZero");
                                    var thisBlankMatrixCorrected = thisBlankMatrix * (1d / thisBlankMatrix.MaximumScaleFactor);
                                    var thisBlankMatrixOrtho = thisBlankMatrixCorrected.EstimateNonOrthogonality3(true);
                                    Trace.Assert(!double.IsNaN(thisBlankMatrixOrtho) && Math.Abs(thisBlankMatrixOrtho) <= Vec3.FEpsilon * 1000f, "!Double.IsNaN(blankMatrixOrtho) && Math.Abs(blankMatrixOrtho) <= DentalBaseDotNet.Vec3.FEpsilon * 1000.0f");
                                }
                                if (blankResultMaterialDescriptor != null && !double.IsNaN(blankResultMaterialDescriptor.MaterialBlockRenderEffectOpacity))
                                {
                                    _ = blankResultMaterialDescriptor.MaterialBlockRenderEffectOpacity;
                                }

                                // The warning appears only when the unit had no library view and
                                // entry on entry and its material does not match.
                                if (!existingMaterialBlankView && pu.IsMaterialTypeMismatch) //The user (probably the lab) selected the wrong material - Notify him!
                                {
                                    DentalGUIHelper.SolverenNotification.Show(ConfigBase.Translation.StringFormat("ProductionBlankMaterialMismatchTooltip", pu.MaterialDisplayNames, pu.MaterialDescriptorForDisplay), pu.UnitName, MessageBoxImage.Warning, true);
                                }
                                // Pending mesh events are flushed before the handler is attached.
                                // Detaching first guarantees that blank_OnMeshChanged is
                                // subscribed exactly once, whether the blank object is reused or
                                // new.
                                normalBlank?.ProcessMeshChangedEvents(true);
                                blankSupportHolderArea?.ProcessMeshChangedEvents(true);
                                if (normalBlank != null)
                                {
                                    normalBlank.OnMeshChanged -= blank_OnMeshChanged;
                                    normalBlank.OnMeshChanged += blank_OnMeshChanged;
                                }



                                // Outside visualization-only mode, the unit's sub-nesting is
                                // updated if one is registered. The dictionary is only checked
                                // under the lock; the update call runs outside it. Then the edit
                                // interface is set up, and the support pin display is refreshed
                                // when blank selection is allowed.
                                if (!VisualizationOnlyMode)
                                {
                                    if (_ProductionUnitNestings != null)
                                    {
                                        bool containsKey = false;
                                        lock (_ProductionUnitNestings)
                                        {
                                            if (_ProductionUnitNestings.ContainsKey(pu))
                                            {
                                                containsKey = true;
                                            }
                                        }
                                        if (containsKey)
                                        {
                                            UpdateProductionUnitNesting(pu, pu.ProductionBlankCreateSupport && !pu.ProductionBlankCreateSupportButOnlyAtAccept); //this will also reset the restoration generation properties...
                                        }
                                    }

                                    InitEditInterface(normalBlank);
                                    if (pu.AllowBlankSelection)
                                    {
                                        UpdateSupportPinEditModeDisplayForProductionUnit(pu);
                                    }
                                }
                                // Returning here ends the tooth loop, so only the first tooth that
                                // produces a blank defines the unit's blank.
                                return; //Only generate the first found!
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one tooth is reported and the next tooth is tried.
                            ErrorReporting.HandleException(new Exception("UpdateBlank generate blank problem", ex));
                            continue;
                        }
                        finally
                        {
                            // This runs on success, failure and the early returns alike. It
                            // disposes the old-blank snapshot, balances the visibility-update
                            // counter, and refreshes the sliders and GUI.
                            if (bu != null)
                            {
                                bu.Dispose();
                                bu = null;
                            }
                            _ignoreVisibilityUpdates--;
                            UpdateSlidersAndGUIFromScene();
                        }
                    }
                }
            }
        }
        finally
        {
            // Runs for every call that got past the re-entrancy check. It removes the unit from
            // the active set and clears its running flag, so later updates of the unit are not
            // blocked.
            _UpdateBlankIsCurrentlyUpdatingTheseUnits?.Remove(pu!);
            if (pu != null)
            {
                pu.UpdateBlankIsCurrentlyRunningForThisProductionUnit = false;
            }
        }
    }
}
