/*
 * Gives combo box entries typed access to a tooth library, together with static helpers for lists
 * of such entries. The helpers find or insert the unknown-library entry at the front of a list,
 * pick the index to preselect from the given teeth or tooth parts with the application's default
 * library as fallback, and step up or down to the next selectable entry with wraparound. The last
 * helper builds restorative segmented tooth parts from each tooth's segmented model, optionally
 * from the orthodontic plan model, and then backs up and synchronizes all generated parts
 * together.
 */
namespace DentalProcessorControls.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Controls;
    using DentalConfig;
    using DentalData;
    using DentalData.Config;
    using DentalProcessors;
    using DentalBaseDotNet;
    using DentalHelperLib;
    using ExtensionMethods;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// ToothLibrary comboboxentry
    /// </summary>
    public class ToothLibraryComboBoxEntry : LibraryComboBoxEntry
    {
        /// <summary>
        /// The cast returns null when the base entry is not a ToothLibrary.
        /// </summary>
        public ToothLibrary LibraryEntry
        {
            get
            {
                return base.LibraryEntry as ToothLibrary;
            }

            set
            {
                base.LibraryEntry = value;
            }
        }

        public static ToothLibraryComboBoxEntry FindOrCreateTheUnknownLibraryEntry(ObservableCollection<ToothLibraryComboBoxEntry> modelLibrary, bool insertIfNotExists)
        {
            ArgumentNullException.ThrowIfNull(modelLibrary, nameof(modelLibrary));
            // Entries are compared to the unknown library with ==.
            var theUnknownEntry = modelLibrary.FirstOrDefault(x => x.LibraryEntry == ToothLibrary.ToothLibraryUnknown);

            if (theUnknownEntry != null)
            {
                return theUnknownEntry;
            }
            else
            {
                // When no entry is found and insertion is off, this returns null.
                if (insertIfNotExists)
                {
                    theUnknownEntry = CreateLibrarySelectionEntries.CreateLibraryComboboxEntry(ToothLibrary.ToothLibraryUnknown, device: null, skipLoadData: false) as ToothLibraryComboBoxEntry;
                    // Inserting at index 0 puts the unknown entry at the top of the list.
                    modelLibrary.Insert(0, theUnknownEntry);
                }

                return theUnknownEntry;
            }
        }

        public static int GetSelectedLibraryIndex(
                    ObservableCollection<ToothLibraryComboBoxEntry> modelLibrary,
                    List<Tooth> preselectByTeeth)
        {
            try
            {
                var libraryName = ApplicationSettings.DefaultToothLibrary;

                // A library found from the teeth replaces the configured default name.
                var preLib = ToothLibrary.FindToothLibraryByTeeth(preselectByTeeth);

                if (preLib != null)
                {
                    libraryName = preLib.Name;
                }

                for (var i = 0; i < modelLibrary.Count; i++)
                {
                    // Names are matched without regard to case and the first match wins; any
                    // exception is reported and gives -1.
                    if (modelLibrary[i].Name!.ToLowerInvariant() == libraryName.ToLowerInvariant())
                    {
                        return i;
                    }
                }
            }
            catch (Exception err)
            {
                DentalConfig.ErrorReporting.HandleException(err);
            }

            return -1;
        }

        public static int GetSelectedLibraryIndex(
            ObservableCollection<ToothLibraryComboBoxEntry> modelLibrary,
            List<ToothPart> preselectByToothParts)
        {
            try
            {
                // Inside the try, so a null list is reported through ErrorReporting and gives -1
                // rather than reaching the caller.
                ArgumentNullException.ThrowIfNull(modelLibrary);

                if (modelLibrary.Count == 0)
                {
                    return -1;
                }

                var libraryName = ApplicationSettings.DefaultToothLibrary;

                ToothLibrary? preLib = ToothLibrary.FindToothLibraryByTeeth(preselectByToothParts);

                // With no library found from the parts, parts that were copied from tooth models
                // pick one of the copy entries.
                if (preLib == null)
                {
                    if (preselectByToothParts?.Count > 0)
                    {
                        // Parts whose copied state cannot be determined do not count as copies.
                        var copyCount = preselectByToothParts.Where(x => ToothLibrary.IsCopiedToothModel(x).GetValueOrDefault(false)).Count();

                        if (copyCount > 0)
                        {
                            var copyEntryCandidate2 = modelLibrary.FirstOrDefault(x => x.LibraryEntry == ToothLibrary.ToothLibraryCopySegmentedTooth);

                            // If any part was copied from an orthodontic plan segmented model, the
                            // alignment copy entry comes first, and the plain copy entry is the
                            // fallback.
                            if (preselectByToothParts.Any(x => ToothLibrary.IsCopiedFromToothPartType(x) == ToothPartType.OrthodonticPlanSegmentedModel))
                            {
                                var copyEntryCandidate2Alignment = modelLibrary.FirstOrDefault(x => x.LibraryEntry == ToothLibrary.ToothLibraryCopySegmentedToothAlignment);

                                if (copyEntryCandidate2Alignment != null)
                                {
                                    return modelLibrary.IndexOf(copyEntryCandidate2Alignment);
                                }
                            }

                            if (copyEntryCandidate2 != null)
                            {
                                return modelLibrary.IndexOf(copyEntryCandidate2);
                            }
                        }
                    }
                }

                if (preLib != null)
                {
                    libraryName = preLib.Name;
                }

                if (preLib != null)
                {
                    // An entry holding the found library is preferred over a match by name.
                    var preLibperEntry = modelLibrary.FirstOrDefault(x => x.LibraryEntry == preLib);

                    if (preLibperEntry != null)
                    {
                        return modelLibrary.IndexOf(preLibperEntry);
                    }
                }

                // Last resort: a case-insensitive name match against the found library or the
                // configured default.
                for (var i = 0; i < modelLibrary.Count; i++)
                {
                    if (modelLibrary[i].Name!.ToLowerInvariant() == libraryName.ToLowerInvariant())
                    {
                        return i;
                    }
                }
            }
            catch (Exception err)
            {
                DentalConfig.ErrorReporting.HandleException(err);
            }

            return -1;
        }

        public static ToothLibraryComboBoxEntry? FindNextPossibleModelLibrarySelectionUpDown(IList<ToothLibraryComboBoxEntry> ModelLibraries, ToothLibraryComboBoxEntry CurrentlySelectedValue, int dir)
        {
            if (dir == 0)
            {
                // Only the sign of dir is used, so 5 behaves like 1 and -3 like -1.
                throw new ArgumentException("dir must be non-zero");
            }
            else
            {
                dir = Math.Sign(dir);
            }

            if (ModelLibraries.Count == 0)
            {
                return null;
            }

            var index = ModelLibraries.IndexOf(CurrentlySelectedValue);

            // If the current value is not in the list, stepping starts as if entry 0 were
            // selected.
            if (index < 0)
            {
                index = 0;
            }

            for (var i = 0; i < ModelLibraries.Count; i++)
            {
                // Steps outward from the current index with wraparound and visits the current
                // entry last; the double modulo keeps k non-negative, so with 4 entries, index 1
                // and dir -1, k runs 0, 3, 2, 1.
                var k = (((index + (dir * (i + 1))) % ModelLibraries.Count) + ModelLibraries.Count) % ModelLibraries.Count;
                var cur = ModelLibraries[k];

                // Disabled entries, entries without a library, the unknown library and locked
                // libraries are skipped; a library whose unlocked state is unknown counts as
                // unlocked.
                if (!cur.IsEnabled)
                {
                    continue;
                }

                var ct = cur?.LibraryEntry;

                if (ct != null)
                {
                    if (ct != ToothLibrary.ToothLibraryUnknown)
                    {
                        if (ct.IsUnlocked.GetValueOrDefault(true))
                        {
                            return cur;
                        }
                    }
                }
            }

            // No selectable entry anywhere in the list.
            return null;
        }

        /// <summary>
        /// Alignment specific processor. This checks if the teeth will change their mesh after modifying the alignment teeth and generates
        /// restorative aligner teeth -> This does not handle the copy and storing (except Tooth.BackupTwins) to keep everything in sync
        /// </summary>
        /// <param name="jaw">Jaw, information is gathered from this jaw</param>
        /// <param name="applicableTeeth">teeth that tooth library was supposed to change</param>
        /// <param name="copyFromOrtho">Use the orthodontic plan segmented model as source where available</param>
        /// <param name="OrthoPlanningMode">Generate orthodontic plan restorative models; determined from the jaw if null</param>
        /// <returns>The generated restorative tooth parts</returns>
        public static List<ToothPart> HandleSpecialCopyToothSelectionToCopyRestorativeTeethToLibraryTeeth(
                                             Jaw jaw,
                                             List<Tooth> applicableTeeth,
                                             bool copyFromOrtho,
                                             bool? OrthoPlanningMode)
        {
            ArgumentNullException.ThrowIfNull(jaw, nameof(jaw));
            ArgumentNullException.ThrowIfNull(applicableTeeth, nameof(applicableTeeth));
            var resultToothParts = new List<ToothPart>();

            if (applicableTeeth.Count == 0)
            {
                // An empty tooth list returns at once, before the hourglass is shown.
                return resultToothParts;
            }

            // The hourglass is released when the method returns.
            using var hourglass = new HourGlassHolder(); // nice to use with longer lasting task

            try
            {
                // Resolved only when not given and SolverenOrthoMode is on. If still null it counts as
                // false below. copyFromOrtho forces ortho planning; otherwise ortho plans must be
                // included and the initial situation not.
                if (OrthoPlanningMode == null)
                {
                    if (ApplicationSettings.SolverenOrthoMode)
                    {
                        if (copyFromOrtho)
                        {
                            OrthoPlanningMode = true;
                        }
                        else
                        {
                            OrthoPlanningMode = (jaw.TreatmentPlanOptions != null &&
                                                 jaw.TreatmentPlanOptions.InteractiveSessionIncludeOrthoPlans == true) &&
                                                (jaw.TreatmentPlanOptions.InteractiveSessionIncludeInitialSituation != true);
                        }
                    }
                }

                foreach (var curTooth in applicableTeeth)
                {
                    // The source is the tooth's segmented part; with copyFromOrtho, the
                    // orthodontic plan segmented model replaces it when present, and teeth with
                    // neither are skipped.
                    var curSegmented = curTooth.GetPartByType(ToothPartTypeCollection.SegmentedToothPartTypes);

                    if (copyFromOrtho)
                    {
                        var ortho = curTooth[ToothPartType.OrthodonticPlanSegmentedModel];

                        if (ortho != null)
                        {
                            curSegmented = ortho;
                        }
                    }

                    if (curSegmented == null)
                    {
                        continue;
                    }

                    bool isPontic = LoadToothmodelProcessor.IsPontic(curTooth, true);
                    // Pontics get a restorative structure model and other teeth a restorative
                    // alignment model; with ortho planning, that type is mapped to its ortho plan
                    // counterpart.
                    var targetRestorativeType = isPontic ?
                                               ToothPartType.RestorativeStructureModelSegmented :
                                               ToothPartType.RestorativeAlignmentModelSegmented;

                    if (OrthoPlanningMode == true)
                    {
                        targetRestorativeType = ToothPartTypeCollection.GetOrthoPlanRestorativeToothModelTypeFromInitialModelType(targetRestorativeType);
                    }

                    _ = curTooth[targetRestorativeType];

                    // Each part is generated with backup on; null results are left out of the
                    // returned list.
                    var newToothPart = MultiToothSegmentationProcessor.GenerateRestorativeToothModelFromSegmentedToothModel(
                        curTooth,
                        curSegmented,
                        targetRestorativeType,
                        OrthoPlanningMode.GetValueOrDefault(false),
                        backup: true);

                    if (newToothPart != null)
                    {
                        resultToothParts.Add(newToothPart);
                    }
                }

                // All generated parts are stored and synchronized in one call, after the loop has
                // finished.
                if (resultToothParts.Count > 0)
                {
                    ToothPart.Backup_StoreData_And_Synchronize_With_New_Backup_For_All_If_Required(
                        resultToothParts);
                }
            }
            catch (Exception err)
            {
                // Failures are wrapped and reported, and the parts generated before the failure
                // are still returned.
                DentalConfig.ErrorReporting.HandleException(new Exception("HandleSpecialCopyToothSelection", err), false);
            }

            return resultToothParts;
        }
    }
}
