using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using DentalData.Utils;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessors;
using DentalServices;
using Welnodor.WebPortalClient;

namespace DentalProcessorControls.SmileDesign.Utils
{
    public static class SmileDesignUtils
    {
        /// <summary>
        /// Closes the smile design window if it is open, since the articulator moves the jaws it shows, and tells the user so.
        /// </summary>
        public static void CloseSmileDesignSecondaryViewIfOpenAndSpawnArticulatorNotification()
        {
            var mainWindow = System.Windows.Application.Current?.MainWindow as DentalCADWindow;
            var smileDesignWindow = mainWindow?.IsToolWindowOpen(typeof(SmileDesignView), true, int.MaxValue, false);
            if (smileDesignWindow == null)
                return;
            smileDesignWindow.Close();
            DentalGUIHelper.SolverenNotification.Show("SmileDesign.ClosedBecauseOfArticulator", "SmileDesign.ClosedBecauseOfArticulator.Title", System.Windows.MessageBoxImage.Information, true);
        }

        /// <summary>The web portal's smile design privacy notice in the user's language; null when the portal gives none.</summary>
        public static string GetLegalDocumentPrivacyNoticeLink() => LanguageLink(WebPortalService.Current?.GetLegalDocumentLinks()?.SmilePhotoPrivacyNotice);

        /// <summary>The web portal's smile design terms and conditions in the user's language; null when the portal gives none.</summary>
        public static string GetLegalDocumentTermsAndConditionsLink() => LanguageLink(WebPortalService.Current?.GetLegalDocumentLinks()?.SmilePhotoTermsAndConditions);

        private static string LanguageLink(Uri link) => link == null ? null : UriHelper.CreateLanguageUri(link.ToString());

        /// <summary>
        /// The jaw's photos: the smile photo first, then the retracted one, then all others.
        /// </summary>
        public static List<Image2DPart> GetJawImagesSmileDesignFirstThenRetractedThenAllOthers(Jaw jaw)
        {
            List<Image2DPart> images = jaw.AllParts.OfType<Image2DPart>().ToList();
            return images.OrderBy(i => ImageOrder(i.GetMeshData_Int("SmileDesign.ImageType"))).ToList();
        }

        internal static int ImageOrder(int? imageType)
        {
            if (imageType == (int)RegistrationModes.SmileImage)
                return 0;
            if (imageType == (int)RegistrationModes.Retracted)
                return 1;
            return 2;
        }

        /// <summary>
        /// Whether the files hold a photo the smile design takes (the files SmileDesignView.DropFiles loads).
        /// </summary>
        public static bool ContainsDropableData<T>(IList<T> loadableFiles)
        {
            return loadableFiles.Any(file =>
            {
                string path = file is FileInfo fi ? fi.FullName : file as string;
                return path != null && ExtensionManager.GetExtensionsForPictures().Contains(Path.GetExtension(path).ToLowerInvariant());
            });
        }

        /// <summary>The photo file extensions the smile design loads.</summary>
        public static IReadOnlyList<string> ImgExtensions => ExtensionManager.GetExtensionsForPictures();

        /// <summary>The face scan file extensions the smile design loads (the scan meshes).</summary>
        public static IReadOnlyList<string> FaceExtensions => ExtensionManager.GetExtensionsForScanMeshes();

        /// <summary>
        /// A dialog that opens one file of the patterns (e.g. "*.png"), listed under the name, in the directory.
        /// </summary>
        public static System.Windows.Forms.OpenFileDialog CreateOpenFileDialog(string title, IEnumerable<string> patterns, string filterName, string initialDirectory)
        {
            string joined = string.Join(";", patterns);
            return new System.Windows.Forms.OpenFileDialog
            {
                Title = title,
                Filter = filterName + " (" + joined + ")|" + joined,
                InitialDirectory = initialDirectory,
                Multiselect = false,
            };
        }

