using System.IO;
using DentalData.Utils;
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
    }
}
