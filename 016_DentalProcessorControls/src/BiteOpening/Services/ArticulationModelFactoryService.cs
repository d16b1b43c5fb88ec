/*
 * Builds the articulation model for bite opening: the incisal point, occlusal plane normal, median
 * plane normal and rotation axis. It loads the articulator's settings through
 * ArticulatorSettingsService. If no settings come back, it warns the user, logs a session event
 * and returns a model built entirely from configuration defaults. Otherwise it checks the three
 * plane reference points, shifts them into place and derives the incisal point and occlusal plane
 * normal from them. On both paths the median plane normal and the rotation axis come from
 * BiteOpeningArticulationModelFactoryConfigService, never from the loaded settings. One shared
 * instance is reached through DefaultInstance.
 */
using System;

using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Services.UI;

using DentalData;

using DentalProcessorControls.BiteOpening.Models;

namespace DentalProcessorControls.BiteOpening.Services
{
    /// <summary>
    /// This object creates the articulation model (incisal point, planes and rotation axis) of a digital 3D-articulator.
    /// </summary>
    public class ArticulationModelFactoryService : IArticulationModelFactoryService
    {
        /// <summary>
        /// Backing field of DefaultInstance, created on its first access and reused afterwards.
        /// </summary>
        private static ArticulationModelFactoryService _defaultInstance;

        /// <summary>
        /// Each dependency is an internal settable property with a concrete default, so code in the
        /// same assembly can replace it before calling CreateArticulationModel.
        /// </summary>
        internal IUIMessagingService UIService { get; set; } = new UIWindowsMessagingService();

        internal ITranslationProvider TranslationProvider { get; set; } = ConfigBase.Translation;

        internal IErrorReportingService ErrorReportingService { get; set; } = new DentalConfig.ErrorReportingService();

        internal IBiteOpeningArticulationModelFactoryConfigService ArticulationModelFactoryConfigServiceInstance { get; set; } = BiteOpeningArticulationModelFactoryConfigService.DefaultInstance;

        /// <summary>
        /// Passing null makes ArticulatorSettingsService create its own FileSystemService.
        /// </summary>
        internal IArticulatorSettingsService ArticulatorSettingsService { get; set; } = new ArticulatorSettingsService(null);

        /// <summary>
        /// Ctor of a Singleton.
        /// </summary>
        internal ArticulationModelFactoryService() { }

        /// <summary>
        /// The default instance.
        /// </summary>
        public static ArticulationModelFactoryService DefaultInstance
            => _defaultInstance ?? (_defaultInstance = new ArticulationModelFactoryService());