        /// <summary>
        /// Shows the message: as a notification, or as a message box for MessageType.MessageBox; MessageType.None shows
        /// nothing. The exception, portal relation and operation go with the notification.
        /// </summary>
        public static void ShowNotification(string message, string title, MessageBoxImage image, MessageType messageType = MessageType.Notification, Exception exception = null,
            bool isOnlinePortal = false, string relationToOnlinePortals = null, string operationId = null, string helpLink = null, ServiceRequestReason serviceRequestReason = null)
        {
            message = ConfigBase.Translation[message];
            title = ConfigBase.Translation[title];
            switch (messageType)
            {
                case MessageType.None:
                    return;
                case MessageType.MessageBox:
                    SolverenMessageBox.Show(message, title, MessageBoxButton.OK, image);
                    return;
                default:
                    SolverenNotificationWithRelationToOnlinePortals.Show(message, title, image, false, serviceRequestReason?.ToSessionEventString() ?? relationToOnlinePortals, exception, helpLink, null, null, operationId, false, relationToOnlinePortals);
                    return;
            }
        }

        /// <summary>
        /// Whether the jaw's segmentation serves the photo features: molars available when segmented teeth reach the
        /// molars of the upper jaw on both sides, vertical available when both jaws have segmented teeth. The missing
        /// molars are the first molars of the segmented jaws without a segmented part, the missing teeth every tooth
        /// of the segmented jaws without one.
        /// </summary>
        public static void CheckSegmentationAvailable(Jaw jaw, out bool molarsAvailable, out bool verticalAvailable, out List<int> missingMolarToothNumbers, out List<int> missingToothNumbers)
        {
            List<ToothPart> segmented = jaw.AllPartsOfTypes(ToothPartTypeCollection.SegmentedToothPartTypes);
            HashSet<int> segmentedNumbers = segmented.Where(p => p.Tooth != null).Select(p => p.Tooth.ToothNumber).ToHashSet();
            bool upper = segmented.Any(p => p.IsUpper == true);
            bool lower = segmented.Any(p => p.IsLower == true);
            molarsAvailable = segmentedNumbers.Any(n => n / 10 == 1 && IsMolar(n)) && segmentedNumbers.Any(n => n / 10 == 2 && IsMolar(n));
            verticalAvailable = upper && lower;
            HashSet<int> quadrants = segmentedNumbers.Select(n => n / 10).ToHashSet();
            missingToothNumbers = jaw.Teeth.Select(t => t.ToothNumber).Where(n => quadrants.Contains(n / 10) && !segmentedNumbers.Contains(n)).OrderBy(n => n).ToList();
            missingMolarToothNumbers = missingToothNumbers.Where(n => n % 10 == 6).ToList();
        }

        private static bool IsMolar(int toothNumber) => toothNumber % 10 >= 6 && toothNumber % 10 <= 8;

