/*
 * Runs the abutment-marker matching step for a processor. The constructor builds a main model that
 * holds, for each tooth, an implant-parts selection sub-model and a marker-matching sub-model. It
 * loads the tooth selection, scene and matching view models from that main model and subscribes to
 * property changes so the view models follow the current tooth. When the current tooth changes,
 * through the previous/next commands or the main model itself, the scene and matching view models
 * are reloaded, and favourites-only state, a prosthetic preselection and the ongoing-selection
 * flag are carried over from the old selection to the new one. Accept and save are refused while
 * required actions remain; accept then finalizes and sets final part visibilities, and reject
 * undoes. UnloadViewModels saves favourites and detaches every handler, and runs from Accept,
 * Reject and Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalHelperLib.Service;
using DentalConfig;
using DentalConfig.Ioc;
using DentalConfig.Services.UI;
using DentalConfig.UI;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;
using DentalProcessors.Models.Interface.Services.Favorites;
using DentalProcessors.ViewModels.Interface;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Services;
using DentalConfig.GenericLibrary;
using DentalConfig.ComponentModel;
using DentalBaseDotNet;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.Factories;
using EnumerableExtensions;
using System.Xml;
using System.Security;
using System.ComponentModel.DataAnnotations;
using System.Windows.Input;
using System.ComponentModel;
using System.Linq;

namespace DentalProcessors.ViewModels
{
    public partial class AbutmentMarkerProcessorViewModel : ProcessorViewModelBase<IAbutmentMarkerProcessorNew>,
        IAbutmentMarkerProcessorViewModel
    {
        #region Constants
        /// <summary>
        /// Keys are resolved through TranslationService. The description keys used with
        /// StringFormat take arguments (tooth numbers, config descriptions or joined action lines),
        /// while title keys are looked up as plain strings.
        /// </summary>
        internal const string NotTransferableNotificationTitleTranslationKey = "AbutmentMarkerMatchingProcessor.NotTransferableImplantConfig.Title";
        internal const string NotTransferableNotificationDescriptionTranslationKey = "AbutmentMarkerMatchingProcessor.NotTransferableImplantConfig.Description";
        internal const string RequiredActionsTitleTranslationKey = "AbutmentMarkerMatchingProcessor.RequiredActions.Title";
        internal const string RequiredActionsOnAcceptDescriptionTranslationKey = "AbutmentMarkerMatchingProcessor.RequiredActions.OnAccept.Description";
        internal const string RequiredActionsOnSaveDescriptionTranslationKey = "AbutmentMarkerMatchingProcessor.RequiredActions.OnSave.Description";
        internal const string MatchingRequiredTranslationKey = "AbutmentMarkerMatchingProcessor.RequiredActions.MatchingRequired.Description";
        internal const string SelectionRequiredTranslationKey = "AbutmentMarkerMatchingProcessor.RequiredActions.SelectionRequired.Description";
        internal const string LibraryDownloadActionKey = "ImplantLibraryForCAD";
        internal const string ConnectionIDsFileIssueTitleTranslationKey = "AbutmentMarkerMatchingProcessor.IssueWithConnectionIDsFile.Notification.Title";
        internal const string ModelCreatorIncompatibilityTitleTranslationKey = "DentalProcessors.AbutmentMarkerProcessor.NoCompatibleLabAnalog.More.Title";
        internal const string ModelCreatorIncompatibilityDescriptionTranslationKey = "DentalProcessors.AbutmentMarkerProcessor.NoCompatibleLabAnalog.More.Description";
        #endregion //Constants

        #region Controls

        /// <summary>
        /// Created lazily on first read and cached. The constructor reads Entries from it through
        /// CreateMainModel, so a value assigned after construction, including through an object
        /// initializer, does not change the main model that was already built.
        /// </summary>
        internal IGenericLibrary<ImplantConfig> AllImplantConfigs
        {
            get
            {
                // The coalescing assignment stores the new wrapper, so later reads return the same
                // instance instead of building a fresh one.
                return _allImplantConfigs = _allImplantConfigs ??
                    (
                    // Shows all available libraries by default.
                    new ImplantLibraryGenericWrapper(includeMatchingSpecificLibraries: true)
                    );
            }
            set => _allImplantConfigs = value;
        }
        /// <summary>
        /// Teeth captured once in the constructor, in the order of ImplantPartsSelectionForTeeth.
        /// Previous/next navigation looks up the current tooth's node here to find its neighbours.
        /// If a tooth appeared twice, LinkedList.Find would return its first node.
        /// </summary>
        private readonly LinkedList<Tooth> _linkedTeeth;
        private IGenericLibrary<ImplantConfig> _allImplantConfigs;
        /// <summary>
        /// The selection that was current before the latest tooth switch.
        /// OnImplantPartsSelectionForCurrentToothChanged reads it as the source for transferring
        /// state and only overwrites it at the end of that handler.
        /// </summary>
        private ImplantPartsSelectionForToothModel _currentImplantPartsSelection;
        #endregion //Controls

        #region Properties
        /// <summary>
        /// Auto-property initializers run before any constructor code, so every view model and
        /// service resolved here is already available when the constructor body loads and uses
        /// them.
        /// </summary>
        public IToothSelectionViewModel ToothSelectionViewModel { get; } = DependencyLocator.GetDependency<IToothSelectionViewModel>();

        public IMarkerMatchingSceneViewModel MarkerMatchingSceneViewModel { get; } = DependencyLocator.GetDependency<IMarkerMatchingSceneViewModel>();

        public IMarkerMatchingViewModel MarkerMatchingViewModel { get; } = DependencyLocator.GetDependency<IMarkerMatchingViewModel>();

        /// <summary>
        /// The internal services have setters so they can be swapped after construction.
        /// MainModelService and ConfigService have, however, already been used by CreateMainModel
        /// inside the constructor.
        /// </summary>
        internal IMarkerMatchingMainModelService MainModelService { set; get; } = DependencyLocator
            .GetDependency<IMarkerMatchingMainModelService>();

        internal IAbutmentMarkerMatchingConfigService ConfigService { set; get; } = DependencyLocator
            .GetDependency<IAbutmentMarkerMatchingConfigService>();

        internal ITranslationProvider TranslationService { set; get; } = DependencyLocator
            .GetDependency<ITranslationProvider>();

        internal IUIMessagingService UIMessagingService { set; get; } = DependencyLocator
            .GetDependency<IUIMessagingService>();

        internal IDentalCADWindowService DentalCADWindowService { set; get; } = DependencyLocator
            .GetDependency<IDentalCADWindowService>();

        internal IDownloadLibrariesService DownloadLibrariesService { set; get; } = DependencyLocator
            .GetDependency<IDownloadLibrariesService>();

        internal IAbutmentScrewChannelVisualisationService AbutmentScrewChannelVisualisationService { set; get; } = DependencyLocator
            .GetDependency<IAbutmentScrewChannelVisualisationService>();

        internal ILibraryFavoritesService<ComponentSystemModel> ProstheticFavoritesService { set; get; } = DependencyLocator
            .GetDependency<ILibraryFavoritesService<ComponentSystemModel>>();

        internal ILibraryFavoritesService<ImplantConnectionModel> ConnectionFavoritesService { set; get; } = DependencyLocator
            .GetDependency<ILibraryFavoritesService<ImplantConnectionModel>>();

        internal IFilteringService FilteringService { set; get; } = DependencyLocator
            .GetDependency<IFilteringService>();
        #endregion //Properties

        #region ConstructionDestruction
        public AbutmentMarkerProcessorViewModel(IAbutmentMarkerProcessorNew processor) : base(processor)
        {
            // PrepareAction runs once, at construction. PrepareControlAction and
            // ReattachExistingProcessor deliberately leave it out.
            m_processor.PrepareAction();

            // display warnings if handling critical tooth library data failed
            // keeping this here instead of in .Initialize() call enables testing assemblies to keep data mocks nominal
            if (!ImplantLibrary.IsInitialized)
                ImplantLibrary.Initialize();

            // CreateMainModel retries without connection selection when the connection data cannot
            // be processed, so a usable main model exists in that case too.
            m_processor.MainModel = CreateMainModel();

            // Only the Tooth of each selection model is kept. The list is not rebuilt later, so
            // navigation works on the teeth present at construction.
            _linkedTeeth = new(m_processor.MainModel.ImplantPartsSelectionForTeeth.Select(model => model.Tooth));

            ToothSelectionViewModel.Load(m_processor.MainModel);
            // Both view models receive the matching model of the current tooth only. They are
            // reloaded with the new one each time the current selection changes.
            MarkerMatchingSceneViewModel.Load(m_processor.MainModel.MarkerMatchingModelForCurrentTooth);
            MarkerMatchingViewModel.Load(m_processor.MainModel.MarkerMatchingModelForCurrentTooth);

            // Seeds the "old" selection so the first tooth switch has a source to transfer
            // favourites state and preselection from.
            _currentImplantPartsSelection = m_processor.MainModel.ImplantPartsSelectionForCurrentTooth;
            // All subscriptions are keyed by this. UnloadViewModels removes them again with
            // UnRegisterPropertyChanged(this) on the main model and on every sub-model.
            m_processor.MainModel.RegisterOnPropertyChanged(this, OnImplantPartsSelectionForCurrentToothChanged,
                nameof(MarkerMatchingMainModel.ImplantPartsSelectionForCurrentTooth));

            // Any tooth raising IsProstheticNotInstalled triggers the handler, but the handler
            // always copies the value of the current tooth, not of the sender.
            foreach (ImplantPartsSelectionForToothModel implantPartsSelectionModel in m_processor.MainModel.ImplantPartsSelectionForTeeth)
                implantPartsSelectionModel.RegisterOnPropertyChanged(this, OnIsProstheticNotInstalledChanged,
                    nameof(ImplantPartsSelectionForToothModel.IsProstheticNotInstalled));

            // A change of Matrix, SupportPart or SelectedImplantConfig on any tooth re-evaluates
            // IsIncompatibleWithModelCreator and copies the current tooth's positioning state into
            // its selection model.
            foreach (MarkerMatchingForToothModel markerMatchingModel in m_processor.MainModel.MarkerMatchingModelsForTeeth)
                markerMatchingModel.RegisterOnPropertyChanged(this, (o, e) => OnMarkerMatchingModelChanges(),
                    nameof(MarkerMatchingForToothModel.Matrix),
                    nameof(MarkerMatchingForToothModel.SupportPart),
                    nameof(MarkerMatchingForToothModel.SelectedImplantConfig));
        }

        public override bool ImplementsAnyAsync => true;
        #endregion //ConstructionDestruction

        #region Commands
        private ICommand _downloadMoreLibrariesCommand;

        /// <summary>
        /// Requires both the config switch and a non-blank download URL. This value also serves as
        /// CanExecute for DownloadMoreLibrariesCommand.
        /// </summary>
        public bool EnableLibraryDownload =>
            ConfigService.EnableLibraryDownload && !string.IsNullOrWhiteSpace(ConfigService.LibraryDownloadUrl);

        public ICommand DownloadMoreLibrariesCommand
        {
            // The command is created once on first read. Its CanExecute delegate re-reads
            // EnableLibraryDownload every time it is queried, so config changes take effect
            // without recreating the command.
            get => _downloadMoreLibrariesCommand ??= new RelayCommandAsync(
                DownloadMoreLibraries, _ => EnableLibraryDownload);
        }

        private ICommand _previousToothCommand;

        public ICommand PreviousToothCommand
        {
            // Navigation can execute only while an AsyncAwaitHelper exists and is idle; see
            // CannotExecuteIfAsyncAwaitHelperRunning.
            get => _previousToothCommand ??= new RelayCommand(MoveToPreviousTooth, CannotExecuteIfAsyncAwaitHelperRunning);
        }

        private ICommand _nextToothCommand;

        public ICommand NextToothCommand
        {
            get => _nextToothCommand ??= new RelayCommand(MoveToNextTooth, CannotExecuteIfAsyncAwaitHelperRunning);
        }

        public bool IsIncompatibleWithModelCreator
        {
            get
            {
                // The conditions are chained with &&, so the libraries are searched only when
                // compatibility checking and model creator mode are both on and the current tooth
                // has a selected config. The result is true only if no model type entry has at
                // least one compatible model implant entry for that config's CAM descriptor.
                var ret = ConfigService.CheckForModelAnalogCompatibility && ConfigService.IsModelCreatorMode &&
                    m_processor.MainModel?.MarkerMatchingModelForCurrentTooth is { } markerMatchingModel &&
                    markerMatchingModel.SelectedImplantConfig is { } selectedImplantConfig &&
                    !ModelTypeLibrary.SingleInstance.Any(mle => ModelImplantLibrary.SingleInstance
                        .FindCompatibleEntries(selectedImplantConfig.CAMDescriptorForSelected, mle.Value.Keyword).Count > 0)
                    ;
                return ret;
            }
        }

        /// <summary>
        /// These two options are passed to the message box in this order.
        /// ShowMoreInfoAboutModelCreatorIncompatibility treats index 1 as this step's download
        /// option.
        /// </summary>
        internal static readonly CaptionDescriptionIcon ModelCreatorIncompatibilityIgnoreOption = new()
        {
            CaptionKeyword = "NoCompatibleLabAnalog.Ignore",
            DescriptionKeyword = "NoCompatibleLabAnalog.Ignore.Description",
            IconKeyword = "ModelImplantProcessor.Warning.Icon"
        };

        internal static readonly CaptionDescriptionIcon ModelCreatorIncompatibilityDownloadMoreOption = new()
        {
            CaptionKeyword = "LibraryFavoritesControl.DownloadMore",
            DescriptionKeyword = "LibraryFavoritesControl.DownloadMore.RestartRequired",
            IconKeyword = "DownloadIcon"
        };

        private ICommand _showMoreInfoAboutModelCreatorImcompatibilityCommand;

        public ICommand ShowMoreInfoAboutModelCreatorImcompatibilityCommand
        {
            get => _showMoreInfoAboutModelCreatorImcompatibilityCommand ??= new RelayCommandAsync(
                ShowMoreInfoAboutModelCreatorIncompatibility);
        }
        #endregion //Commands

        #region Methods

        public override void PrepareControlAction()
        {
            base.PrepareControlAction();
            // Restores the per-step visibilities every time the control is shown.
            SetPartVisibilities();

            // Do NOT call m_processor.PrepareAction() here in order to not do anything when the control is shown (scene patch cleanup might be performed (exclusive cross
            // selection removal) which should only be done with user interaction.
        }

        public override void ReattachExistingProcessor(IProcessor processor)
        {
            // Reattaching only refreshes visibilities through PrepareControlAction; the main model
            // and the subscriptions from the constructor stay as they were.
            PrepareControlAction();
            // Do NOT call m_processor.PrepareAction() here in order to not do anything when the control is shown (scene patch cleanup might be performed (exclusive cross
            // selection removal) which should only be done with user interaction.
        }

        private void SetPartVisibilities()
        {
            // Throws ArgumentNullException when no main model exists, before any part is touched.
            ArgumentNullException.ThrowIfNull(m_processor.MainModel);
            // For each tooth, library-loaded implant parts are hidden first and the
            // matching-relevant parts are shown afterwards. A part present in both groups would
            // therefore end up visible.
            foreach (MarkerMatchingForToothModel markerMatchingModel in m_processor.MainModel.MarkerMatchingModelsForTeeth)
            {
                // Hide loaded parts unconditionally
                foreach (ToothPart loadedPart in markerMatchingModel.Tooth.GetAllPartsByType(DentalData.ToothPartTypeCollection.ImplantPartsToLoadFromLibrary))
                    loadedPart.Visible = false;
                // Show (per default) all parts relevant in this process step
                if (markerMatchingModel.MarkerPart is { } markerPart)
                    markerPart.Visible = true;
                if (markerMatchingModel.SupportPart is { } supportPart)
                    supportPart.Visible = true;
                if (markerMatchingModel.MarkerScan is { } markerScan)
                    markerScan.Visible = true; //Show the previously generated marker (if available)
            }
        }

        private void SetFinalVisibilitiesForTooth(MarkerMatchingForToothModel model)
        {
            // Teeth without a selected implant config keep the visibilities set during the step.
            if (model.SelectedImplantConfig is not { } implantConfig)
                return;

            // The implant config decides each loaded part's default visibility. The closure from
            // SetFinalVisibilityForToothPartUsing passes false as the second argument for every
            // part.
            model.Tooth.GetAllPartsByType(ToothPartTypeCollection.ImplantPartsToLoadFromLibrary)
                .ForEach(SetFinalVisibilityForToothPartUsing(implantConfig));

            // The support stays visible but is set to the configured post-matching opacity, while
            // the marker and the marker scan are hidden.
            if (model.SupportPart is { } support)
                support.Opacity = ConfigService.SupportOpacityAfterMatching;

            if (model.MarkerPart is { } marker)
                marker.Visible = false;
            if (model.MarkerScan is { } markerScan)
                markerScan.Visible = false;

            AbutmentScrewChannelVisualisationService.DisplayDefaultScrewChannelIfAngulated(model.Tooth);
        }

        /// <summary>
        /// Returns a closure that captures implantConfig, so ForEach can apply the same config to
        /// each tooth part.
        /// </summary>
        private Action<ToothPart> SetFinalVisibilityForToothPartUsing(ImplantConfig implantConfig)
        {
            return toothPart => implantConfig.AdjustLoadedPartDefaultVisibilityIfNeccessary(toothPart, false);
        }

        public override bool Accept()
        {
            // Do not accept if the user did not complete one of the required actions
            var mainModel = m_processor.MainModel;
            // Inside a wizard, an incomplete main model moves the user to the next sub-model
            // blocking completion and refuses to accept, without showing the required-actions box.
            if (IsInsideWizard && mainModel is not null && !MainModelService.IsComplete(mainModel))
            {
                MainModelService.TriggerNextSubModelBlockingCompletionOf(mainModel);
                return false;
            }
            // GetRequiredActions returns null when nothing is pending, so the message box appears
            // only if at least one tooth needs matching or a new selection.
            if (mainModel is not null && GetRequiredActions(mainModel) is { } requiredActions)
            {
                UIMessagingService.ShowMessageBox(
                    CreateRequiredActionsDescription(RequiredActionsOnAcceptDescriptionTranslationKey, requiredActions),
                    TranslationService[RequiredActionsTitleTranslationKey], PromptOption.OK, PromptImage.Information);

                return false;
            }

            // HourGlassHolder is disposed when the using block ends, including on an exception.
            // UnloadViewModels runs first, so the property-change handlers are already detached
            // while FinalizeAction and the final visibilities change the models.
            using (new HourGlassHolder())
            {
                UnloadViewModels();
                m_processor.FinalizeAction();
                SetFinalVisibilities();
                return true;
            }
        }

        public override bool Reject()
        {
            // Ask if the user is sure if there are multiple implants selected.
            if (m_processor.MainModel?.ImplantPartsSelectionForTeeth.Count(m => m.ProstheticSelectionModel.SelectedImplantConfig != null) > 1 && !ShowAskForRejectQuestionNow())
                return false;

            using (new HourGlassHolder())
            {
                // If the user has changed the implant position (by reusing) and then clicks cancel, the user does not want
                // to keep this changed implant position, so reset this flag.
                if (m_processor.MainModel is {} mainModel)
                    mainModel.MarkerMatchingModelsForTeeth.Where(model => model.IsMatchedByReusingSupportPosition).ForEach(model => model.Set(m => m.IsMatchedByReusingSupportPosition, false));

                UnloadViewModels();
                // Undo runs after UnloadViewModels has saved favourites and detached the handlers.
                m_processor.UndoAction();
                return true;
            }
        }

        protected override bool OnSaveSceneInvocation(ref string optionalCancelReason)
        {
            // Unlike Accept, this does not check wizard completeness and does not unload the view
            // models, so the step stays active after a successful save. The reason text is built
            // with the on-save description key.
            if (m_processor.MainModel is { } mainModel && GetRequiredActions(mainModel) is { } requiredActions)
            {
                optionalCancelReason = CreateRequiredActionsDescription(RequiredActionsOnSaveDescriptionTranslationKey, requiredActions);
                return false;
            }

            m_processor.FinalizeAction();
                        
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            // to prevent double dispose
            if (Processor == null) return;

            try
            {
                // Turns off mouse collision for abutment supports and marker scans on every
                // applicable tooth when the step is left.
                Processor.ApplicableTeeth.SelectMany(tooth => tooth.GetAllPartsByType(ToothPartTypesThatHaveMouseCollisionDetectionOnLeavingStep))
                    .ForEach(toothPart => toothPart.IsMouseCollider = MouseColliderState.DISABLED);
                UnloadViewModels();

                base.Dispose(disposing);
            }
            finally
            {
                Processor = null;
            }
        }

        private MarkerMatchingMainModel CreateMainModel()
        {
            try
            {
                // The first attempt honours AllowConnectionSelection. Only
                // ImplantConnectionSelectionModelFactoryServiceException is caught; any other
                // exception propagates out of the constructor.
                return MainModelService.Create(Processor.ApplicableTeeth, ConfigService.AllowConnectionSelection, AllImplantConfigs.Entries);
            }
            catch (ImplantConnectionSelectionModelFactoryServiceException issue) when (
                issue.InnerException is XmlException xmlException)
            {
                UIMessagingService.TraceAssert(xmlException.Message);
            }
            catch (ImplantConnectionSelectionModelFactoryServiceException issue)
            {
                // When there is no inner exception, the service exception itself is passed. Its
                // type is not in the key dictionary, so it maps to the Unknown description.
                WarnUserOfIssueWithConnectionIDsFile(issue.InnerException ?? issue);
            }
            // Reached only after a caught exception. The model is rebuilt with connection
            // selection turned off.
            return MainModelService.Create(Processor.ApplicableTeeth, false, AllImplantConfigs.Entries);
        }

        private void WarnUserOfIssueWithConnectionIDsFile(Exception exception)
        {
            // The lookup uses the exact runtime type, so subclasses are not matched. Example: a
            // PathTooLongException is not listed and falls back to the typeof(Exception) entry.
            if (!ConnectionIDsFileIssueDescriptionTranslationKeys.TryGetValue(exception.GetType(), out var keyword))
                keyword = ConnectionIDsFileIssueDescriptionTranslationKeys[typeof(System.Exception)];

            // The configured connection display info file name fills the description's
            // placeholder.
            var message = TranslationService.StringFormat(keyword,
                ConfigService.ConnectionDisplayInfoFileName);

            UIMessagingService.SolverenNotificationShow(ConnectionIDsFileIssueTitleTranslationKey, message, PromptImage.Information, true);
        }

        /// <summary>
        /// Keys per exact exception type. SecurityException and UnauthorizedAccessException share
        /// one description, as do InvalidOperationException and ValidationException. The
        /// typeof(Exception) entry must stay, because WarnUserOfIssueWithConnectionIDsFile indexes
        /// it directly as the fallback and would otherwise throw KeyNotFoundException.
        /// </summary>
        internal static readonly Dictionary<Type, string> ConnectionIDsFileIssueDescriptionTranslationKeys = new() {
            { typeof(DirectoryNotFoundException), "AbutmentMarkerMatchingProcessor.IssueWithConnectionIDsFile.Notification.Description.DirectoryNotFound" },
            { typeof(FileNotFoundException), "AbutmentMarkerMatchingProcessor.IssueWithConnectionIDsFile.Notification.Description.FileNotFound" },
            { typeof(SecurityException), "AbutmentMarkerMatchingProcessor.IssueWithConnectionIDsFile.Notification.Description.FileInaccessible" },
            { typeof(UnauthorizedAccessException), "AbutmentMarkerMatchingProcessor.IssueWithConnectionIDsFile.Notification.Description.FileInaccessible" },
            { typeof(InvalidOperationException), "AbutmentMarkerMatchingProcessor.IssueWithConnectionIDsFile.Notification.Description.FileUnreadable" },
            { typeof(ValidationException), "AbutmentMarkerMatchingProcessor.IssueWithConnectionIDsFile.Notification.Description.FileUnreadable" },
            { typeof(Exception), "AbutmentMarkerMatchingProcessor.IssueWithConnectionIDsFile.Notification.Description.Unknown" }
        };

        /// <summary>
        /// Part types whose mouse collider Dispose disables when the step is left.
        /// </summary>
        internal static readonly ToothPartTypeCollection ToothPartTypesThatHaveMouseCollisionDetectionOnLeavingStep =
            ToothPartTypeCollection.AbutmentSupports.Join(ToothPartType.MarkerScan);

        private void UnloadViewModels()
        {
            // Favourites are saved only for the current tooth's selection and connection models.
            // The unregister calls cover the main model and every sub-model subscribed in the
            // constructor.
            if (m_processor.MainModel is { } mainModel)
            {
                if (m_processor.MainModel.ImplantPartsSelectionForCurrentTooth is { } implantPartsSelection)
                    ProstheticFavoritesService.SaveFavorites(implantPartsSelection.ProstheticSelectionModel);
                if (m_processor.MainModel.ImplantPartsSelectionForCurrentTooth?.ImplantConnectionSelectionModel is { } connectionSelectionModel)
                    ConnectionFavoritesService.SaveFavorites(connectionSelectionModel);
                mainModel.UnRegisterPropertyChanged(this);
                foreach (var implantPartsSelectionModel in mainModel.ImplantPartsSelectionForTeeth)
                    implantPartsSelectionModel.UnRegisterPropertyChanged(this);
                foreach (var markerMatchingModel in mainModel.MarkerMatchingModelsForTeeth)
                    markerMatchingModel.UnRegisterPropertyChanged(this);
            }

            // The three view models are unloaded even when no main model exists.
            ToothSelectionViewModel?.Unload();
            MarkerMatchingSceneViewModel?.Unload();
            MarkerMatchingViewModel?.Unload();
        }

        private void OnIsProstheticNotInstalledChanged(object sender, PropertyChangedEventArgs e)
        {
            // Returns early while either current sub-model is missing, for example during a tooth
            // switch before both are set.
            if (m_processor?.MainModel?.ImplantPartsSelectionForCurrentTooth is null || m_processor.MainModel.MarkerMatchingModelForCurrentTooth is null)
                return;

            m_processor.MainModel.MarkerMatchingModelForCurrentTooth.Set(markerMatchingModel => markerMatchingModel.IsProstheticNotInstalled,
                m_processor.MainModel.ImplantPartsSelectionForCurrentTooth.IsProstheticNotInstalled);
        }

        private void OnMarkerMatchingModelChanges()
        {
            // Raised before the early return, so the model creator warning refreshes even when no
            // current sub-models exist.
            RaisePropertyChanged(nameof(IsIncompatibleWithModelCreator));

            if (m_processor?.MainModel?.ImplantPartsSelectionForCurrentTooth is null || m_processor.MainModel.MarkerMatchingModelForCurrentTooth is null)
                return;

            // Requests a redraw so matrix or support changes become visible in the scene, then
            // copies IsProstheticPositioned from the matching model to the selection model of the
            // current tooth.
            m_processor.GetScene().EnforceDrawSoon();
            m_processor.MainModel.ImplantPartsSelectionForCurrentTooth.Set(implantPartsSelectionModel => implantPartsSelectionModel.IsProstheticPositioned,
                m_processor.MainModel.MarkerMatchingModelForCurrentTooth.IsProstheticPositioned);
        }

        private void OnImplantPartsSelectionForCurrentToothChanged(object sender, PropertyChangedEventArgs args)
        {
            if (m_processor.MainModel is null)
                return;

            // The current selection model is treated as authoritative. When the teeth differ, the
            // matching model of the same tooth is chosen; First throws InvalidOperationException
            // if no matching model has that tooth.
            if (m_processor.MainModel.MarkerMatchingModelForCurrentTooth?.Tooth != m_processor.MainModel.ImplantPartsSelectionForCurrentTooth?.Tooth)
            {
                UIMessagingService.TraceAssert("teeth in different models are not synchronized. Synchronizing now");
                m_processor.MainModel.MarkerMatchingModelForCurrentTooth = m_processor.MainModel.MarkerMatchingModelsForTeeth.First(matchingModel => matchingModel.Tooth == m_processor.MainModel.ImplantPartsSelectionForCurrentTooth?.Tooth);
            }

            // Scene and matching view models are reloaded with the now-aligned matching model of
            // the new current tooth.
            MarkerMatchingSceneViewModel.Load(m_processor.MainModel.MarkerMatchingModelForCurrentTooth);
            MarkerMatchingViewModel.Load(m_processor.MainModel.MarkerMatchingModelForCurrentTooth);

            // Transfer preselection from the old current model to the new one if available
            if (_currentImplantPartsSelection?.ProstheticSelectionModel is { } oldSelection && 
                (m_processor.MainModel?.ImplantPartsSelectionForCurrentTooth?.ProstheticSelectionModel) is { } newSelection)
            {
                // The item list holds the new model's selected component system, or is empty. An
                // empty list makes All return true, so the old favourites-only value carries over
                // unchanged.
                AdaptShowOnlyFavoritesState(oldSelection, newSelection,
                    newSelection.SelectedComponentSystem is { } newSelectedComponentSystem ? [newSelectedComponentSystem] : []);
                Preselect(oldSelection, newSelection);
            }

            // Connection selection carries only the favourites-only state; nothing is preselected
            // for connections.
            if (_currentImplantPartsSelection?.ImplantConnectionSelectionModel is { } oldConnectionSelection &&
                m_processor.MainModel?.ImplantPartsSelectionForCurrentTooth?.ImplantConnectionSelectionModel is { } newConnectionSelection)
            {
                AdaptShowOnlyFavoritesState(oldConnectionSelection, newConnectionSelection,
                    newConnectionSelection.SelectedConnection is { } newSelectedConnection ? [newSelectedConnection] : []);
            }

            // Must run before _currentImplantPartsSelection is overwritten, because it reads the
            // old selection from that field.
            StartProstheticSelectionAutomaticallyIfSettingAllowsAndNecessary();

            // The new selection becomes the "old" one for the next switch. The raised
            // notifications make bindings pick up the reloaded view models and the new
            // compatibility state.
            _currentImplantPartsSelection = m_processor.MainModel.ImplantPartsSelectionForCurrentTooth;
            RaisePropertyChanged(nameof(MarkerMatchingSceneViewModel));
            RaisePropertyChanged(nameof(MarkerMatchingViewModel));
            RaisePropertyChanged(nameof(IsIncompatibleWithModelCreator));
        }

        private void AdaptShowOnlyFavoritesState<T>(ILibraryFavoriteSelectionModel<T> sourceModel,
            ILibraryFavoriteSelectionModel<T> targetModel, IEnumerable<T> itemsRequiredToBeFavoritesToSetShowOnlyFavoritesTrue)
            where T : ILibraryFavorite
        {
            // Stays true only if the source showed only favourites and every listed item is a
            // favourite. Example: source on, and the new selection's component system is not a
            // favourite, so the target is set to false.
            bool showOnlyFavoritesNewValue = sourceModel.ShowOnlyFavorites &&
                itemsRequiredToBeFavoritesToSetShowOnlyFavoritesTrue.All(item => item.IsFavorite);
            targetModel.Set(model => model.ShowOnlyFavorites, showOnlyFavoritesNewValue);
        }

        private void Preselect(ProstheticSelectionModel sourceModel, ProstheticSelectionModel targetModel)
        {
            // Nothing is transferred unless the source has a config, the target has none yet, the
            // target has a tooth, and the source's parent exists with its prosthetic installed and
            // of the installed version.
            if (sourceModel.SelectedImplantConfig is not { } sourceConfig || targetModel.SelectedImplantConfig is not null
                || targetModel.ParentModel?.Tooth is not { } tooth
                || sourceModel.ParentModel is not { IsProstheticNotInstalled: false, IsProstheticOfDifferentVersionThanInstalled: false })
                return;

            // A config not allowed for the target tooth number produces a warning notification
            // naming the tooth and the config, instead of being copied silently.
            if (!sourceConfig.IsSelectedAllowedForTooth(tooth.ToothNumber))
            {
                UIMessagingService.SolverenNotificationShow(NotTransferableNotificationTitleTranslationKey,
                    TranslationService.StringFormat(NotTransferableNotificationDescriptionTranslationKey, tooth.ToothNumberForDisplay,
                        sourceConfig.DisplayInformationDescriptorForSelectedWithoutKeywords), PromptImage.Warning, true);
                return;
            }

            // The predicates of the target's active filters are evaluated lazily when
            // FilterEntries enumerates them. A config rejected by them is skipped without any
            // message.
            var filterPredicates = targetModel.FilteringModel.ActiveConfigFilters.Select(filter => filter.FilterPredicate);

            if (!FilteringService.FilterEntries(new[] { sourceConfig }, filterPredicates).Any())
                return;

            targetModel.Set(model => model.SelectedImplantConfig, sourceModel.SelectedImplantConfig);
        }

        private void StartProstheticSelectionAutomaticallyIfSettingAllowsAndNecessary()
        {
            if (_currentImplantPartsSelection?.ProstheticSelectionModel is not { } oldSelection ||
                (m_processor.MainModel?.ImplantPartsSelectionForCurrentTooth?.ProstheticSelectionModel) is not { } newSelection)
                return;

            // && binds tighter than ||, so the result is: old selection ongoing, or (setting on
            // and new has no config). Example: old not ongoing, setting on, new already has a
            // config, so the result is false. The value is always written, which can switch an
            // ongoing selection off.
            bool shouldStartSelection = oldSelection.IsSelectionOngoing ||
                ConfigService.StartProstheticSelectionAutomaticallyWhenSwitchingToToothWithUnfinishedSelection
                    && newSelection.SelectedImplantConfig is null;
            newSelection.Set(model => model.IsSelectionOngoing, shouldStartSelection);
        }

        internal async Task DownloadMoreLibraries(object e = null)
        {
            // Ends any ongoing prosthetic selection on the current tooth before the download
            // manager or website opens.
            if (m_processor.MainModel?.ImplantPartsSelectionForCurrentTooth?.ProstheticSelectionModel is { } prostheticSelection)
                prostheticSelection.Set(model => model.IsSelectionOngoing, false);

            bool restartNecessary = false;
            try
            {
                // A null result counts as "not started". UserBreakException is swallowed, while
                // any other exception propagates to the caller.
                bool? downloadStarted = await DownloadLibrariesService.ShowDownloadManagerOrWebsite(ConfigService.LibraryDownloadUrl, LibraryDownloadActionKey,
                    DentalCADWindowService.GetMainWindow(), AsyncAwaitHelper, showMessageIfNotModal: true);
                restartNecessary = downloadStarted ?? false;
            }
            catch (UserBreakException)
            {
                // eat this exception indicating the user didn't import new configuration files
            }

            // The restart message appears only when the service reported that a download started.
            if (restartNecessary)
                UIMessagingService.ShowMessageBox(TranslationService["AbutmentMarkerMatchingProcessor.RestartSoftware"],
                    TranslationService["AbutmentMarkerMatchingProcessor.RestartSoftware.Title"], PromptOption.OK, PromptImage.Warning);
        }

        /// <summary>
        /// Returns true, meaning navigation may run, only when a helper exists and is idle. A null
        /// helper disables navigation.
        /// </summary>
        private bool CannotExecuteIfAsyncAwaitHelperRunning(object e)
            => AsyncAwaitHelper != null && !AsyncAwaitHelper.IsRunning;

        private void MoveToPreviousTooth(object e)
        {
            var implantPartsSelections = m_processor.MainModel?.ImplantPartsSelectionForTeeth.ToArray() ?? [];
            if (implantPartsSelections.Length == 0) return;

            var firstTooth = implantPartsSelections[0].Tooth;
            var currentTooth = m_processor.MainModel?.ImplantPartsSelectionForCurrentTooth?.Tooth;

            // Example with teeth [A, B, C]: if the current tooth is B, A is chosen. If it is A,
            // Previous is null, so A is kept. If there is no current tooth or it is not in
            // _linkedTeeth, the first tooth is chosen.
            var previousTooth = currentTooth != null ? _linkedTeeth.Find(currentTooth)?.Previous?.Value ?? firstTooth : firstTooth;

            if (m_processor.MainModel is { } mainModel)
                MainModelService.SetSubModelsForCurrentToothTo(previousTooth, mainModel);
        }

        private void MoveToNextTooth(object e)
        {
            var implantPartsSelections = m_processor.MainModel?.ImplantPartsSelectionForTeeth.ToArray() ?? [];
            if (implantPartsSelections.Length == 0) return;

            var lastTooth = implantPartsSelections[^1].Tooth;
            var currentTooth = m_processor.MainModel?.ImplantPartsSelectionForCurrentTooth?.Tooth;

            // Example with teeth [A, B, C]: if the current tooth is B, C is chosen. If it is C,
            // Next is null, so C is kept. If there is no current tooth or it is not found, the
            // last tooth is chosen.
            var nextTooth = currentTooth != null ? _linkedTeeth.Find(currentTooth)?.Next?.Value ?? lastTooth : lastTooth;
            
            if (m_processor.MainModel is { } mainModel)
                MainModelService.SetSubModelsForCurrentToothTo(nextTooth, mainModel);
        }

        /// <summary>
        /// Pairs the translation key of one required action with the teeth it applies to.
        /// </summary>
        private record RequiredAction(string TranslationKey, Tooth[] ConcernedTeeth);

        /// <summary>
        /// Returns null instead of an empty collection when nothing is required, and callers test
        /// for that with `is { }`. A matching action is listed before a selection action. Example:
        /// tooth 11 needs matching and 21 needs a new selection, giving two actions in that order.
        /// </summary>
        private IReadOnlyCollection<RequiredAction> GetRequiredActions(MarkerMatchingMainModel mainModel)
        {
            var teethWithMatchingRequired = MainModelService.GetTeethWithCompleteSelectionButIncompleteMatching(mainModel).ToArray();
            // A tooth needs a new selection when its designed parts are not compatible with its
            // selected config. A null config is passed to the service as it is.
            var teethWithSelectionRequired = mainModel.ImplantPartsSelectionForTeeth
                .Where(selectionModel => !MainModelService.AreDesignedPartsCompatibleWithProstheticSelection(selectionModel.Tooth, selectionModel.ProstheticSelectionModel.SelectedImplantConfig))
                .Select(selectionModel => selectionModel.Tooth).ToArray();
            
            if (teethWithMatchingRequired.Length == 0 && teethWithSelectionRequired.Length == 0)
                return null;

            List<RequiredAction> actions = [];
            if (teethWithMatchingRequired.Length != 0)
                actions.Add(new(MatchingRequiredTranslationKey, teethWithMatchingRequired));
            if (teethWithSelectionRequired.Length != 0)
                actions.Add(new(SelectionRequiredTranslationKey, teethWithSelectionRequired));
            return actions;
        }

        private string CreateRequiredActionsDescription(string descriptionTranslationKey, IReadOnlyCollection<RequiredAction> requiredActions)
        {
            // Each action becomes one line, and the lines are joined with "\n" into the outer
            // description key's placeholder.
            return TranslationService.StringFormat(descriptionTranslationKey, string.Join("\n",
                 requiredActions.Select(CreateRequiredActionDescription)));
        }

        private string CreateRequiredActionDescription(RequiredAction requiredAction)
            => TranslationService.StringFormat(requiredAction.TranslationKey, CreateCommaSeparatedListOfToothNumbersFrom(requiredAction.ConcernedTeeth));

        /// <summary>
        /// Example: teeth displayed as "11" and "12" give "11, 12".
        /// </summary>
        private string CreateCommaSeparatedListOfToothNumbersFrom(IEnumerable<Tooth> teeth)
         => string.Join(", ", teeth.Select(tooth => tooth.ToothNumberForDisplay));

        internal async Task ShowMoreInfoAboutModelCreatorIncompatibility(object parameter = null)
        {
            // Index 1 is ModelCreatorIncompatibilityDownloadMoreOption, according to the array
            // order. Index 0 (ignore) or a null result does nothing.
            if (UIMessagingService.MultiMessageBoxShow(
                ModelCreatorIncompatibilityTitleTranslationKey,
                ModelCreatorIncompatibilityDescriptionTranslationKey,
                PromptImage.Warning, [ModelCreatorIncompatibilityIgnoreOption, ModelCreatorIncompatibilityDownloadMoreOption])
                    is { } optionIndex && optionIndex == 1)
                await DownloadMoreLibraries();
        }
        #endregion //Methods
    }
}