        /// <summary>
        /// Creates the articulation model of the articulator stored in the given library folder.
        /// Falls back to the default articulator model if the articulator settings cannot be loaded.
        /// </summary>
        /// <param name="articulatorFolderName">The name of the articulator subfolder.</param>
        /// <param name="jaw">The jaw for the settings.</param>
        /// <exception cref="Exception">Thrown if the articulator does not define an occlusal plane.</exception>
        public BiteOpeningArticulationModel CreateArticulationModel(string articulatorFolderName, IJaw jaw)
        {
            // Only jaw is checked here; a null or empty folder name goes on to the loader and only
            // matters below if loading returns null.
            System.ArgumentNullException.ThrowIfNull(jaw, nameof(jaw));

            // A null result is the signal that the settings could not be loaded, and it triggers
            // the fallback branch instead of an exception.
            ArticulatorSettings settings = this.ArticulatorSettingsService.LoadArticulatorSettings(articulatorFolderName, jaw);
            var config = ArticulationModelFactoryConfigServiceInstance;

            if (settings == null)
            {
                string caption;
                string description;
                // An empty or null folder name selects the "not specified" texts; any other name
                // selects the "loading failed" texts with the folder name formatted into the
                // description.
                if (string.IsNullOrEmpty(articulatorFolderName))
                {
                    caption = TranslationProvider["BiteOpeningArticulatorNotSpecified.Caption"];
                    description = TranslationProvider["BiteOpeningArticulatorNotSpecified.Description"];
                    ErrorReportingService.AddSessionEvent("BiteOpening: articulator not specified, using default articulator model instead.");
                }
                else
                {
                    caption = TranslationProvider["BiteOpeningLoadingArticulatorFolderNameFailed.Caption"];
                    description = TranslationProvider.StringFormat("BiteOpeningLoadingArticulatorFolderNameFailed.Description", new object[] { articulatorFolderName });
                    ErrorReportingService.AddSessionEvent("BiteOpening: articulator library = " + articulatorFolderName + " does not exists, using default articulator model instead.");
                }

                // The warning is shown and processing continues, so the caller still gets a usable
                // model.
                UIService.SolverenNotificationShow(caption, description, PromptImage.Warning, true);

                // Only the incisal point and occlusal normal differ from the normal path, and the
                // model name is "DefaultArticulatorModel" instead of the folder name.
                return new BiteOpeningArticulationModel(
                    config.DefaultIncisalNeedleTipPosition,
                    config.DefaultOcclusalPlaneNormal,
                    config.ArticulatorMedianPlaneNormal,
                    new RotationAxisModel(config.RotationAxisPosition, config.RotationAxisDirection),
                    "DefaultArticulatorModel");
            }

            // Because && binds tighter than ||, the zero check only fails when all three points
            // are zero vectors; a single zero point (e.g. the right leg at the origin) is
            // accepted, while any NaN or infinite component in any point is rejected.
            if (settings.ArticulationPlaneLegRight.isNaN_Or_Infinity
                || settings.ArticulationPlaneLegLeft.isNaN_Or_Infinity
                || settings.ArticulationPlaneIncisalNeedle.isNaN_Or_Infinity
                || settings.ArticulationPlaneLegRight.isZeroVector && settings.ArticulationPlaneLegLeft.isZeroVector && settings.ArticulationPlaneIncisalNeedle.isZeroVector)
            {
                // A plain Exception is thrown, so the caller has to catch it; no fallback model is
                // built for this case.
                throw new Exception("Articulator does not define an occlusal plane!");
            }

            Vec3 articulatorPosition = settings.ArticulatorPosition;
            // Both legs are shifted by the articulator position only. The needle is shifted by
            // that position plus (0, AnteriorPosteriorDistance, HeightIncisalNeedle); for example,
            // a position of (0,0,0), a distance of 100 and a height of 10 move a needle point at
            // the origin to (0,100,10).
            Vec3 legRight = Matrix4.Translation(articulatorPosition) * settings.ArticulationPlaneLegRight;
            Vec3 legLeft = Matrix4.Translation(articulatorPosition) * settings.ArticulationPlaneLegLeft;
            Vec3 incisalNeedle = Matrix4.Translation(articulatorPosition + new Vec3(0d, settings.AnteriorPosteriorDistance, settings.HeightIncisalNeedle)) * settings.ArticulationPlaneIncisalNeedle;

            // direction from the incisal needle towards the middle between both legs
            Vec3 helper = (legLeft + legRight) * 0.5 - incisalNeedle;
            // Unit direction from the needle towards the midpoint of the legs. For a needle at
            // (0,100,10) and a midpoint at (0,0,10) it is (0,-1,0).
            Vec3 needleDirection = helper.GetNormalized();
            // The incisal point lies that marker length along the direction; with a length of 5 in
            // the example above it is (0,95,10).
            Vec3 incisalPoint = incisalNeedle + needleDirection * settings.ArticulationPlaneIncisalNeedleMarkerLengthY;

            // normal of the plane spanned by both legs and the incisal needle
            helper = legRight - incisalNeedle;
            // The operand order fixes the sign of the normal. With the right leg at (-50,0,0), the
            // left leg at (50,0,0) and the needle at (0,100,0), (right−needle)×(left−needle) is
            // (0,0,10000), which normalizes to +Z; swapping the legs would give −Z.
            helper = helper.Cross(legLeft - incisalNeedle);
            Vec3 occlusalPlaneNormal = helper.GetNormalized();

            // The median plane and the rotation axis are taken from configuration even when
            // articulator settings exist.
            Vec3 medianPlaneNormal = config.ArticulatorMedianPlaneNormal;
            Vec3 rotationAxisDirection = config.RotationAxisDirection;
            Vec3 rotationAxisPosition = config.RotationAxisPosition;

            // The folder name becomes the model name, and callers later compare placements against
            // it.
            return new BiteOpeningArticulationModel(
                incisalPoint,
                occlusalPlaneNormal,
                medianPlaneNormal,
                new RotationAxisModel(rotationAxisPosition, rotationAxisDirection),
                articulatorFolderName);
        }
    }
}