        /// <summary>
        /// The text of what the segmentation lacks: the molars, the vertical relation (the other jaw), or both.
        /// </summary>
        public static string GenerateUnavailableSegmentationDescription(bool molarsAvailable, bool verticalAvailable)
        {
            List<string> lines = new List<string> { ConfigBase.Translation["SmileDesign.JawSegmentationMissing.JawScanSegmentation.Description"] };
            if (!molarsAvailable)
                lines.Add(ConfigBase.Translation["SmileDesign.JawSegmentationMolarMissing"]);
            if (!verticalAvailable)
                lines.Add(ConfigBase.Translation["SmileDesign.JawSegmentationPossiblyIncomplete"]);
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// The text naming the molars the segmentation lacks.
        /// </summary>
        public static string GenerateMissingMolarSegmentationDescription(List<int> missingMolarToothNumbers)
        {
            return ConfigBase.Translation.StringFormat("SmileDesign.JawSegmentationPossiblyIncomplete.Description", ToothList.ToothNumbersForDisplay(missingMolarToothNumbers, true));
        }

        /// <summary>
        /// Starts the host's segmentation of the jaw for the smile design; for the smile photo it runs in the wizard.
        /// </summary>
        public static async Task StartSegmentationProcessor(SmileDesignModel model, DentalCADWindow mainWindow, Jaw jaw, bool isSmilePhoto)
        {
            await mainWindow.LaunchProcessor(model, new ProcessorArgs(typeof(SmileDesignMultiToothSegmentationProcessor), jaw.Teeth) { ProcessorMustRunInWizard = isSmilePhoto });
        }

        /// <summary>
        /// The picture with the alpha of the mask picture (its transparent pixels stay transparent); same size only,
        /// else the picture as it is.
        /// </summary>
        public static System.Drawing.Bitmap GenerateWithTransparencyMask(System.Drawing.Bitmap mask, System.Drawing.Bitmap image)
        {
            if (mask == null || image == null || mask.Width != image.Width || mask.Height != image.Height)
                return image;
            var result = new System.Drawing.Bitmap(image.Width, image.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                {
                    System.Drawing.Color c = image.GetPixel(x, y);
                    result.SetPixel(x, y, System.Drawing.Color.FromArgb(Math.Min(c.A, mask.GetPixel(x, y).A), c));
                }
            return result;
        }

        /// <summary>
        /// The parts' meshes by their tooth numbers (parts without a tooth are left out; the first part of a number wins).
        /// </summary>
        public static Dictionary<int, ToothPartMesh> GetPartMeshesMappedByToothNumber(IEnumerable<ToothPart> parts)
        {
            var result = new Dictionary<int, ToothPartMesh>();
            foreach (ToothPart part in parts.Where(p => p.Tooth != null))
                result.TryAdd(part.Tooth.ToothNumber, ToothPartMesh.FromToothPart(part));
            return result;
        }

        /// <summary>
        /// The tooth shapes a realistic photo shows under the treatment plan options: without options the design's
        /// restorations; the options add the restorations, the ortho plan's teeth and the initial situation's
        /// segmented teeth as they say. With isHideLower true the lower jaw's shapes are left out.
        /// </summary>
        public static List<ToothPart> GetToothShapeForImageRenderingConsideringTreatmentPlanningOptions(Jaw jaw, TreatmentPlanOptions to, bool? isHideLower = null)
        {
            var types = new List<ToothPartType>();
            if (to == null || to.InteractiveSessionIncludeRestorations != false)
                types.AddRange(ToothPartTypeCollection.ToothModelToothPartTypes);
            if (to?.InteractiveSessionIncludeOrthoPlans == true)
                types.AddRange(ToothPartTypeCollection.OrthoPartsForAnOrthoRestorativePlan);
            if (to?.InteractiveSessionIncludeInitialSituation == true)
                types.AddRange(ToothPartTypeCollection.SegmentedToothPartTypes);
            List<ToothPart> parts = jaw.AllParts.Where(p => types.Contains(p.PartType)).ToList();
            if (isHideLower == true)
                parts.RemoveAll(p => p.IsLower == true);
            return parts;
        }

        /// <summary>
        /// The tooth shapes of GetToothShapeForImageRenderingConsideringTreatmentPlanningOptions and the gingivas of their
        /// teeth.
        /// </summary>
        public static List<ToothPart> GetToothShapesAndGingivasForImageRenderingConsideringTreatmentPlanningOptions(Jaw jaw, bool? isHideLower, TreatmentPlanOptions to)
        {
            List<ToothPart> shapes = GetToothShapeForImageRenderingConsideringTreatmentPlanningOptions(jaw, to, isHideLower);
            List<ToothPart> gingivas = GingivaMarginSpline.FindCorrespondingGingivaMeshForToothPartsForGingivaLine(shapes, isGingivaFromSegmentation: false);
            return shapes.Concat(gingivas.Where(g => !shapes.Contains(g))).ToList();
        }

        /// <summary>SHA-256 of the text.</summary>
        public static byte[] GenerateHash(string text) => SHA256.HashData(Encoding.UTF8.GetBytes(text ?? ""));

        /// <summary>
        /// SHA-256 over the parts in order: type, tooth number, placement and vertices. With forceHashLogging the parts
        /// hashed are logged under the reason.
        /// </summary>
        public static byte[] GenerateHash(List<ToothPart> parts, bool forceHashLogging = false, string reason = null)
        {
            using var sha = SHA256.Create();
            using var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true))
            {
                foreach (ToothPart part in parts)
                {
                    writer.Write((long)part.PartType);
                    writer.Write(part.Tooth?.ToothNumber ?? 0);
                    foreach (double v in part.MatrixToWorld.Values)
                        writer.Write(v);
                    foreach (Vec3 v in part.Vertices)
                    {
                        writer.Write(v.x);
                        writer.Write(v.y);
                        writer.Write(v.z);
                    }
                }
            }
            if (forceHashLogging)
                ErrorReporting.AddSessionEvent("SmileDesignUtils.GenerateHash(Reason=" + reason + ", Parts=" + ToothPart.GenerateSessionInfoConsolidatedStringForListOfToothParts(parts) + ")");
            stream.Position = 0;
            return sha.ComputeHash(stream);
        }

