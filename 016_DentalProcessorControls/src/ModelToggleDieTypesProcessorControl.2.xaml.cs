/*
 * Lets the user choose, on a tooth selection chart, which teeth get a die and whether each die is
 * detachable or an extra die. The choice is kept in a working dictionary keyed by tooth number.
 * PrepareControlAction must run first: it sorts the scan parts by jaw, writes a default selection
 * into ModelBuilderSettings when none exists, copies that selection into the dictionary and
 * colours the chart. Clicks on the chart then add, toggle or remove entries. Accept creates teeth
 * for selected numbers that have no tooth yet, warns about deselected teeth that still have
 * segmented parts, and only then writes the dictionary back to the settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using GalaSoft.MvvmLight.Messaging;
using WPFToothSelectionControlv2;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace DentalProcessorControls
{
    public partial class ModelToggleDieTypesProcessorControl : IProcessorControl
    {
        private DentalProcessors.ModelToggleDieTypesProcessor _processor;

        /// <summary>
        /// The setter casts, so assigning any processor that is not a ModelToggleDieTypesProcessor
        /// throws InvalidCastException.
        /// </summary>
        public override DentalHelperLib.IProcessor Processor
        {
            get
            {
                return _processor;
            }
            set
            {
                _processor = (DentalProcessors.ModelToggleDieTypesProcessor)value;
            }
        }

        /// <summary>
        /// Index 0 holds the lower-jaw scan parts and index 1 the upper ones; a part whose IsUpper
        /// is null counts as lower. Filled in PrepareControlAction and used both to enable chart
        /// teeth and to attach scans to newly created teeth.
        /// </summary>
        protected List<DentalData.ToothPart>[] scanPartsByJaw = new List<DentalData.ToothPart>[2];

        /// <summary>
        /// Share of the tooth colour in a highlight; the remaining 0.6 is white.
        /// </summary>
        private const float blendFactor = 0.4f;

        /// <summary>
        /// Working copy of the die selection, keyed by tooth number. It is written back to
        /// ModelBuilderSettings only when Accept goes through.
        /// </summary>
        Dictionary<int, DentalData.ModelBuilderSettings.DieInfo> teeth_with_dies;

        /* initialize values for configuration data */
        public static DentalData.ToothPartTypeCollection
            SelectedTypesOnStartup = new DentalData.ToothPartTypeCollection(new DentalData.ToothPartType[]
                {
                    DentalData.ToothPartType.stump,
                    DentalData.ToothPartType.segmented,
                    DentalData.ToothPartType.margin,
                });

        /// <summary>
        /// Crowns plus telescopes, with none and implant_healthy taken out again.
        /// </summary>
        public static DentalData.ReconstructionTypeCollection
            SelectedReconstructionsOnStartup = new DentalData.ReconstructionTypeCollection(ReconstructionTypeCollection.Crowns)
                    .Join(ReconstructionTypeCollection.Telescopes)
                    .Minus(new DentalData.ReconstructionTypeCollection(new DentalData.ReconstructionType[]
                        {
                            DentalData.ReconstructionType.none,
                            DentalData.ReconstructionType.implant_healthy,
                        }));

        /// <summary>
        /// Only teeth whose reconstruction type is in this set can be toggled on the chart.
        /// </summary>
        private static readonly DentalData.ReconstructionTypeCollection
            SelectableReconstructionTypes =
                ReconstructionTypeCollection.Crowns.Join(ReconstructionTypeCollection.Telescopes)
                    .Join(ReconstructionTypeCollection.TeethWithoutReconstruction)
                    .Join(ReconstructionTypeCollection.Inlays);
        /// <summary>
        /// Used both as a translation key for the legend text and as a colour key in ColorParams.
        /// </summary>
        private static string DetachableKey = "ModelToggleDieTypesProcessorControl.Legend.Detachable";
        private static string ExtraDieKey = "ModelToggleDieTypesProcessorControl.Legend.ExtraDie";

        public ModelToggleDieTypesProcessorControl()
        {
            InitializeComponent();
        }

        public override void PrepareControlAction()
        {
            // The visibility state is saved before the segmentation input parts are forced
            // visible.
            SaveVisibilityFlags();
            foreach (ToothPart tp in GetJaw().AllPartsOfTypes(ToothSegmentationProcessor.InputPartTypes))
                tp.Visible = true;
            // i == 1 selects the upper jaw, matching the index layout of scanPartsByJaw.
            for (int i = 0; i < 2; i++)
                scanPartsByJaw[i] = GetJaw().AllPartsOfTypes(ToothPartTypeCollection.ScanDataOfJaw).Where(
                    tp => tp.IsUpper.GetValueOrDefault(false) == (i == 1)).ToList();
            ModelBuilderSettings settings = GetJaw().ModelBuilderSettings;
            // With no extended die data yet, the default selection is built, which also turns the
            // older TeethWithDies list into TeethWithDiesExt.
            if (settings.TeethWithDiesExt == null)
            {
                SetDefaultSelection(GetJaw());
            }
            // A copy is taken so that clicks do not alter the settings until Accept.
            teeth_with_dies = new Dictionary<int, ModelBuilderSettings.DieInfo>(settings.TeethWithDiesExt);
            // initialize visible teeth
            ConfigureToothSelectionControl();
            // The chart is configured before the processor's PrepareAction runs.
            _processor.PrepareAction();
        }

        public override void ReattachExistingProcessor(IProcessor processor)
        {
            _processor = (DentalProcessors.ModelToggleDieTypesProcessor)processor;
            PrepareControlAction();
        }

        /// <summary>
        /// Returning false keeps the control open and leaves TeethWithDiesExt unchanged.
        /// </summary>
        public override bool Accept()
        {
            // This runs before the warning dialog, so teeth for selected numbers are already
            // created even if the user then cancels.
            HandleUndefinedTeeth();
            // Collects display numbers of teeth that have a segmented part but are not selected.
            // Distinct removes teeth with several segmented parts, and the numbers are sorted as
            // strings.
            IOrderedEnumerable<string> deselectedWithParts = (from tp in
                GetJaw().AllPartsOfType(ToothPartType.segmented)
                                                             where !teeth_with_dies.ContainsKey(
                                                                 tp.Tooth.ToothNumber)
                                                             select Tooth.ConvertToothNumberForDisplay(tp.Tooth.ToothNumber))
                                                             .Distinct()
                                                             .OrderBy(s => s);
            if (deselectedWithParts.Count() > 0)
            {
                int button_index = DentalConfig.MultiMessageBox.Show(
                   DentalConfig.ConfigBase.Translation["ModelToggleDieTypeProcessorControl.DeselectedTeethWithSegmentedPart"] + String.Join(
                      ", ",
                      deselectedWithParts.ToArray()
                   ),
                   new String[] {
                       "ModelToggleDieTypeProcessorControl.Continue",
                       "ModelToggleDieTypeProcessorControl.Cancel"
                   }
                );

                // Index 1 is the second button, Cancel; any other index goes on and saves.
                switch (button_index)
                {
                    case 1:
                        return false;
                }
            }

            DentalData.ModelBuilderSettings s_ = GetJaw().ModelBuilderSettings;
            // With no settings object nothing is saved, yet true is still returned.
            if (s_ != null) s_.TeethWithDiesExt = teeth_with_dies;
            return true;
        }

        public override bool Reject()
        {
            // Rejecting only undoes the processor action.
            _processor.UndoAction();
            return true;
        }

        /// <summary>
        /// Returns, for one jaw, the construction parameters that every tooth of that jaw defines
        /// and that share one common value. The key sets are intersected first, starting from every
        /// enum value; then any parameter whose common value comes back null is dropped.
        /// </summary>
        private Dictionary<ConstructionParam, double> CommonConstructionParams(bool upperJaw)
        {
            var common = new Dictionary<ConstructionParam, double>();
            var existingParams = new HashSet<ConstructionParam>((ConstructionParam[])Enum.GetValues(typeof(ConstructionParam)));
            foreach (var tooth in GetJaw().TeethOfSameJaw(upperJaw))
            {
                existingParams.IntersectWith(tooth.ConstructionParameters.Keys);
            }

            foreach (var cp in existingParams)
            {
                var commonValue = IProcessor.GetCommonParameterForTeeth(GetJaw().TeethOfSameJaw(upperJaw), cp);
                if (commonValue != null)
                    common[cp] = commonValue.Value;
            }

            return common;
        }

        /// <summary>
        /// Lazily walks neighbour by neighbour away from start in one direction, without yielding
        /// start itself; it stops at the first null neighbour.
        /// </summary>
        private static IEnumerable<Tooth> TeethAlongJaw(Tooth start, bool toTheLeft)
        {
            if (start == null)
                yield break;
            while ((start = start.GetNeighbor(toTheLeft)) != null)
            {
                yield return start;
            }
        }

        private static Tooth FindNextTooth(Tooth start, bool toTheLeft, Func<Tooth, bool> predicate)
        {
            return TeethAlongJaw(start, toTheLeft).FirstOrDefault(predicate);
        }

        /// <summary>
        /// Looks for the nearest matching tooth on each side. When both exist, the one with the
        /// smaller distance in extended tooth numbers wins; for example, if start maps to 5, left
        /// to 3 and right to 8, the distances 2 and 3 pick left. A tie returns null. If only one
        /// side matches, that side is returned.
        /// </summary>
        private static Tooth FindNextToothWithUniqueDistance(Tooth start, Func<Tooth, bool> predicate)
        {
            Tooth left = FindNextTooth(start, true, predicate);
            Tooth right = FindNextTooth(start, false, predicate);
            if (left != null && right != null)
            {
                var startnumber = Tooth.TOOTH_NUMBER_TO_EXTENDED(start.ToothNumber);
                var l = Math.Abs(Tooth.TOOTH_NUMBER_TO_EXTENDED(left.ToothNumber) - startnumber);
                var r = Math.Abs(Tooth.TOOTH_NUMBER_TO_EXTENDED(right.ToothNumber) - startnumber);
                if (l < r)
                    return left;
                else if (r < l)
                    return right;
                else
                    return null;
            }
            if (left != null)
                return left;
            return right;
        }

        private List<ToothPart> GetCandidatePartsByPriority(Tooth t)
        {
            if (t == null)
                return new List<ToothPart>();
            // Listed from highest to lowest priority. After Reverse, ani_scan has the largest
            // index, 4.
            List<ToothPartType> priorities = new List<ToothPartType>()
                {
                    ToothPartType.ani_scan,
                    ToothPartType.scan,
                    ToothPartType.scan_t,
                    ToothPartType.scan_i,
                    ToothPartType.scan_o,
                };
            priorities.Reverse();
            var result = t.GetAllPartsByType(ToothPartTypeCollection.ScanDataOfJaw);
            // The comparison runs y against x, so parts sort by descending index in the reversed
            // list: ani_scan first, then scan, scan_t, scan_i, scan_o. Types not in the list get
            // index -1 and end up last.
            result.Sort((x, y) => priorities.FindIndex(p => y.PartType == p).CompareTo(priorities.FindIndex(p => x.PartType == p)));
            return result;
        }

        private ToothPart GuessScanForTooth(Tooth t)
        {
            // The tooth t itself is never checked, only its neighbours. No match, or an
            // equal-distance tie, yields null.
            var t_ = FindNextToothWithUniqueDistance(t, x => GetCandidatePartsByPriority(x).Count > 0);
            if (t_ == null)
                return null;
            return GetCandidatePartsByPriority(t_)[0];
        }

        /// <summary>
        /// Creates a tooth for each selected number that has no tooth object yet, copies the jaw's
        /// common construction parameters to it, marks it as a stump and attaches a scan part to
        /// it.
        /// </summary>
        protected void HandleUndefinedTeeth()
        {
            var teethWithoutScan = new List<Tooth>[2];
            var commonValues = new Dictionary<ConstructionParam, double>[2];
            for (int i = 0; i < 2; i++)
            {
                // The common values are computed before this jaw's new teeth are created, so the
                // bare new teeth cannot drop parameters from the intersection.
                commonValues[i] = CommonConstructionParams(i == 1);
                // ToList forces GetOrCreateByNumber to run now. A number whose jaw cannot be
                // determined is treated as lower jaw.
                teethWithoutScan[i] = (from tId in teeth_with_dies.Keys 
                                       where GetJaw().Teeth.Find(x => x.ToothNumber == tId) == null
                                             && Tooth.IsUpperNumber(tId).GetValueOrDefault(false) == (i == 1)
                                       select GetJaw().GetOrCreateByNumber(tId)).ToList();
            }
            for (int i = 0; i < 2; i++)
            {
                foreach (Tooth t in teethWithoutScan[i])
                {
                    foreach (ConstructionParam cp in commonValues[i].Keys)
                    {
                        if (Config.ApplicationSettings.DebugConstructionParamBackups)
                            t.Debug_UpdateConstructionParamBackupCount(cp, true);
                        t.SetConstructionParam(cp, commonValues[i][cp]);
                    }
                    t.ReconstructionType = ReconstructionType.stump;
                    // With exactly one scan on this jaw it is attached without asking. With zero
                    // scans no dialog is shown and the tooth gets no scan.
                    if (scanPartsByJaw[i].Count == 1)
                    {
                        t.AddPart(scanPartsByJaw[i][0]);
                    }
                    else if (scanPartsByJaw[i].Count > 1)
                    {
                        // With several scans, the guessed part is swapped to the front so it is
                        // the first choice in the dialog. candidates is the same list as
                        // scanPartsByJaw[i], so the new order stays for the following teeth. A
                        // guess that is not in the list gives index -1, and index 0 needs no swap.
                        ToothPart scanCandidate = GuessScanForTooth(t);
                        var candidates = scanPartsByJaw[i];
                        if (scanCandidate != null)
                        {
                            var j = candidates.IndexOf(scanCandidate);
                            if (j > 0)
                            {
                                var tmp = candidates[0];
                                candidates[0] = candidates[j];
                                candidates[j] = tmp;
                            }
                        }
                        var message = ConfigBase.Translation.StringFormat("DentalProcessors.ModelToggleDieTypesProcessor.SelectScanMessageBoxText", t.ToothNumberForDisplay);
                        int selected_index = MultiMessageBoxMoveable.Show(
                            message,
                            candidates.Select(x => x.GetPartDescription(true)).ToList()
                            );
                        // The dialog's returned button index is used directly as the position in
                        // candidates.
                        t.AddPart(candidates[selected_index]);
                    }
                }
            }
        }

        /// <summary>
        /// Copies alpha, red, green and blue one to one from a System.Drawing colour to a WPF
        /// colour.
        /// </summary>
        public static Color MediaColor(System.Drawing.Color c)
        {
            return Color.FromArgb(c.A, c.R, c.G, c.B);
        }

        /// <summary>
        /// Rebuilds TeethWithDiesExt from scratch. It uses the older TeethWithDies list when
        /// present; otherwise it takes teeth with a stump, segmented or margin part or a startup
        /// reconstruction type whose implant type is none or despised. Does nothing for a null jaw
        /// or null settings.
        /// </summary>
        public static void SetDefaultSelection(Jaw jaw)
        {
            if (jaw == null)
                return;
            DentalData.ModelBuilderSettings ms = jaw.ModelBuilderSettings;
            if (ms == null)
                return;
            ms.TeethWithDiesExt = new Dictionary<int, ModelBuilderSettings.DieInfo>();
            var l = ms.TeethWithDies ?? (from t in jaw.Teeth ?? new List<Tooth>()
                                       where (t.GetPartsOfTypes(SelectedTypesOnStartup).Count > 0 ||
                                              SelectedReconstructionsOnStartup.Contains(t.ReconstructionType))
                                             && (t.ImplantType == ImplantType.none ||
                                                 t.ImplantType == ImplantType.despised)
                                       select t.ToothNumber);
            foreach (int toothno in l)
            {
                // DieInfo is a value type, which is why its fields can be set on an uninitialised
                // local. A repeated tooth number in TeethWithDies would make Add throw.
                ModelBuilderSettings.DieInfo dieinfo;
                dieinfo.toothno = toothno;
                // A null library flag means no extra die.
                dieinfo.extradie = ms.ModelBuilderLibraryEntry.SpecialCaseNoStumpHolesType1 ?? false;
                ms.TeethWithDiesExt.Add(toothno, dieinfo);
            }
            // Cleared so that from now on only the extended dictionary is used.
            ms.TeethWithDies = null;
        }

        /// <summary>
        /// The checks run in priority order: an implant colour wins over stump or crown, then
        /// pontic, healthy, inlay, and finally the fallback colour.
        /// </summary>
        private Color GetDefaultToothColor(Tooth t)
        {
            if (t.ImplantType != ImplantType.none && t.ImplantType != ImplantType.despised)
                return Config.ColorParams.GetWindowsMediaColor("ModelToothSelection.Legend.Implant");
            if (t[ToothPartType.stump] != null || ReconstructionTypeCollection.Crowns.Contains(t.ReconstructionType))
                return Config.ColorParams.GetWindowsMediaColor("ModelToothSelection.Legend.Stump");
            if (ReconstructionTypeCollection.Pontics.Contains(t.ReconstructionType))
                return Config.ColorParams.GetWindowsMediaColor("ModelToothSelection.Legend.Pontic");
            if (ReconstructionTypeCollection.TeethWithoutReconstruction.Contains(t.ReconstructionType))
                return Config.ColorParams.GetWindowsMediaColor("ModelToothSelection.Legend.Healthy");
            if (ReconstructionTypeCollection.Inlays.Contains(t.ReconstructionType))
                return Config.ColorParams.GetWindowsMediaColor("ModelToothSelection.Legend.Inlay");
            return Config.ColorParams.GetWindowsMediaColor("ModelToothSelection.Legend.Other");
        }

        private void ConfigureToothSelectionControl()
        {
            tsc.DentalNotation = Config.ApplicationSettings.DentalNotation;
            // The legend is refreshed manually through UpdateLegend after the colours change.
            tsc.UpdateLegendOnColorChange = false;
            tsc.AddLegend(ConfigBase.Translation[DetachableKey],
                          Config.ColorParams.GetWindowsMediaColor(DetachableKey));
            tsc.AddLegend(ConfigBase.Translation[ExtraDieKey],
                          Config.ColorParams.GetWindowsMediaColor(ExtraDieKey));
            // First pass over every possible tooth number: a number can be selected only when its
            // jaw has at least one scan part, since a tooth created for it later needs a scan.
            foreach (int toothNumber in Tooth.AllToothNumbers)
            {
                tsc[toothNumber.ToString()].ConnectorEnabled = false;
                tsc[toothNumber.ToString()].IsEnabled = !(Tooth.IsUpperNumber(toothNumber) ?? false
                                                               ? scanPartsByJaw[1]
                                                               : scanPartsByJaw[0]).Count.Equals(0);
            }
            // Second pass, for teeth that already exist, replaces the scan-based rule: selectable
            // reconstruction type, at least one segmentation input part, and implant type none or
            // despised.
            foreach (Tooth tooth in GetJaw().Teeth)
            {
                tsc[tooth.ToothNumber.ToString()].IsEnabled =
                    SelectableReconstructionTypes.Contains(tooth.ReconstructionType)
                    && tooth.GetPartsOfTypes(ToothSegmentationProcessor.InputPartTypes).Count != 0
                    && (tooth.ImplantType == ImplantType.none || tooth.ImplantType == ImplantType.despised);
                ModelBuilderSettings.DieInfo dieinfo;
                if (teeth_with_dies.TryGetValue(tooth.ToothNumber, out dieinfo))
                {
                    // ColorKey is set to the translated text, the same label passed to AddLegend
                    // above.
                    tsc[tooth.ToothNumber.ToString()].ColorKey = ConfigBase.Translation[dieinfo.extradie ? ExtraDieKey : DetachableKey];
                }
                else
                {

                    Color c = GetDefaultToothColor(tooth);
                    tsc[tooth.ToothNumber.ToString()].ColorKey = "";
                    // WPF colour arithmetic scales every channel, alpha included. For two opaque
                    // colours the result keeps alpha 0.4 + 0.6 = 1 and mixes 40% tooth colour into
                    // white.
                    tsc[tooth.ToothNumber.ToString()].HighlightColor = c * blendFactor + Colors.White * (1.0f - blendFactor);
                    tsc[tooth.ToothNumber.ToString()].SelectedColor = c;
                }
            }
            // dummy action to update legend after all the WPF animations have finished
            Dispatcher.BeginInvoke(
               (AfterWorkDelegate)delegate()
               {
                   tsc.UpdateLegend();
               }
            );
        }

        /// <summary>
        /// A click on an unselected tooth adds it with the library's default die kind. With Ctrl or
        /// Shift held on a selected tooth, the die kind is toggled. A plain click on a selected
        /// tooth removes it.
        /// </summary>
        private void tsc_ToothClicked(ToothEventArgs e)
        {
            if (_processor == null || e == null)
                return;
            ModelBuilderSettings.DieInfo dieinfo;
            if (!teeth_with_dies.TryGetValue(e.ToothNumber, out dieinfo))
            {
                dieinfo.toothno = e.ToothNumber;
                dieinfo.extradie = GetJaw().ModelBuilderSettings.ModelBuilderLibraryEntry.SpecialCaseNoStumpHolesType1 ?? false;
                teeth_with_dies.Add(e.ToothNumber, dieinfo);
                tsc[e.ToothNumber.ToString()].ColorKey = ConfigBase.Translation[dieinfo.extradie ? ExtraDieKey : DetachableKey];
            }
            else if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0)
            {
                dieinfo.extradie = !dieinfo.extradie;
                // dieinfo is a copy of the struct, so the changed value must be stored back into
                // the dictionary.
                teeth_with_dies[e.ToothNumber] = dieinfo;
                tsc[e.ToothNumber.ToString()].ColorKey = ConfigBase.Translation[dieinfo.extradie ? ExtraDieKey : DetachableKey];
            }
            else
            {
                teeth_with_dies.Remove(e.ToothNumber);
                tsc[e.ToothNumber.ToString()].ColorKey = "";
                // If no tooth object exists for the number, the colour key is still cleared but no
                // default colours are set.
                var t = GetJaw()[e.ToothNumber];
                if (t != null)
                {
                    Color c = GetDefaultToothColor(t);
                    tsc[e.ToothNumber.ToString()].HighlightColor = c * blendFactor + Colors.White * (1.0f - blendFactor);
                    tsc[e.ToothNumber.ToString()].SelectedColor = c;
                }
            }
            // dummy action to update legend after all the WPF animations have finished
            Dispatcher.BeginInvoke(
               (AfterWorkDelegate)delegate()
               {
                   tsc.UpdateLegend();
               }
            );
        }

        /// <summary>
        /// Parameterless delegate type so the anonymous method can be passed to
        /// Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void AfterWorkDelegate();
    }
}
