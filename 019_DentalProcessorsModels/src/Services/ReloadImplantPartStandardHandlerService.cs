/*
 * Handles the outcomes of reloading an implant part. Each handler logs a session event built from
 * the handler name and the selected library's CAM descriptor. The no-library and version-mismatch
 * cases show a translated warning box and then cancel by throwing UserBreakException, and
 * do-not-use cancels without a message. Use-anyway only logs, and a cache-invalid case with a
 * matching configuration asks the load service to reload a missing part. Dependencies are set once
 * in the constructor.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Services.UI;
using DentalData;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;
using DentalProcessors.Models.Interface.Services;
using System.Runtime.CompilerServices;

namespace DentalProcessors.Models.Services
{
    internal class ReloadImplantPartStandardHandlerService : IReloadImplantPartStandardHandlerService, IReloadImplantPartHandler
    {
        #region constants

        /// <summary>
        /// Translation keys: each title is shown as the box caption, and each description is
        /// formatted with the four values listed in WarnUser.
        /// </summary>
        internal const string NoLocallyAvailableLibraryTitleTranslationKey = "ReloadImplantPartStandardHandlerService.NoLocallyAvailableLibrary.Title";
        internal const string NoLocallyAvailableLibraryDescriptionTranslationKey = "ReloadImplantPartStandardHandlerService.NoLocallyAvailableLibrary.Description";

        internal const string MismatchingVersionTitleTranslationKey = "ReloadImplantPartStandardHandlerService.MismatchingVersion.Title";
        internal const string MismatchingVersionDescriptionTranslationKey = "ReloadImplantPartStandardHandlerService.MismatchingVersion.Description";

        #endregion

        public ReloadImplantPartStandardHandlerService(
            ApplicationSettingsProviderCAD ApplicationSettingsProvider,
            IErrorReportingService ErrorReportingService,
            ILoadImplantPartsService LoadImplantPartsService,
            ITranslationProvider TranslationService,
            IUIMessagingService UIMessagingService)
        {
            ApplicationSettingsProvider_ = ApplicationSettingsProvider;
            ErrorReportingService_ = ErrorReportingService;
            LoadImplantPartsService_ = LoadImplantPartsService;
            TranslationService_ = TranslationService;
            UIMessagingService_ = UIMessagingService;
        }

        public void OnNoLocallyAvailableLibrary(ReloadImplantPartModel model)
        {
            AddSessionEvent(model, "OnNoLocallyAvailableLibrary");

            WarnUser(NoLocallyAvailableLibraryTitleTranslationKey, NoLocallyAvailableLibraryDescriptionTranslationKey, model);

            // Thrown after the message box closes, so callers must expect cancellation.
            throw new UserBreakException();
        }

        public void OnCacheInvalidException(ReloadImplantPartModel model)
        {
            // Compares the tooth's current implant configuration with the model's. A mismatch
            // warns and cancels, and a match goes on to reload.
            if (!model.Tooth.ImplantConfig.ConfigurationEquals(model.ImplantConfig, true))
            {
                AddSessionEvent(model, "OnCacheInvalidExceptionMismatchingVersion");

                WarnUser(MismatchingVersionTitleTranslationKey, MismatchingVersionDescriptionTranslationKey, model);

                throw new UserBreakException();
            }
            else
            {
                LoadImplantPartsService_.ReloadImplantPartIfExpectedAndMissing(model);
            }
        }

        public void OnUseAnyway(ReloadImplantPartModel model)
        {
            AddSessionEvent(model, "OnUseAnyway");
        }

        public void OnDoNotUse(ReloadImplantPartModel model)
        {
            AddSessionEvent(model, "OnDoNotUse");

            throw new UserBreakException();
        }

        #region privates

        private IErrorReportingService ErrorReportingService_;
        private ApplicationSettingsProviderCAD ApplicationSettingsProvider_;
        private ILoadImplantPartsService LoadImplantPartsService_;
        private ITranslationProvider TranslationService_;
        private IUIMessagingService UIMessagingService_;

        private void AddSessionEvent(ReloadImplantPartModel model, [CallerMemberName]string eventName = null)
        {
            // Example event text: "ReloadImplantPartStandardHandlerServiceOnUseAnyway(Library=X)",
            // where X is the selected CAM descriptor.
            ErrorReportingService_.AddSessionEvent($"{nameof(ReloadImplantPartStandardHandlerService)}{eventName}(Library={model.ImplantConfig.CAMDescriptorForSelected})");
        }

        private void WarnUser(string titleTranslationKey, string descriptionTranslationKey, ReloadImplantPartModel model)
        {
            // Formatted with, in order: the library entry's display information, the tooth number
            // for display, the implant library directory and the translated part-type name.
            string message = TranslationService_.StringFormat(
                descriptionTranslationKey,
                ((IImplantLibraryEntry)model.ImplantConfig.SelectedLibraryEntry).DisplayInformation,
                model.Tooth.ToothNumberForDisplay,
                ApplicationSettingsProvider_.ImplantLibDir,
                TranslationService_[model.ToothPartType.ToString()]
            );

            // Only a Cancel option is offered, and the box's result is not used.
            UIMessagingService_.ShowMessageBox(
                message,
                TranslationService_[titleTranslationKey],
                PromptOption.Cancel, PromptImage.Exclamation
            );
        }

        #endregion
    }
}