        /// <summary>The hash as lower-case hex.</summary>
        public static string HashToString(byte[] hash) => Convert.ToHexString(hash).ToLowerInvariant();

        /// <summary>
        /// Whether the photo can be registered to the jaw automatically: an original photo, not a realistic preview
        /// made from one.
        /// </summary>
        public static bool IsAutomaticImageJawRegistrationPossible(this Image2DPart image)
        {
            return image != null && image.ParentImage == null && image.GetMeshData_String(SmileDesignModel.DataKeyRealisticPreviewKey) == null;
        }

        /// <summary>Whether the photo is the smile design's smile photo.</summary>
        public static bool IsSmileImage(this Image2DPart image)
        {
            return image != null && image.GetMeshData_Int(SmileDesignModel.DataKeyImageType) == (int)RegistrationModes.SmileImage;
        }

        /// <summary>
        /// The centre of the jaw's parts other than photos, face scans and helpers; the view's centre without any.
        /// </summary>
        public static Vec3 GetCenterOfInterest(Jaw jaw, Scene scene)
        {
            List<Vec3> corners = jaw.AllParts
                .Where(p => p is not Image2DPart && p.PartType != ToothPartType.FaceScan && p.PartType != ToothPartType.Helper && p.BoundingBox != null && !p.BoundingBox.IsEmpty)
                .SelectMany(p => Enumerable.Range(0, 8).Select(p.BoundingBox.GetCorner)).ToList();
            if (corners.Count == 0)
                return scene.ViewMatrix.Inverse() * Vec3.Zero;
            return new OBox3(corners).Center;
        }
    
        // The part types the user edits in the modeling step (tooth models, wax-ups, crowns).
        private static readonly ToothPartType[] PartTypesOfInterestForEditing =
        {
            ToothPartType.Waxup, ToothPartType.ToothLibraryModel, ToothPartType.Crown
        };

        // The part types shown or measured besides them.
        private static readonly ToothPartType[] PartTypesOfInterestForVisualizationOrMeasurement =
        {
            ToothPartType.Distance_Measurement_Bar
        };

        public static ToothPartTypeCollection GetPartTypesOfInterestForEditing(Jaw jaw) => new ToothPartTypeCollection(PartTypesOfInterestForEditing);

        /// <summary>
        /// The editing part types and, when asked, the measurement types; includePartTypesStoredInJaw adds the types of the
        /// jaw's own parts that are not a tooth's.
        /// </summary>
        public static ToothPartTypeCollection GetPartTypesOfInterestForEditingOrVisualizationOrMeasurement(Jaw jaw, bool includePartTypesStoredInJaw = true, bool includeMeasurements = true)
        {
            var types = GetPartTypesOfInterestForEditing(jaw);
            if (includeMeasurements)
                types = types.Join(new ToothPartTypeCollection(PartTypesOfInterestForVisualizationOrMeasurement));
            if (includePartTypesStoredInJaw && jaw != null)
                types = types.Join(new ToothPartTypeCollection(jaw.AllParts.Where(p => p.Tooth == null).Select(p => p.PartType)));
            return types;
        }

        /// <summary>
        /// The tooth parts to edit; includeSmileDesignEditingPartsStoredInJaw also takes the jaw's parts of these types that
        /// belong to no tooth.
        /// </summary>
        public static List<ToothPart> GetObjectsOfInterestForEditing(Jaw jaw, bool includeSmileDesignEditingPartsStoredInJaw = false)
        {
            if (jaw == null)
                return new List<ToothPart>();
            var types = GetPartTypesOfInterestForEditing(jaw);
            return jaw.AllParts.Where(p => types.Contains(p.PartType) && (includeSmileDesignEditingPartsStoredInJaw || p.Tooth != null)).ToList();
        }

        public static List<ToothPart> GetObjectsOfInterestForEditingOrVisualizationOrMeasurement(Jaw jaw)
        {
            if (jaw == null)
                return new List<ToothPart>();
            var types = GetPartTypesOfInterestForEditingOrVisualizationOrMeasurement(jaw);
            return jaw.AllParts.Where(p => types.Contains(p.PartType)).ToList();
        }

