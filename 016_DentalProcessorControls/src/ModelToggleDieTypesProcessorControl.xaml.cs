/*
 * Lets the user choose, for each tooth, whether the model gets a detachable die or an extra die.
 * The choices live in a working dictionary keyed by tooth number. PrepareControlAction must run
 * first: it makes the segmentation input parts visible, groups the jaw's scan parts by jaw, seeds
 * the dictionary from the jaw's model builder settings and colors the tooth selection control.
 * Clicks on that control add, toggle or remove entries. Accept creates any chosen teeth that do
 * not exist yet, warns about detected missing teeth left without a die, and writes the dictionary
 * back to the settings; Reject undoes the processor action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DentalData;
using DentalProcessors;
using DentalHelperLib;
using DentalConfig;
using DentalBaseDotNet;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ModelToggleDieTypesProcessorControl.xaml
    /// </summary>
    public partial class ModelToggleDieTypesProcessorControl : IProcessorControl
    {
        private delegate void AfterWorkDelegate();

        public override IProcessor Processor
        {
            get => _processor;
            set => _processor = (ModelToggleDieTypesProcessor)value;
        }

        /// <summary>
        /// Working die selection keyed by tooth number. PrepareControlAction fills it and clicks
        /// change it, but only Accept stores it back into ModelBuilderSettings.
        /// </summary>
        private Dictionary<int, ModelBuilderSettings.DieInfo> teeth_with_dies;

        /// <summary>
        /// Index 0 holds lower-jaw scan parts and index 1 upper ones; a part whose IsUpper is null
        /// counts as lower. HandleUndefinedTeeth and ConfigureToothSelectionControl read it, so
        /// PrepareControlAction must fill it first.
        /// </summary>
        protected List<ToothPart>[] scanPartsByJaw = new List<ToothPart>[2];

        public static ToothPartTypeCollection SelectedTypesOnStartup = ToothPartTypeCollection.PrefabricatedParts;
        public static ReconstructionTypeCollection SelectedReconstructionsOnStartup = ReconstructionTypeCollection.SaveCeramicPrep;
        /// <summary>
        /// Takes the startup value when the type is initialized. Later assignments to the public
        /// SelectedReconstructionsOnStartup do not change which reconstruction types are
        /// selectable.
        /// </summary>
        private static readonly ReconstructionTypeCollection SelectableReconstructionTypes = SelectedReconstructionsOnStartup;

        private static string DetachableKey = "ModelToggleDieTypesProcessorControl.Legend.Detachable";
        private static string ExtraDieKey = "ModelToggleDieTypesProcessorControl.Legend.ExtraDie";
        /// <summary>
        /// Share of a tooth's default color in its highlight color; the remaining 0.6 is white.
        /// </summary>
        private const float blendFactor = 0.4f;

        private ModelToggleDieTypesProcessor _processor;

        public ModelToggleDieTypesProcessorControl()
            : base()
        {
            this.InitializeComponent();
        }

        public override void PrepareControlAction()
        {
            // Flags are saved before the input parts are forced visible below.
            SaveVisibilityFlags();

            foreach(var tp in this.GetJaw().AllPartsOfTypes(ToothSegmentationProcessor.InputPartTypes))
                tp.Visible = true;

            // Pass i == 1 collects the upper jaw, so the array index matches the upper flag.
            for(int i = 0; i < 2; ++i)
            {
                scanPartsByJaw[i] = GetJaw().AllPartsOfTypes(ToothPartTypeCollection.ScanDataOfJaw)
                    .Where(tp => tp.IsUpper.GetValueOrDefault(false) == (i == 1)).ToList();
            }

            ModelBuilderSettings model_settings = GetJaw().ModelBuilderSettings;

            // With no extended die info, SetDefaultSelection builds it from the older
            // TeethWithDies list or from the teeth's parts, so the copy below has a source.
            if (model_settings.TeethWithDiesExt == null)
            {
                ModelToggleDieTypesProcessorControl.SetDefaultSelection(GetJaw());
            }

            // A copy, so clicks stay local until Accept.
            teeth_with_dies = new Dictionary<int, ModelBuilderSettings.DieInfo>(model_settings.TeethWithDiesExt);

            // Must follow the two steps above, because enabling and coloring read both
            // scanPartsByJaw and teeth_with_dies.
            ConfigureToothSelectionControl();

            _processor.PrepareAction();

            UpdateTouchScreenButtonToCustomStates(true, "", "", false, false);
        }

        /// <summary>
        /// Rerunning preparation rebuilds the working dictionary from the settings, so unaccepted
        /// clicks are dropped.
        /// </summary>
        public override void ReattachExistingProcessor(IProcessor processor)
        {
            this._processor = (ModelToggleDieTypesProcessor)processor;
            this.PrepareControlAction();
        }


        public override bool Accept()
        {
            // Runs before the warning dialog, so teeth it creates stay in the jaw even if the user
            // cancels below.
            HandleUndefinedTeeth();

            // Display numbers of teeth that have a MissingTeethDetected part but no die entry,
            // with duplicates removed and sorted as strings.
            var all_missing_teeth = GetJaw()
                .AllPartsOfType(ToothPartType.MissingTeethDetected)
                .Where(tp => !teeth_with_dies.ContainsKey(tp.Tooth.ToothNumber))
                .Select(tp => Tooth.ConvertToothNumberForDisplay(tp.Tooth.ToothNumber))
                .Distinct().OrderBy(s => s);

            if (all_missing_teeth.Count() > 0)
            {
                int dialog_result = MultiMessageBox.Show(ConfigBase.Translation["ModelToggleDieTypeProcessorControl.DeselectedTeethWithSegmentedPart"] +
                    string.Join(", ", all_missing_teeth.ToArray()), "ModelToggleDieTypeProcessorControl.Continue", "ModelToggleDieTypeProcessorControl.Cancel");

                // Result 1 is the second button, Cancel; it aborts Accept before anything is
                // written.
                if (dialog_result == 1)
                    return false;
            }

            ModelBuilderSettings settings = GetJaw().ModelBuilderSettings;
            if (settings != null)
            {
                // The working dictionary instance itself becomes the setting.
                settings.TeethWithDiesExt = teeth_with_dies;
            }

            return true;
        }

        public override bool Reject()
        {
            _processor.UndoAction();
            return true;
        }


        /// <summary>
        /// Finds common construction parameters of all Teeth of the specified jaw. Values are calculated so all Teeth with a given parameter can be set equally.
        /// Calculation is as follows:
        ///     1.) Take model builder parameters that are available for any of the Teeth (i.e. union)
        ///     2.) For each parameter with a common value, select the minimum of all minima and the maximum of all maxima.
        /// </summary>
        /// <param name="upperJaw">The jaw to look for construction parameters in.</param>
        private Dictionary<ConstructionParam, ModelBuilderLibraryEntry.ConstructionParamValues> CommonConstructionParams(bool upperJaw) {

            var cps = new Dictionary<ConstructionParam, ModelBuilderLibraryEntry.ConstructionParamValues>();
            var teeth = GetJaw().TeethOfSameJaw(upperJaw);

            // Starts as the union of every tooth's parameter keys and is then narrowed to model
            // builder parameters.
            var intersection = new HashSet<ConstructionParam>();

            // collect parameters of all teeth
            foreach(var tooth in teeth)
                intersection.UnionWith(tooth.ConstructionParameters.Keys);

            // cut down to model builder parameters
            intersection.IntersectWith(ConstructionParamCollection.ModelBuilderParams);

            // find min / max of common values
            foreach(var p in intersection) {
                // Parameters without a common value are skipped, so newly created teeth never
                // receive them.
                double? default_value = IProcessor.GetCommonParameterForTeeth(teeth, p);
                if(default_value.HasValue) {
                    double min = IProcessor.GetLowestParameterMinimumForTeeth(teeth, p);
                    double max = IProcessor.GetHighestParameterMaximumForTeeth(teeth, p);
                    cps[p] = new ModelBuilderLibraryEntry.ConstructionParamValues {
                        Param = p,
                        DefaultValue = default_value.Value,
                        MinValue = min,
                        MaxValue = max
                    };
                }
            }

            return cps;
        }

        /// <summary>
        /// Lazily walks neighbors from start in one direction, not including start itself. It stops
        /// at the first missing neighbor and yields nothing when start is null.
        /// </summary>
        static IEnumerable<Tooth> TeethAlongJaw(Tooth start, bool toTheLeft)
        {
            for(start = start?.GetNeighbor(toTheLeft); start != null; start = start.GetNeighbor(toTheLeft))
                yield return start;
        }

        /// <summary>
        /// Returns the first tooth in that direction that matches, or null.
        /// </summary>
        static Tooth FindNextTooth(Tooth start, bool toTheLeft, Func<Tooth, bool> predicate)
        {
            return TeethAlongJaw(start, toTheLeft).FirstOrDefault(predicate);
        }

        /// <summary>
        /// Searches both sides and keeps the match closer by extended tooth number. For example, a
        /// left match 3 positions away and a right match 1 away returns the right one. An exact tie
        /// returns null, so no scan is guessed. If only one side matches, that match is returned
        /// whatever its distance.
        /// </summary>
        static Tooth FindNextToothWithUniqueDistance(Tooth start, Func<Tooth, bool> predicate)
        {
            var left_candidate = FindNextTooth(start, true, predicate);
            var right_candidate = FindNextTooth(start, false, predicate);

            if (left_candidate != null && right_candidate != null)
            {
                var tooth_number = Tooth.TOOTH_NUMBER_TO_EXTENDED(start.ToothNumber);
                var left_dist = Math.Abs(Tooth.TOOTH_NUMBER_TO_EXTENDED(left_candidate.ToothNumber) - tooth_number);
                var right_dist = Math.Abs(Tooth.TOOTH_NUMBER_TO_EXTENDED(right_candidate.ToothNumber) - tooth_number);

                if (left_dist < right_dist)
                    return left_candidate;

                if (right_dist < left_dist)
                    return right_candidate;

                return null;
            }

            return left_candidate ?? right_candidate;
        }

        /// <summary>
        /// Returns the tooth's scan parts, best priority first; a null tooth gives an empty list.
        /// </summary>
        List<ToothPart> GetCandidatePartsByPriority(Tooth t)
        {
            if(t == null)
                return new List<ToothPart>();

            var priorities = new List<ToothPartType>() {
                ToothPartType.ScanDataUpper,
                ToothPartType.ScanDataLower,
                ToothPartType.ModelWelnodor,
                ToothPartType.ScanDataUpperIntraoral,
                ToothPartType.ScanDataLowerIntraoral };

            priorities.Reverse();

            var candidates = t.GetAllPartsByType(ToothPartTypeCollection.ScanDataOfJaw);

            // Priorities were reversed and the comparison puts y's index before x's, so the sort
            // is descending by index: ScanDataUpper first, then ScanDataLower, ModelWelnodor, upper
            // and lower intraoral. Types not in the list get index -1 and go last.
            candidates.Sort((x, y) => priorities.FindIndex(p => y.PartType == p).CompareTo(priorities.FindIndex(p => x.PartType == p)));

            return candidates;
        }

        /// <summary>
        /// The tooth itself is never checked. The guess is the top-priority scan part of the
        /// nearest neighbor that has one, or null when no neighbor has one or two neighbors are
        /// equally close.
        /// </summary>
        ToothPart GuessScanForTooth(Tooth t)
        {
            var fallback_candidate = FindNextToothWithUniqueDistance(t, x => GetCandidatePartsByPriority(x).Count > 0);

            if (fallback_candidate == null)
                return null;

            return GetCandidatePartsByPriority(fallback_candidate).FirstOrDefault();
        }


        /// <summary>
        /// Finds Teeth that do not have construction parameters and set their parameters to default values.
        /// </summary>
        protected void HandleUndefinedTeeth()
        {
            // Index 0 is the lower jaw and index 1 the upper, as in scanPartsByJaw.
            var undefinedTeeth = new List<Tooth>[2];
            var commonParams = new Dictionary<ConstructionParam, ModelBuilderLibraryEntry.ConstructionParamValues>[2];

            for (int j = 0; j < 2; j++)
            {
                // Computed before this jaw's missing teeth are created, so the new teeth, which
                // have no parameters, do not enter the union.
                commonParams[j] = CommonConstructionParams(j == 1);
                // Selected tooth numbers with no Tooth in the jaw are created here. A number whose
                // jaw cannot be determined is treated as lower.
                undefinedTeeth[j] = teeth_with_dies.Keys.
                    Where(tId => GetJaw().Teeth.Find(x => x.ToothNumber == tId) == null
                                        && (Tooth.IsUpperNumber(tId).GetValueOrDefault(false) == (j == 1))).Select(tId => GetJaw().GetOrCreateByNumber(tId)).ToList();
            }


            //set construction params for undefined teeth
            for (int i = 0; i < 2; i++)
            {
                foreach (var t in undefinedTeeth[i])
                {
                    foreach (var cp in commonParams[i].Keys)
                    {
                        // With debug backups enabled, the backup count for each parameter is
                        // updated before the parameter is overwritten.
                        if (Config.ApplicationSettings.DebugConstructionParamBackups)
                            t.Debug_UpdateConstructionParamBackupCount(cp, true);
                        var p = commonParams[i][cp];
                        // Each new tooth gets the jaw-wide common value and the widest range found
                        // across the existing teeth.
                        t.SetConstructionParam(cp, p.DefaultValue);
                        t.SetConstructionParamMinimum(cp, p.MinValue);
                        t.SetConstructionParamMaximum(cp, p.MaxValue);
                    }

                    t.ReconstructionType = ReconstructionType.None;

                    // A single scan for the jaw is assigned without asking, none leaves the tooth
                    // without a scan; otherwise the user picks from the jaw's scans.
                    switch(scanPartsByJaw[i].Count) {
                        case 0:
                            break;

                        case 1:
                            t.AddPart(scanPartsByJaw[i][0]);
                            break;

                        // With several scans, the guessed scan is offered first. candidates is the
                        // shared list itself, so the swap reorders scanPartsByJaw[i] for every
                        // later tooth as well.
                        default:
                            var autoselection = GuessScanForTooth(t);
                            var candidates = scanPartsByJaw[i];

                            if (autoselection != null)
                            {
                                var index = candidates.IndexOf(autoselection);

                                // Index 0 is already first, and -1 means the guess is not among
                                // this jaw's scans, so both skip the swap.
                                if (index > 0)
                                {
                                    var old_first = candidates[0];
                                    candidates[0] = candidates[index];
                                    candidates[index] = old_first;
                                }
                            }

                            int choice = MultiMessageBoxMoveable.Show(ConfigBase.Translation.StringFormat("DentalProcessors.ModelToggleDieTypesProcessor.SelectScanMessageBoxText", t.ToothNumberForDisplay),
                                candidates.Select(x => x.GetPartDescription(true)).ToList());

                            // The returned choice is used directly as an index into candidates.
                            t.AddPart(candidates[choice]);

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the alpha, red, green and blue channels of a System.Drawing color into a WPF
        /// color.
        /// </summary>
        public static System.Windows.Media.Color MediaColor(System.Drawing.Color c) => System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
        /// <summary>
        /// Replaces TeethWithDiesExt and does nothing if the jaw or its settings are null. The
        /// legacy TeethWithDies list is used when present. Otherwise the selection is teeth that
        /// have startup part types or startup reconstruction types and whose implant type is None
        /// or Implant. TeethWithDies is cleared afterwards, so the conversion happens once. A
        /// duplicate number in the legacy list makes Add throw.
        /// </summary>
        public static void SetDefaultSelection(Jaw jaw)
        {
            if (jaw == null)
                return;

            var mbs = jaw.ModelBuilderSettings;

            if (mbs == null)
                return;

            mbs.TeethWithDiesExt = new Dictionary<int, ModelBuilderSettings.DieInfo>();

            IEnumerable<int> teeth = mbs.TeethWithDies;
            if (teeth == null)
                teeth = (jaw.Teeth ?? new List<Tooth>()).Where(t =>
                  ((t.GetPartsOfTypes(SelectedTypesOnStartup).Count > 0) || SelectedReconstructionsOnStartup.Contains(t.ReconstructionType))
                  && (t.ImplantType == ImplantType.None || t.ImplantType == ImplantType.Implant)).Select(t => t.ToothNumber);

            foreach (int tno in teeth)
            {
                // DieInfo is a struct, so both fields must be assigned before it is copied into
                // the dictionary.
                ModelBuilderSettings.DieInfo di;
                di.toothno = tno;
                // Extra dies are the default when the model type has no separable dies.
                di.extradie = !mbs.ModelType.SeparableDies;
                mbs.TeethWithDiesExt.Add(tno, di);
            }
            mbs.TeethWithDies = null;
        }

        /// <summary>
        /// Order matters: non-plain implant types first, then a ModelWelnodor part or crown shows as
        /// stump regardless of later categories.
        /// </summary>
        private System.Windows.Media.Color GetDefaultToothColor(Tooth t)
        {
            if (t.ImplantType != ImplantType.None && t.ImplantType != ImplantType.Implant)
            {
               return Config.ColorParams.GetWindowsMediaColor("ModelToothSelection.Legend.Implant");
            }

            if(t[ToothPartType.ModelWelnodor] != null  ||
                ReconstructionTypeCollection.Crowns.Contains(t.ReconstructionType))
            {
                return Config.ColorParams.GetWindowsMediaColor("ModelToothSelection.Legend.Stump");
            }

            if (ReconstructionTypeCollection.Pontics.Contains(t.ReconstructionType))
            {
                return Config.ColorParams.GetWindowsMediaColor("ModelToothSelection.Legend.Pontic");
            }

            if (ReconstructionTypeCollection.TeethWithoutReconstruction.Contains(t.ReconstructionType))
            {
                return Config.ColorParams.GetWindowsMediaColor("ModelToothSelection.Legend.Healthy");
            }

            if (ReconstructionTypeCollection.Inlays.Contains(t.ReconstructionType))
            {
                return Config.ColorParams.GetWindowsMediaColor("ModelToothSelection.Legend.Inlay");
            }

            return Config.ColorParams.GetWindowsMediaColor("ModelToothSelection.Legend.Other");
        }

        /// <summary>
        /// The first loop enables every tooth position whose jaw has at least one scan. The second
        /// loop overrides that for teeth that exist, using stricter rules. Selected teeth show
        /// their die kind through a legend key; other teeth get their default color.
        /// </summary>
        private void ConfigureToothSelectionControl()
        {
            this.tsc.DentalNotation = DentalData.Config.ApplicationSettings.DentalNotation;
            // Automatic legend refresh is turned off; the legend is updated once, at the end.
            this.tsc.UpdateLegendOnColorChange = false;

            tsc.AddLegend(ConfigBase.Translation[DetachableKey], Config.ColorParams.GetWindowsMediaColor(DetachableKey));
            tsc.AddLegend(ConfigBase.Translation[ExtraDieKey], Config.ColorParams.GetWindowsMediaColor(ExtraDieKey));

            // Positions whose jaw cannot be determined are enabled by the lower jaw's scans.
            foreach(int tno in DentalData.Tooth.AllToothNumbers)
            {
                tsc[tno.ToString()].ConnectorEnabled = false;
                tsc[tno.ToString()].IsEnabled = (Tooth.IsUpperNumber(tno) ?? false) ? this.scanPartsByJaw[1].Count > 0 : this.scanPartsByJaw[0].Count > 0;
            }

            foreach (var t in this.GetJaw().Teeth)
            {
                // only allow selected teeth to be set... for all other teeth, ignore user input!
                tsc[t.ToothNumber.ToString()].IsEnabled =
                    ModelToggleDieTypesProcessorControl.SelectableReconstructionTypes.Contains(t.ReconstructionType) &&
                    t.GetPartsOfTypes(ToothSegmentationProcessor.InputPartTypes).Count > 0 &&
                    (t.ImplantType == ImplantType.Implant || t.ImplantType == ImplantType.None);

                ModelBuilderSettings.DieInfo di;

                if (teeth_with_dies.TryGetValue(t.ToothNumber, out di))
                {
                    // ColorKey is the translated legend text, the same label passed to AddLegend,
                    // so selected teeth take the legend colors.
                    tsc[t.ToothNumber.ToString()].ColorKey = ConfigBase.Translation[di.extradie ? ExtraDieKey : DetachableKey];
                }
                else
                {
                    var def_color = GetDefaultToothColor(t);
                    tsc[t.ToothNumber.ToString()].ColorKey = "";
                    // Highlight is 0.4 of the default color blended with 0.6 of white; the full
                    // default color is used when selected.
                    tsc[t.ToothNumber.ToString()].HighlightColor = def_color * blendFactor + Colors.White * (1.0f - blendFactor);
                    tsc[t.ToothNumber.ToString()].SelectedColor = def_color;
                }
            }

            // The legend refresh is queued on the dispatcher, so it runs after the current work
            // finishes.
            this.Dispatcher.BeginInvoke(new AfterWorkDelegate(() => this.tsc.UpdateLegend()));
        }

        /// <summary>
        /// A plain click on an unselected tooth adds it with the model type's default die kind.
        /// Shift or Ctrl on a selected tooth toggles extradie, and a plain click on a selected
        /// tooth removes it. A modified click on an unselected tooth just adds it.
        /// </summary>
        private void tsc_ToothClicked(WPFToothSelectionControlv2.ToothEventArgs e)
        {
            if(_processor == null || e == null)
                return;

            ModelBuilderSettings.DieInfo di;

            if (!teeth_with_dies.TryGetValue(e.ToothNumber, out di))
            {
                // add
                di.toothno = e.ToothNumber;
                di.extradie = !GetJaw().ModelBuilderSettings.ModelType.SeparableDies;

                teeth_with_dies.Add(e.ToothNumber, di);
                tsc[e.ToothNumber.ToString()].ColorKey = ConfigBase.Translation[di.extradie ? ExtraDieKey : DetachableKey];
            }
            else if ((Keyboard.Modifiers & (ModifierKeys.Shift | ModifierKeys.Control)) != 0)
            {
                // toggle flag
                di.extradie = !di.extradie;
                teeth_with_dies[e.ToothNumber] = di;

                tsc[e.ToothNumber.ToString()].ColorKey = ConfigBase.Translation[di.extradie ? ExtraDieKey : DetachableKey];
            }
            else
            {
                // remove
                teeth_with_dies.Remove(e.ToothNumber);
                tsc[e.ToothNumber.ToString()].ColorKey = "";
                // A number with no Tooth in the jaw has no default color, so its colors are left
                // as they were.
                var tooth = GetJaw()[e.ToothNumber];

                if (tooth != null)
                {
                    var color = GetDefaultToothColor(tooth);
                    tsc[e.ToothNumber.ToString()].HighlightColor = color * blendFactor + Colors.White * (1.0f - blendFactor);
                    tsc[e.ToothNumber.ToString()].SelectedColor = color;
                }
            }

            this.Dispatcher.BeginInvoke(new AfterWorkDelegate(() => this.tsc.UpdateLegend()));
        }
    }
}
