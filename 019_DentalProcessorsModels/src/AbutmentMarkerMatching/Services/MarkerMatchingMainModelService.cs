/*
 * Builds and drives the model for abutment marker matching. Each tooth gets a parts-selection
 * sub-model, whose candidate implant configs are filtered by tooth number, by designed custom
 * abutment or bar parts and by the market clearance the software requires. Each tooth also gets a
 * marker-matching sub-model holding its scan, marker and support parts. Create must run first: it
 * restores selections from teeth that already carry an implant config and picks the starting
 * tooth. The other public methods read that main model or move its current-tooth pointers.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.ComponentModel;
using DentalConfig.Services.UI;
using DentalConfig.Utils.Threading.Tasks;
using DentalData;
using DentalData.LibraryServices;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.Factories;
using EnumerableExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DentalProcessors.Models.AbutmentMarkerMatching.Services
{
    public class MarkerMatchingMainModelService : IMarkerMatchingMainModelService
    {
        private readonly IAbutmentMarkerMatchingConfigService configService;

        private readonly IErrorReportingService errorReportingService;

        private readonly IMarkerMatchingService markerMatchingService;

        private readonly IPartInfoService partInfoService;

        private readonly IProstheticSelectablesFactoryService prostheticSelectablesFactoryService;

        private readonly IImplantConnectionSelectionModelFactoryService implantConnectionSelectionModelFactory;

        private readonly IImplantPartsSelectionForToothModelFactoryService implantPartsSelectionForToothModelFactory;

        private readonly IUIMessagingService uiMessagingService;

        private readonly ITranslationProvider translationProvider;

        /// <summary>
        /// Keys for the warning that lists teeth whose designed custom parts caused libraries to be
        /// dropped; the description is formatted with the comma-joined tooth numbers.
        /// </summary>
        internal const string LibrariesExcludedDueToIncompatibilityTitleTranslationKey = "AbutmentMarkerMatchingProcessor.LibrariesExcludedDueToIncompatibility.Title";

        internal const string LibrariesExcludedDueToIncompatibilityDescriptionTranslationKey = "AbutmentMarkerMatchingProcessor.LibrariesExcludedDueToIncompatibility.Description";

        /// <summary>
        /// Keys for the error box shown when a tooth's existing implant config fails the required
        /// market clearance; the description receives that config's display descriptor.
        /// </summary>
        internal const string LibraryIncompatibleWithMarketClearancesRequiredBySoftwareTitleTranslationKey = "AbutmentMarkerMatchingProcessor.LibraryIncompatibleWithMarketClearancesRequiredBySoftware.Title";

        internal const string LibraryIncompatibleWithMarketClearancesRequiredBySoftwareDescriptionTranslationKey = "AbutmentMarkerMatchingProcessor.LibraryIncompatibleWithMarketClearancesRequiredBySoftware.Description";

        public MarkerMatchingMainModelService(IAbutmentMarkerMatchingConfigService ConfigService, IErrorReportingService ErrorReportingService, IMarkerMatchingService MarkerMatchingService, IPartInfoService PartInfoService, IProstheticSelectablesFactoryService ProstheticSelectablesFactoryService, IImplantConnectionSelectionModelFactoryService ImplantConnectionSelectionModelFactory, IImplantPartsSelectionForToothModelFactoryService ImplantPartsSelectionForToothModelFactory, IUIMessagingService UIMessagingService, ITranslationProvider TranslationService)
        {
            configService = ConfigService;
            errorReportingService = ErrorReportingService;
            markerMatchingService = MarkerMatchingService;
            partInfoService = PartInfoService;
            prostheticSelectablesFactoryService = ProstheticSelectablesFactoryService;
            implantConnectionSelectionModelFactory = ImplantConnectionSelectionModelFactory;
            implantPartsSelectionForToothModelFactory = ImplantPartsSelectionForToothModelFactory;
            uiMessagingService = UIMessagingService;
            translationProvider = TranslationService;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null teeth or allImplantConfigs. Builds both
        /// sub-model lists from teeth in the same order, so later index-based pairing lines them
        /// up. With no teeth, the First call below throws.
        /// </summary>
        public MarkerMatchingMainModel Create(IEnumerable<Tooth> teeth, bool withConnectionSelection, IEnumerable<ImplantConfig> allImplantConfigs)
        {
            ArgumentNullException.ThrowIfNull(teeth, "teeth");
            ArgumentNullException.ThrowIfNull(allImplantConfigs, "allImplantConfigs");
            // Only the prosthetic subset of all configs feeds the per-tooth candidate lists and
            // the supplier models; allImplantConfigs is still used below for the on-disk lookup
            // and the cache refresh.
            IEnumerable<ImplantConfig> prostheticConfigs = prostheticSelectablesFactoryService.GetProstheticConfigs(allImplantConfigs);
            AllSuppliersAndComponentSystems suppliersAndComponentSystems = prostheticSelectablesFactoryService.CreateSuppliersAndComponentSystems(prostheticConfigs);
            // Without connection selection every tooth model gets an empty connection-supplier
            // collection rather than null.
            IReadOnlyCollection<ImplantSupplierModel> implantConnectionSuppliers = (!withConnectionSelection) ? Array.Empty<ImplantSupplierModel>() : implantConnectionSelectionModelFactory.CreateSuppliersModel(prostheticConfigs);
            // Computed once and shared by the per-tooth filter and by the check on already
            // finalized teeth, so both use the same requirement.
            string marketClearancesRequiredBySoftware = ImplantLibraryRegulatoryClearance.DetermineMarketClearancesRequiredBySoftware(true);
            MarkerMatchingMainModel markerMatchingModel = new MarkerMatchingMainModel(teeth.Select(delegate (Tooth tooth)
            {
                // The chained Where filters are lazy. They keep a config only if it is allowed for
                // this tooth number, does not clash with a custom abutment or bar already designed
                // on the tooth, and meets the market clearance. The factory receives the query,
                // not a list.
                return implantPartsSelectionForToothModelFactory.CreateModel(tooth, withConnectionSelection, prostheticConfigs
                    .Where((ImplantConfig config) => config.IsSelectedAllowedForTooth(tooth.ToothNumber))
                    .Where((ImplantConfig config) => AreDesignedPartsCompatibleWithProstheticSelection(tooth, config))
                    .Where(IsCompatibleWith(marketClearancesRequiredBySoftware)), suppliersAndComponentSystems, implantConnectionSuppliers);
            }).ToList(), teeth.Select((Tooth tooth) => new MarkerMatchingForToothModel(tooth, tooth.GetPartByType(ToothPartTypeCollection.ScanData))
            {
                AxisOcclusal = tooth.AxisOcclusal,
                ClickModel = markerMatchingService.RetrieveClickModelFrom(tooth),
                MarkerPart = tooth.GetPartByType(ToothPartType.Marker),
                SupportPart = tooth.GetPartByType(ToothPartTypeCollection.AbutmentSupports),
                SelectedImplantConfig = null,
                Matrix = null,
                SupportMeshFileToMatchedPositionTransformationIfAbutmentBottomExists = markerMatchingService.GetSupportMeshFileToCurrentPositionTransformationIfAbutmentBottomExists(tooth),
                MarkerScan = tooth.GetPartByType(ToothPartType.MarkerScan)
            }).ToList());
            // Runs after both sub-model lists exist, because restoring a finalized tooth looks up
            // its matching model and writes the selected config and matrix into both models.
            markerMatchingModel.ImplantPartsSelectionForTeeth.ForEach(delegate (ImplantPartsSelectionForToothModel m)
            {
                SetImplantConfigFromFinalizedTooth(m, markerMatchingModel, allImplantConfigs, marketClearancesRequiredBySoftware);
            });
            // Picks the first tooth still needing work. This is one with no selected config, or
            // one whose matching model is missing, has no support part, or whose support part the
            // AbutmentMarkerProcessor has not yet been used on. If every tooth is selected and
            // already processed, the first tooth is used.
            ImplantPartsSelectionForToothModel selectedToothModel = markerMatchingModel.ImplantPartsSelectionForTeeth.FirstOrDefault(delegate (ImplantPartsSelectionForToothModel m)
            {
                if (m.ProstheticSelectionModel.SelectedImplantConfig != null)
                {
                    MarkerMatchingForToothModel markerMatchingForToothModel = markerMatchingModel.MarkerMatchingModelsForTeeth.FirstOrDefault((MarkerMatchingForToothModel matchingModel) => matchingModel.Tooth == m.Tooth);
                    if (markerMatchingForToothModel != null)
                    {
                        ToothPart supportPart = markerMatchingForToothModel.SupportPart;
                        if (supportPart != null)
                        {
                            return !supportPart.GetProcessorsUsed(typeof(AbutmentMarkerProcessor));
                        }
                    }
                }
                return true;
            }) ?? markerMatchingModel.ImplantPartsSelectionForTeeth.First();
            markerMatchingModel.ImplantPartsSelectionForCurrentTooth = selectedToothModel;
            // First throws if no matching model shares the chosen tooth; in Create this cannot
            // happen because both lists come from the same teeth.
            markerMatchingModel.MarkerMatchingModelForCurrentTooth = markerMatchingModel.MarkerMatchingModelsForTeeth.First((MarkerMatchingForToothModel matchingModel) => matchingModel.Tooth == selectedToothModel.Tooth);
            // A current tooth without a selected config opens straight into the selection step.
            if (selectedToothModel.ProstheticSelectionModel.SelectedImplantConfig == null)
            {
                selectedToothModel.ProstheticSelectionModel.IsSelectionOngoing = true;
            }
            // The part-info cache refresh runs in the background, and Forget detaches it with the
            // given label; Create returns without waiting, so callers may see the cache before it
            // is refreshed.
            Task.Run(delegate
            {
                partInfoService.RefreshCache(allImplantConfigs, configService.ToothPartTypesInterestingForPartNumberMatch);
            }).Forget("MarkerMatchingMainModelService.PartInfoService.RefreshCache");
            ImplantConfig firstSignedConfig = allImplantConfigs.Where((ImplantConfig c) => c.InfoSignatures.Any()).FirstOrDefault();
            ImplantLibrary.IsSigned(firstSignedConfig?.SelectedLibraryEntry, false);
            // Shown after the model is built, listing every tooth with a custom abutment or custom
            // bar.
            NotifyUserIfLibrariesHadToBeExcluded(teeth);
            return markerMatchingModel;
        }

        /// <summary>
        /// A missing config or library entry counts as compatible only for a tooth with neither a
        /// custom abutment nor a custom bar. Otherwise a custom abutment rules out Abutment-type
        /// libraries and a custom bar rules out Bar-type libraries. Example: a tooth with a custom
        /// bar and an Abutment library gives true &amp;&amp; true, so the config is kept.
        /// </summary>
        public bool AreDesignedPartsCompatibleWithProstheticSelection(Tooth tooth, ImplantConfig implantConfig)
        {
            ToothPart customAbutmentPart = tooth[ToothPartType.AbutmentCustom];
            ToothPart customBarPart = tooth[ToothPartType.CustomBar];
            ImplantLibraryEntry selectedLibraryEntry = implantConfig?.SelectedLibraryEntry;
            if (selectedLibraryEntry == null)
            {
                return customAbutmentPart == null && customBarPart == null;
            }
            ImplantLibraryType libraryType = selectedLibraryEntry.LibraryType;
            return (customAbutmentPart == null || libraryType != ImplantLibraryType.Abutment) && (customBarPart == null || libraryType != ImplantLibraryType.Bar);
        }

        /// <summary>
        /// True only when every tooth has a selected config and every tooth is matched; empty
        /// sub-model lists give true because All is vacuously satisfied.
        /// </summary>
        public bool IsComplete(MarkerMatchingMainModel mainModel)
        {
            if (mainModel.ImplantPartsSelectionForTeeth.All(IsSelectionComplete))
            {
                return mainModel.MarkerMatchingModelsForTeeth.All(IsMatchingComplete);
            }
            return false;
        }

        /// <summary>
        /// Handles one step in a fixed priority, returning after the first hit. The current tooth's
        /// unfinished selection comes first, then the current tooth's unfinished matching. Next
        /// comes the first tooth in list order with an unfinished selection, then the first with
        /// unfinished matching. Each hit raises IsNotificationForCompletionPending on that
        /// sub-model. If nothing is unfinished, nothing changes.
        /// </summary>
        public void TriggerNextSubModelBlockingCompletionOf(MarkerMatchingMainModel mainModel)
        {
            ImplantPartsSelectionForToothModel implantPartsSelectionForToothModel = mainModel.ImplantPartsSelectionForCurrentTooth;
            if (implantPartsSelectionForToothModel != null && IsSelectionUnfinished(implantPartsSelectionForToothModel))
            {
                implantPartsSelectionForToothModel.Set((ImplantPartsSelectionForToothModel model) => model.IsNotificationForCompletionPending, true);
                // Reopens the selection UI so the missing choice can be made, in addition to the
                // pending notification.
                implantPartsSelectionForToothModel.ProstheticSelectionModel.Set((ProstheticSelectionModel model) => model.IsSelectionOngoing, true);
                return;
            }
            MarkerMatchingForToothModel markerMatchingForToothModel = mainModel.MarkerMatchingModelForCurrentTooth;
            if (markerMatchingForToothModel != null && IsMatchingUnfinished(markerMatchingForToothModel))
            {
                markerMatchingForToothModel.Set((MarkerMatchingForToothModel model) => model.IsNotificationForCompletionPending, true);
                return;
            }
            ImplantPartsSelectionForToothModel unfinishedSelectionModel = mainModel.ImplantPartsSelectionForTeeth.FirstOrDefault(IsSelectionUnfinished);
            if (unfinishedSelectionModel != null)
            {
                // Moves the current tooth before flagging, so the notification is raised on the
                // sub-model now shown.
                SetSubModelsForCurrentToothTo(unfinishedSelectionModel.Tooth, mainModel);
                unfinishedSelectionModel.Set((ImplantPartsSelectionForToothModel model) => model.IsNotificationForCompletionPending, true);
                return;
            }
            MarkerMatchingForToothModel unfinishedMatchingModel = mainModel.MarkerMatchingModelsForTeeth.FirstOrDefault(IsMatchingUnfinished);
            if (unfinishedMatchingModel != null)
            {
                SetSubModelsForCurrentToothTo(unfinishedMatchingModel.Tooth, mainModel);
                unfinishedMatchingModel.Set((MarkerMatchingForToothModel model) => model.IsNotificationForCompletionPending, true);
            }
        }

        /// <summary>
        /// Looks up both sub-models for the tooth. If either is missing, the problem goes to the
        /// error reporting service and neither current pointer changes, so the two pointers always
        /// move together.
        /// </summary>
        public void SetSubModelsForCurrentToothTo(Tooth tooth, MarkerMatchingMainModel mainModel)
        {
            MarkerMatchingForToothModel markerMatchingForToothModel = mainModel.MarkerMatchingModelsForTeeth.FirstOrDefault((MarkerMatchingForToothModel model) => model.Tooth == tooth);
            ImplantPartsSelectionForToothModel implantPartsSelectionForToothModel = mainModel.ImplantPartsSelectionForTeeth.FirstOrDefault((ImplantPartsSelectionForToothModel model) => model.Tooth == tooth);
            if (markerMatchingForToothModel == null && implantPartsSelectionForToothModel == null)
            {
                // Neither list knows the tooth, so the tooth argument itself is out of range.
                errorReportingService.HandleException(new ArgumentOutOfRangeException("tooth", $"{this.GetType().Name}.{"SetSubModelsForCurrentToothTo"}: called for tooth {tooth.ToothNumber} that does not have submodels"));
            }
            else if (markerMatchingForToothModel == null || implantPartsSelectionForToothModel == null)
            {
                // Only one list knows the tooth, so the main model is inconsistent and the
                // argument error names mainModel.
                errorReportingService.HandleException(new ArgumentException($"{this.GetType().Name}.{"SetSubModelsForCurrentToothTo"}: called with {"mainModel"} in an inconsistent state with tooth {tooth.ToothNumber} not being represented in one of its submodels", "mainModel"));
            }
            else
            {
                // Both pointers are set while the scene suppresses user input, so no input is
                // handled between the two property changes.
                using (markerMatchingForToothModel.MainScene.GetSuppressUserInputLock())
                {
                    mainModel.Set((MarkerMatchingMainModel model) => model.MarkerMatchingModelForCurrentTooth, markerMatchingForToothModel);
                    mainModel.Set((MarkerMatchingMainModel model) => model.ImplantPartsSelectionForCurrentTooth, implantPartsSelectionForToothModel);
                }
            }
        }

        /// <summary>
        /// Pairs the two lists by index with Zip, which assumes they hold the same teeth in the
        /// same order, as Create builds them. Extra entries in the longer list are ignored.
        /// Enumeration is deferred, so the result reflects the model's state when iterated.
        /// </summary>
        public IEnumerable<Tooth> GetTeethWithCompleteSelectionButIncompleteMatching(MarkerMatchingMainModel mainModel)
        {
            return (from modelPair in mainModel.ImplantPartsSelectionForTeeth.Zip(mainModel.MarkerMatchingModelsForTeeth)
                    where IsSelectionComplete(modelPair.Item1) && IsMatchingUnfinished(modelPair.Item2)
                    select modelPair).Select(((ImplantPartsSelectionForToothModel selJaw, MarkerMatchingForToothModel matchJaw) modelPair) => modelPair.selJaw.Tooth);
        }

        /// <summary>
        /// Selection counts as finished exactly when the prosthetic selection holds a config.
        /// </summary>
        private static bool IsSelectionUnfinished(ImplantPartsSelectionForToothModel model)
        {
            return model.ProstheticSelectionModel.SelectedImplantConfig == null;
        }

        private static bool IsSelectionComplete(ImplantPartsSelectionForToothModel model)
        {
            return !IsSelectionUnfinished(model);
        }

        /// <summary>
        /// A tooth without a support part is always unfinished, so it can never count as matched.
        /// With a support part, matching is finished once Matrix has a value.
        /// </summary>
        private static bool IsMatchingUnfinished(MarkerMatchingForToothModel model)
        {
            if (model.SupportPart != null)
            {
                return !model.Matrix.HasValue;
            }
            return true;
        }

        private static bool IsMatchingComplete(MarkerMatchingForToothModel model)
        {
            return !IsMatchingUnfinished(model);
        }

        /// <summary>
        /// Wraps the clearance check in a predicate bound to one requirement string, so it can be
        /// passed to Where.
        /// </summary>
        private static Func<ImplantConfig, bool> IsCompatibleWith(string marketClearancesRequiredBySoftware)
        {
            return delegate (ImplantConfig implantConfig)
            {
                return IsImplantConfigCompatibleWithMarketClearancesRequiredBySoftware(implantConfig, marketClearancesRequiredBySoftware);
            };
        }

        /// <summary>
        /// A blank requirement accepts every config. A null result from the regulatory check,
        /// meaning no decision, also accepts the config.
        /// </summary>
        private static bool IsImplantConfigCompatibleWithMarketClearancesRequiredBySoftware(ImplantConfig implantConfig, string marketClearancesRequiredBySoftware)
        {
            if (!string.IsNullOrWhiteSpace(marketClearancesRequiredBySoftware))
            {
                return ImplantLibraryRegulatoryClearance.LibraryHasRequiredRegulatoryMarketClearance(marketClearancesRequiredBySoftware, implantConfig.SelectedRegulatoryClearance, implantConfig.SelectedRegulatoryUnavailability, implantConfig.IsSigned) ?? true;
            }
            return true;
        }

        /// <summary>
        /// Acts only on teeth that already carry an implant config and have a prosthetic selection
        /// model. If the config fails the market clearance, the user is told and the tooth's
        /// library-loaded parts and marker are removed and hidden, leaving selection empty. If no
        /// selection exists yet and the tooth has a support part, the config is restored into both
        /// sub-models.
        /// </summary>
        private void SetImplantConfigFromFinalizedTooth(ImplantPartsSelectionForToothModel toothModel, MarkerMatchingMainModel markerMatchingModel, IEnumerable<ImplantConfig> allImplantConfigs, string marketClearancesRequiredBySoftware)
        {
            Tooth tooth = toothModel.Tooth;
            ImplantConfig toothImplant;
            ProstheticSelectionModel prostheticSelectionModel;
            if (tooth != null && (toothImplant = tooth.ImplantConfig) != null && (prostheticSelectionModel = toothModel.ProstheticSelectionModel) != null)
            {
                if (!IsImplantConfigCompatibleWithMarketClearancesRequiredBySoftware(toothImplant, marketClearancesRequiredBySoftware))
                {
                    uiMessagingService.ShowMessageBox(translationProvider.StringFormat(LibraryIncompatibleWithMarketClearancesRequiredBySoftwareDescriptionTranslationKey, toothImplant.DisplayInformationDescriptorForSelected), translationProvider[LibraryIncompatibleWithMarketClearancesRequiredBySoftwareTitleTranslationKey], PromptOption.OK, PromptImage.Error);
                    // Removes parts loaded from the library plus the marker, so no geometry from
                    // the rejected library remains on the tooth; each part is also taken out of
                    // the viewer.
                    tooth.GetPartsOfTypes(ToothPartTypeCollection.ImplantPartsToLoadFromLibrary.Join(ToothPartType.Marker)).ForEach(delegate (ToothPart part)
                    {
                        tooth.RemovePart(part);
                        part.IsAddedToViewer = false;
                    });
                    prostheticSelectionModel.SelectedImplantConfig = null;
                }
                else if (prostheticSelectionModel.SelectedImplantConfig == null)
                {
                    // First throws if the tooth has no matching model, so the null test below only
                    // guards the support part.
                    MarkerMatchingForToothModel markerMatchingForToothModel = markerMatchingModel.MarkerMatchingModelsForTeeth.First((MarkerMatchingForToothModel matchingModel) => matchingModel.Tooth == toothModel.Tooth);
                    if (markerMatchingForToothModel != null && markerMatchingForToothModel.SupportPart != null)
                    {
                        // The installed copy is looked up while ignoring version, so a library
                        // present in a different version is still found and used.
                        ImplantConfig implantConfigOnDisk = allImplantConfigs.FirstOrDefault((ImplantConfig installedConfig) => toothImplant.ConfigurationEquals(installedConfig, validateVersion: false));
                        // Both flags are reset before the checks so each run sets them from
                        // scratch.
                        toothModel.IsProstheticOfDifferentVersionThanInstalled = false;
                        toothModel.IsProstheticNotInstalled = false;
                        if (implantConfigOnDisk == null)
                        {
                            uiMessagingService.ShowMessageBox(translationProvider.StringFormat("ImplantLibraryNotAvailableWarning", toothImplant.DisplayInformationDescriptorForSelected));
                            toothModel.IsProstheticNotInstalled = true;
                        }
                        // Found but not equal once version is compared, so the installed library
                        // differs from the one the tooth was designed with.
                        if (implantConfigOnDisk != null && !implantConfigOnDisk.ConfigurationEquals(toothImplant, validateVersion: true))
                        {
                            uiMessagingService.ShowMessageBox(translationProvider.StringFormat("ImplantLibraryChangedWarning", toothImplant.DisplayInformationDescriptorForSelected));
                            toothModel.IsProstheticOfDifferentVersionThanInstalled = true;
                        }
                        // Prefers the installed config and falls back to the tooth's own config
                        // when it is not installed; both sub-models get the same choice.
                        prostheticSelectionModel.SelectedImplantConfig = implantConfigOnDisk ?? toothImplant;
                        markerMatchingForToothModel.SelectedImplantConfig = implantConfigOnDisk ?? toothImplant;
                        ToothPart markerPart = markerMatchingForToothModel.MarkerPart;
                        if (markerPart != null)
                        {
                            // Restores the matched pose from the marker part: its stored library
                            // matrix, or identity if absent, multiplied by its world matrix.
                            // Setting Matrix makes IsMatchingUnfinished false for this tooth.
                            markerMatchingForToothModel.Matrix = (markerPart.GetMeshData_Matrix4("ImplantMatrixLibrary") ?? Matrix4.Identity) * markerPart.MatrixToWorld;
                        }
                        // Copies state across so both sub-models report the same positioned and
                        // not-installed flags.
                        toothModel.IsProstheticPositioned = markerMatchingForToothModel.IsProstheticPositioned;
                        markerMatchingForToothModel.IsProstheticNotInstalled = toothModel.IsProstheticNotInstalled;
                    }
                }
            }
        }

        /// <summary>
        /// Joins the display numbers of teeth with a custom abutment or custom bar, for example
        /// "11, 21", and shows one warning only if the list is not empty.
        /// </summary>
        private void NotifyUserIfLibrariesHadToBeExcluded(IEnumerable<Tooth> teeth)
        {
            string teethWithPreExistingImplants = string.Join(", ", from tooth in teeth
                                                                    where tooth.GetPartByType(new ToothPartTypeCollection { ToothPartType.AbutmentCustom, ToothPartType.CustomBar }) != null
                                                                    select tooth.ToothNumberForDisplay);
            if (!(teethWithPreExistingImplants == string.Empty))
            {
                uiMessagingService.SolverenNotificationShow(LibrariesExcludedDueToIncompatibilityTitleTranslationKey, translationProvider.StringFormat(LibrariesExcludedDueToIncompatibilityDescriptionTranslationKey, teethWithPreExistingImplants), PromptImage.Warning, true);
            }
        }
    }
}