        /// <summary>
        /// The parts to edit that a tooth library or bridge model loader placed (onlyParts: tooth parts only, no images).
        /// </summary>
        public static List<ToothPart> GetObjectsOfInterestModifiedByCorrectPlacementProcessor(Jaw jaw, bool onlyParts)
        {
            return GetObjectsOfInterestForEditing(jaw, includeSmileDesignEditingPartsStoredInJaw: true)
                .Where(tp => !onlyParts || tp is not Image2DPart)
                .Where(tp => tp.GetProcessorsUsed(typeof(LoadBridgeModelsProcessor)) || tp.GetProcessorsUsed(typeof(LoadCustomToothmodelProcessor)))
                .ToList();
        }

        /// <summary>
        /// The tooth parts the smile design's virtual gingiva is generated around: the anatomic parts, the ortho plan's
        /// restorative tooth models and the patient's segmented teeth (as scanned and as the ortho plan places them).
        /// </summary>
        public static List<ToothPart> GetGingivaRelevantToothParts(Jaw jaw)
        {
            if (jaw == null)
                return new List<ToothPart>();
            var types = ToothPartTypeCollection.AnatomicParts
                .Join(ToothPartTypeCollection.OrthoPlanRestorativeToothModels)
                .Join(ToothPartTypeCollection.SmileDesignGingivaPatientInitialSegmentedTeeth)
                .Join(ToothPartTypeCollection.SmileDesignGingivaPatientOrthoPlannedTeeth);
            return jaw.AllParts.Where(p => p.Tooth != null && types.Contains(p.PartType)).ToList();
        }

        /// <summary>
        /// The common occlusal direction of the parts: their occlusal axes averaged, without the part along the right axis
        /// of the view, normalized. Null when no part has an occlusal axis or they cancel out.
        /// </summary>
        public static Vec3? CalculateMinimumOcclusal(Scene scene, List<ToothPart> parts, Vec3 axisRight)
        {
            var axes = parts.Select(p => p.AxisOcclusal).Where(a => !a.isNaN_Or_Infinity && a.Length > 0).ToList();
            if (axes.Count == 0)
                return null;
            Vec3 sum = Vec3.Zero;
            foreach (var axis in axes)
                sum = sum + axis.GetNormalized();
            Vec3 right = axisRight.GetNormalized();
            Vec3 occlusal = sum - right * sum.Dot(right);
            if (occlusal.Length == 0)
                return null;
            return occlusal.GetNormalized();
        }

        public static bool AreObjectsForEditingAvailable(Jaw jaw) => GetObjectsOfInterestForEditing(jaw, includeSmileDesignEditingPartsStoredInJaw: true).Count > 0;

        /// <summary>
        /// Shows or hides the teeth intended for restorations (the teeth that carry a part to edit) and, when asked, the
        /// mouth; updateAllOtherViews redraws the jaw's scene.
        /// </summary>
        /// <summary>
        /// The parts submitted to the ortho backend as the restorations of a plan: the parts of interest for editing, those
        /// stored in the jaw included.
        /// </summary>
        public static List<ToothPart> GetToothPartsForSubmitObjectsToCloudBackend(Jaw jaw)
            => jaw == null ? new List<ToothPart>() : GetObjectsOfInterestForEditing(jaw, includeSmileDesignEditingPartsStoredInJaw: true);

        /// <summary>
        /// The name of the printer the user picks in the print dialog; empty when the dialog is cancelled.
        /// </summary>
        public static string GetPrinterNameWithDialog(System.Windows.Window owner)
        {
            var dialog = new System.Windows.Controls.PrintDialog();
            return dialog.ShowDialog() == true ? dialog.PrintQueue?.FullName ?? string.Empty : string.Empty;
        }

        public static void UpdateVisibilitiesForTeethIntendedForRestorations(Jaw jaw, bool showTeethIntendedForRestorations, bool updateAllOtherViews, bool showOrHideMouth)
        {
            if (jaw == null)
                return;
            var editing = GetObjectsOfInterestForEditing(jaw);
            var restoredTeeth = editing.Select(p => p.Tooth).Where(t => t != null).Distinct().ToList();
            foreach (var part in restoredTeeth.SelectMany(t => t.Parts).Except(editing))
                part.Visible = showTeethIntendedForRestorations;
            if (showOrHideMouth && SmileDesignModel.Instance?.MouthPart != null)
                SmileDesignModel.Instance.MouthPart.Visible = !showTeethIntendedForRestorations;
            if (updateAllOtherViews)
                jaw.Scene?.EnforceDrawSoon();
        }
}
}
