/*
 * Tests several ortho and utility helpers: which teeth an alignment engine or each tooth's own
 * mode marks non-movable, the DICOM scan scheduler, the stored implant-library favorites and their
 * sorter, the Rx form check and tooth wrapper, and the constraints CSV export. Several of these
 * use static state, namely the scheduler singleton and its callback, the favorites cache with its
 * settings folder, and the current culture. Each test therefore sets that state up itself and, for
 * the culture, puts it back afterwards.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalData;
using DentalProcessorControls.Utility;
using DentalData.SolverenOrtho.Model;
using DentalProcessorControls.Ortho.RxForm;
using DentalProcessorControls.Ortho.Utils;
using DentalProcessorControls.Utility.Scheduler;
using DentalProcessorControls.Ortho.IntermediateStepDetails;
using DentalHelperLib.Ortho;
using System.Globalization;

namespace DentalProcessorControls.Tests
{
    public class OrthoAndUtilityTests
    {
        [Fact]
        public void NonMovableTeethByEngine_BlocksMolarsPerEngine()
        {
            // In FDI numbering, x6 to x8 are the first to third molars, so ChairSide blocks every
            // molar in all four quadrants.
            Assert.Equal(new[] { 16, 17, 18, 26, 27, 28, 36, 37, 38, 46, 47, 48 }, NonMovableTeethProvider.GetNonMovableTeethByEngine(ToothAlignmentEngine.ChairSide));
            // Libra blocks 47 but not 16, so its set is smaller than ChairSide's; Model blocks no
            // tooth at all.
            Assert.True(NonMovableTeethProvider.IsNonMovableByEngine(47, ToothAlignmentEngine.Libra));
            Assert.False(NonMovableTeethProvider.IsNonMovableByEngine(16, ToothAlignmentEngine.Libra));
            Assert.Empty(NonMovableTeethProvider.GetNonMovableTeethByEngine(ToothAlignmentEngine.Model));
        }

        [Fact]
        public void NonMovableTeethOfJaw_FollowEachToothsMode()
        {
            var jaw = new Jaw();
            // Each tooth stores its mode as an int construction parameter, which the provider
            // reads back.
            foreach (var (number, mode) in new[] { (11, OrthoMoveableToothMode.NotMoveable), (12, OrthoMoveableToothMode.Moveable), (13, OrthoMoveableToothMode.Default) })
            {
                var tooth = new Tooth(number);
                tooth.SetConstructionParam(ConstructionParam.ORTHO_MOVEABLE_TOOTH_MODE, (int)mode);
                jaw.AddTooth(tooth);
            }

            // A tooth in Default mode is in neither list, so 13 counts as neither movable nor
            // non-movable.
            Assert.Equal(new[] { 11 }, NonMovableTeethProvider.GetNonMovableTeethFdi(jaw));
            Assert.Equal(new[] { 12 }, NonMovableTeethProvider.GetMovableTeethFdi(jaw));
        }

        [Fact]
        public async Task DicomScheduler_ReportsReadableInfoOrNullWithTheSameTag()
        {
            string dicom = Path.GetTempFileName(), other = Path.GetTempFileName();
            var bytes = new byte[200];
            "DICM"u8.ToArray().CopyTo(bytes, 128);
            File.WriteAllBytes(dicom, bytes);
            File.WriteAllText(other, "not a scan");

            // The next scan is queued from the result handler, as the scheduler's users do: its result
            // comes back on a worker thread while the scheduler finishes the current read.
            var results = new List<Tuple<DicomInfo, string>>();
            var done = new TaskCompletionSource<bool>();
            // TaskFinished is a static callback that gets one (info, tag) tuple per scan; this
            // test sets it for itself.
            ScanForDicomDataTaskScheduler.TaskFinished = r =>
            {
                results.Add(r);
                if (r.Item2 == "a")
                    ScanForDicomDataTaskScheduler.Instance.NextTask = Tuple.Create(new DicomInfo(other), "b");
                else
                    done.TrySetResult(true);
            };
            ScanForDicomDataTaskScheduler.Instance.NextTask = Tuple.Create(new DicomInfo(dicom), "a");
            // The timeout makes a scheduler that never reports fail the test instead of hanging
            // it.
            await done.Task.WaitAsync(TimeSpan.FromSeconds(10));

            Assert.Equal((dicom, "a"), (results[0].Item1.FileName, results[0].Item2));
            // An unreadable file comes back with null info but its own tag, so the caller can
            // still match the result to its request.
            Assert.Equal((null, "b"), (results[1].Item1, results[1].Item2));
        }
    
        [Fact]
        public void ImplantLibraryFavorites_SaveThenReloadOnlyWhenTheFileChanged()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            // The settings folder is static and the favorites file lives in it, so it is pointed
            // at a new temporary folder.
            DentalData.Config.ApplicationSettings.UserSettingsStorageDir = dir;
            var file = dir + "\\ImplantLibraryFavourites.xml";
            // The cached favorites are static, so they are cleared to make the first load start
            // with no instance.
            ImplantLibraryFavorites._implantLibraryFavorites = null;

            // When no file exists yet, the load creates a new favorites instance.
            ImplantLibraryFavorites.LoadImplantLibraryFavorites();
            var created = ImplantLibraryFavorites._implantLibraryFavorites;
            // Saving writes the file, and loading right after finds it unchanged and keeps the
            // same instance.
            ImplantLibraryFavorites.SaveImplantLibraryFavorites();
            ImplantLibraryFavorites.LoadImplantLibraryFavorites();
            Assert.True(File.Exists(file));
            Assert.Same(created, ImplantLibraryFavorites._implantLibraryFavorites);

            // Moving the file's write time forward makes the next load read it again and replace
            // the instance.
            File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(1));
            ImplantLibraryFavorites.LoadImplantLibraryFavorites();
            var reloaded = ImplantLibraryFavorites._implantLibraryFavorites;
            Assert.NotSame(created, reloaded);

            // If the file no longer parses, the cached instance stays as it was.
            File.WriteAllText(file, "not xml");
            ImplantLibraryFavorites.LoadImplantLibraryFavorites();
            Assert.Same(reloaded, ImplantLibraryFavorites._implantLibraryFavorites);
        }

        [Fact]
        public void ImplantLibraryEntryItemSorter_EmptyThenFavoritesThenByName()
        {
            var b = new ImplantLibraryEntryItem(new ImplantLibraryEntry { DisplayInformation = "B", FullDirectoryName = "/lib/x/Beta" });
            var a = new ImplantLibraryEntryItem(new ImplantLibraryEntry { DisplayInformation = "A", FullDirectoryName = "/lib/y/alpha" });
            // This is a favorite duplicate built from b, so it has b's display name.
            var favorite = new ImplantLibraryEntryItem(b, true) { IsFavoriteDuplicate = true };
            var empty = new ImplantLibraryEntryItem(new KeywordAndDisplayInformation { Keyword = "none", DisplayInformation = "Z" }) { IsEmptyEntry = true };
            var items = new System.Collections.ArrayList { b, a, favorite, empty };

            // The empty entry comes first, then favorite duplicates, then names in order, so the
            // favorite copy of B comes before A.
            items.Sort(new ImplantLibraryEntryItemSorter(ImplantLibraryEntryItemSorter.SortBy.DisplayInformation));
            Assert.Equal(new object[] { empty, favorite, a, b }, items.ToArray());
            // The two entries compare equal although their parent folders differ and the case
            // differs, so this key ignores case and the leading path.
            Assert.Equal(0, new ImplantLibraryEntryItemSorter(ImplantLibraryEntryItemSorter.SortBy.DirectoryNameOrKeywordOrdinalIgnoreCase)
                .Compare(b, new ImplantLibraryEntryItem(new ImplantLibraryEntry { FullDirectoryName = "/other/BETA" })));
            // An empty entry built from a keyword reports that keyword as its
            // directory-name-or-keyword.
            Assert.Equal("none", empty.FullDirectoryNameOrKeyword);
        }
    
        [Fact]
        public void RxFormValidityCheck_ListsRemainingRxTeethWithoutSegmentedTooth()
        {
            var jaw = new Jaw();
            var tooth = new Tooth(11);
            // Only tooth 11 is in the jaw, as a segmented tooth.
            tooth.Parts.Add(new ToothPart { PartType = ToothPartType.SegmentedTooth });
            jaw.AddTooth(tooth);
            var form = new DentalData.SolverenOrtho.Model.RxForm();
            form.SolverenArtRx.Jaw.Upper[11] = new RxTooth { ToothIntegrity = ToothIntegrity.Residual };
            // A previously reconstructed tooth still counts as needing a tooth in the jaw.
            form.SolverenArtRx.Jaw.Upper[12] = new RxTooth { ToothIntegrity = ToothIntegrity.PreviouslyReconstructed };
            // An omitted missing tooth does not need one, so 13 is not reported.
            form.SolverenArtRx.Jaw.Upper[13] = new RxTooth { ToothIntegrity = ToothIntegrity.MissingOmit };
            form.SolverenArtRx.Jaw.Lower[41] = new RxTooth { ToothIntegrity = ToothIntegrity.Residual };

            // The out list holds the Rx teeth that have no jaw tooth, upper and lower together, in
            // ascending order: 12 and 41.
            Assert.True(new RxFormValidityCheck(jaw, null, ConfigBase.Translation).AreTeethInRxFormButNotInJaw(form, out var missing));
            Assert.Equal(new[] { 12, 41 }, missing);
            form.SolverenArtRx.Jaw.Upper.Remove(12);
            form.SolverenArtRx.Jaw.Lower.Clear();
            // With only 11 and the omitted 13 left, nothing is missing and the check returns
            // false.
            Assert.False(new RxFormValidityCheck(jaw, null, ConfigBase.Translation).AreTeethInRxFormButNotInJaw(form, out missing));

        }
    
        [Fact]
        public void RxToothWrapper_ClearsOptionsTheIntegrityForbidsAndRestoresTheUsersChoice()
        {
            var rxTooth = new RxTooth { ToothIntegrity = ToothIntegrity.Residual };
            var wrapper = new RxToothWrapper(rxTooth, 11, hasTwoNeighbors: true) { Attachment = true };

            // MissingOmit does not allow an attachment, so the wrapper clears it in the model and
            // reports a gap.
            wrapper.ToothIntegrity = ToothIntegrity.MissingOmit;
            Assert.False(rxTooth.Attachment);
            Assert.True(wrapper.IsGap);
            wrapper.Extracted = true;

            // Going back to Residual restores the attachment the user chose before, clears
            // Extracted and ends the gap.
            wrapper.ToothIntegrity = ToothIntegrity.Residual;
            Assert.True(rxTooth.Attachment);
            Assert.False(rxTooth.Extracted);
            Assert.False(wrapper.IsGap);
        }

        [Fact]
        public void RxToothWrapper_UserGapSizeReachesTheModelOnlyInUserDefinedMode()
        {
            var rxTooth = new RxTooth { ToothIntegrity = ToothIntegrity.MissingOmit };
            rxTooth.GapModeSettings.AutomaticGapSize = 7;
            // With automatic mode selected, the user's size 3 is kept aside and the model still
            // uses the automatic 7.
            var wrapper = new RxToothWrapper(rxTooth, 12, hasTwoNeighbors: true) { IsOpenGapModeAutomaticSelected = true, UserDefinedGapSize = 3 };
            Assert.Equal(7, rxTooth.GapModeSettings.GapSize);

            // Choosing user-defined mode writes 3 to the model and clears the automatic option.
            wrapper.IsOpenGapModeUserDefinedSelected = true;
            Assert.Equal(3, rxTooth.GapModeSettings.GapSize);
            Assert.False(wrapper.IsOpenGapModeAutomaticSelected);
            // In user-defined mode, each later edit reaches the model right away.
            wrapper.UserDefinedGapSize = 4;
            Assert.Equal(4, rxTooth.GapModeSettings.GapSize);
        }

        /// <summary>
        /// Swaps the current culture for one export, and the finally block puts it back even if the
        /// export throws, so other tests keep their culture.
        /// </summary>
        private static string ExportConstraints(CultureInfo culture, params ConstraintInfo[] constraints)
        {
            var previous = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = culture;
            try
            {
                var text = new StringWriter();
                IntermediateStepDetailsViewModel.WriteConstraintsCsv(text, constraints);
                return text.ToString();
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }
        }

        [Fact]
        public void ConstraintsCsv_HasSeparatorHintHeaderAndOneRowPerConstraint()
        {
            string csv = ExportConstraints(CultureInfo.InvariantCulture,
                new ConstraintInfo { ConstraintId = 4, ConstraintName = "Overjet", Value = 2.5, Bounds = (1, 3), TeethFdi = { 11, 41 } },
                new ConstraintInfo { ConstraintId = 7, ConstraintName = "Midline", Value = 0, Bounds = (-0.5, 0.5) });

            // The expected output is a separator hint line, a header of translation keys, and one
            // row per constraint. Tooth numbers in a row are joined by commas, and an empty list
            // leaves the last field empty. The final newline leaves an empty string at the end
            // after the split.
            Assert.Equal(new[]
            {
                "sep=;",
                "Ortho.Constraints.ConstraintId.TableHeader;Ortho.Constraints.ConstraintName.TableHeader;Ortho.Constraints.Value.TableHeader;" +
                "Ortho.Constraints.MinBound.TableHeader;Ortho.Constraints.MaxBound.TableHeader;Ortho.Constraints.TeethFdi.TableHeader",
                "4;Overjet;2.5;1;3;11,41",
                "7;Midline;0;-0.5;0.5;",
                "",
            }, csv.Split(Environment.NewLine));
        }

        [Fact]
        public void ConstraintsCsv_DecimalCommaOfTheCultureStaysInsideItsField()
        {
            // Index 2 skips the hint and header lines, leaving the only data row.
            string row = ExportConstraints(new CultureInfo("de-DE"), new ConstraintInfo { ConstraintId = 1, ConstraintName = "Torque", Value = 1.25, Bounds = (0.5, 2), TeethFdi = { 13, 12 } })
                .Split(Environment.NewLine)[2];

            // Under de-DE, 1.25 is written 1,25, and since fields are split by semicolons the
            // comma stays inside its field. The tooth numbers keep their given order, 13 before
            // 12.
            Assert.Equal("1;Torque;1,25;0,5;2;13,12", row);
        }
    }
}
