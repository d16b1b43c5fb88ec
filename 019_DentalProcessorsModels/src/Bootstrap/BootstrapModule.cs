/*
 * Registers the model-layer services in the dependency injection container, each mapping an
 * interface to the concrete class that fulfils it. Every registration uses AddSingleton, so the
 * container builds one instance on the first request for an interface and hands that same instance
 * to all later consumers. Bootstrap only adds descriptors to the collection and constructs
 * nothing. Constructor dependencies between these services are resolved when the provider first
 * creates an instance, so the order of the calls does not decide which service can depend on
 * which.
 */
using DentalConfig.Bootstrap;
using DentalProcessors.Models.AbutmentMarkerMatching.Services;
using DentalData.LibraryServices;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.Factories;
using DentalProcessors.Models.Interface.Articulator;
using DentalProcessors.Models.Interface.BarSplitDenture;
using DentalProcessors.Models.Interface.BridgeSplit.Services;
using DentalProcessors.Models.Interface.BridgeSplit.Services;
using DentalProcessors.Models.Interface.Services;
using DentalProcessors.Models.Interface.SmileDesign;
using DentalProcessors.Models.Interface.TiltProject.Services;
using DentalProcessors.Models.BridgeSplit;
using DentalProcessors.Models.BridgeSplit.Services;
using DentalProcessors.Models.Articulator;
using DentalProcessors.Models.AbutmentMarkerMatching.Services;
using DentalProcessors.Models.AbutmentMarkerMatching.Services;
using DentalProcessors.Models.Interface.Services.Favorites;
using DentalProcessors.Models.Services.Favorites;
using DentalProcessors.Models.AbutmentMarkerMatching.Services;
using DentalProcessors.Models.ModelBuilder.Services;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalProcessors.Models.Services;
using DentalProcessors.Models.SmileDesign.Services;
using DentalProcessors.Models.TiltProject.Services;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Services;
using DentalProcessors.Models.AbutmentMarkerMatching.Services;
using DentalData.Services;
using DentalProcessors.Models.Interface.Services.Favorites;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.Factories;
using DentalProcessors.Models.Services.Favorites;
using Microsoft.Extensions.DependencyInjection;
using DentalProcessors.Models.ToothPlacement;
using DentalProcessors.Models.Interface.ModelBuilder.Services;
using DentalProcessors.Models.Interface.ToothPlacement;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.BarSplitDenture;
using DentalProcessors.Models.Interface.ToothPlacement.Services;
using DentalProcessors.Models.ToothPlacement.Services;

namespace DentalProcessors.Models.Bootstrap;


/// <summary>
/// Implements the bootstrap module contract; its single method adds this project's registrations to
/// the collection it is given.
/// </summary>
public class BootstrapModule : IBootstrapModule
{
    /// <summary>
    /// The registrations take effect only if this runs before a provider is built from
    /// serviceRegistry, because descriptors added afterwards are not seen by an already built
    /// provider.
    /// </summary>
    public void Bootstrap(IServiceCollection serviceRegistry)
    {
        // services for models only
        serviceRegistry.AddSingleton<IReloadImplantPartStandardHandlerService, ReloadImplantPartStandardHandlerService>();

        // As a singleton, any data the implementation keeps in its fields is shared by every
        // consumer for the lifetime of the root provider.
        serviceRegistry.AddSingleton<IUndoRedoFilterService, UndoRedoFilterService>();

        serviceRegistry.AddSingleton<IConstructionWriterService, ConstructionWriterService>();

        serviceRegistry.AddSingleton<ISaveModifiedPartsForConstructionConfigService, SaveModifiedPartsForConstructionConfigService>();

        serviceRegistry.AddSingleton<ISaveModifiedPartsForConstructionService, SaveModifiedPartsForConstructionService>();

        serviceRegistry.AddSingleton<IAttachmentMetaDataService, AttachmentMetaDataService>();
        
        serviceRegistry.AddSingleton<IAttachmentMetaDataConfigService, AttachmentMetaDataConfigService>();

        serviceRegistry.AddSingleton<IDicomDisplaySettingsService, DicomDisplaySettingsService>();

        // The implementation types are written with their full namespace, which binds them to the
        // TiltProject services namespace even if another imported namespace declares a type with
        // the same name.
        serviceRegistry.AddSingleton<ITiltProjectOrientationCheckerService, DentalProcessors.Models.TiltProject.Services.TiltProjectOrientationCheckerService>();

        serviceRegistry.AddSingleton<ITiltProjectService, DentalProcessors.Models.TiltProject.Services.TiltProjectService>();

        serviceRegistry.AddSingleton<IModelBuilderTransformationService, ModelBuilderTransformationService>();

        // The Services prefix is a partial namespace that the compiler looks up in the enclosing
        // namespaces, outward from DentalProcessors.Models.Bootstrap, before it looks at the using
        // directives.
        serviceRegistry.AddSingleton<IResaveScanInfoService, Services.ResaveScanInfoService>();

        serviceRegistry.AddSingleton<IProcessorApplicableCheckerService, ProcessorApplicableCheckerService>();

        serviceRegistry.AddSingleton<IDentalProcessorFactoryService, DentalProcessorFactoryService>();

        serviceRegistry.AddSingleton<IPointCloudTriangulationService, PointCloudTriangulationService>();

        serviceRegistry.AddSingleton<IPointCloudTriangulationConfigurationService, PointCloudTriangulationConfigurationService>();

        serviceRegistry.AddSingleton<IUndoRedoSyncedMetadataService, UndoRedoSyncedMetadataService>();

        serviceRegistry.AddSingleton<ICrownAndBridgeInfoService, Services.CrownAndBridgeInfoService>();

        serviceRegistry.AddSingleton<IMatchingVisualizationService, MatchingVisualizationService>();

        serviceRegistry.AddSingleton<IMarkerMatchingService, MarkerMatchingService>();

        serviceRegistry.AddSingleton<IPartInfoService, PartInfoService>();

        serviceRegistry.AddSingleton<IFilteringService, FilteringService>();

        // These are closed generic registrations, so only these two model types are resolvable;
        // asking for ILibraryFavoritesService with any other type argument finds no registration,
        // and each type argument gets its own separate singleton.
        serviceRegistry.AddSingleton<ILibraryFavoritesService<ImplantConnectionModel>, LibraryFavoritesService<ImplantConnectionModel>>();

        serviceRegistry.AddSingleton<ILibraryFavoritesService<ComponentSystemModel>, LibraryFavoritesService<ComponentSystemModel>>();

        // service registration
        serviceRegistry.AddSingleton<IPreviewSceneService, PreviewSceneService>();

        serviceRegistry.AddSingleton<IAbutmentMarkerMatchingConfigService, AbutmentMarkerMatchingConfigService>();

        serviceRegistry.AddSingleton<IMarkerMatchingMainModelService, MarkerMatchingMainModelService>();

        serviceRegistry.AddSingleton<IImplantPartsSelectionForToothModelFactoryService, ImplantPartsSelectionForToothModelFactoryService>();

        serviceRegistry.AddSingleton<IProstheticSelectablesFactoryService, ProstheticSelectablesFactoryService>();

        serviceRegistry.AddSingleton<IViewModelWithModelFactoryService, ViewModelWithModelFactory>();

        serviceRegistry.AddSingleton<ILoadImplantPartsService, LoadImplantPartsService>();

        serviceRegistry.AddSingleton<IImplantConfigFiltersFactoryService, ImplantConfigFiltersFactoryService>();

        serviceRegistry.AddSingleton<IImplantConnectionSelectionModelFactoryService, ImplantConnectionSelectionModelFactoryService>();
        
        // Each interface in this group still gets its own independent singleton. If an interface
        // is added twice, a single resolve returns the descriptor added last, while GetServices
        // yields both.
        serviceRegistry.AddSingleton<IArticulator2DImageRegistrationService, Articulator2DImageRegistrationService>();
        serviceRegistry.AddSingleton<IArtiRegisterMetaDataService, ArtiRegisterMetaDataService>();
        serviceRegistry.AddSingleton<IArticulatorAutoRegistrationService, ArticulatorAutoRegistrationService>();
        serviceRegistry.AddSingleton<IArticulatorAutoRegistrationConfigService, ArticulatorAutoRegistrationConfigService>();
        serviceRegistry.AddSingleton<IArticulatorImprintGenerationService, ArticulatorImprintGenerationService>();

        // The morphing service and its helper factory are each created once and shared by all
        // consumers of these interfaces.
        serviceRegistry.AddSingleton<IToothBowVisualizationService, ToothBowVisualizationService>();
        serviceRegistry.AddSingleton<IInstantAnatomicToothMorphingService, InstantAnatomicToothMorphingService>();
        serviceRegistry.AddSingleton<IIInstantAnatomicToothMorphingHelperFactoryService, InstantAnatomicToothMorphingHelperFactoryService>();

        serviceRegistry.AddSingleton<IBridgeModelFactoryService, BridgeModelFactoryService>();

        // Registering an interface only makes it resolvable. Whether one service receives another
        // is decided by its constructor parameters, which the container fills from these same
        // registrations.
        serviceRegistry.AddSingleton<IBridgeSplitterInBridgeService, BridgeSplitterInBridgeService>();

        serviceRegistry.AddSingleton<IBridgeSplittingService, BridgeSplittingService>();

        serviceRegistry.AddSingleton<IBridgeSplitMetaDataService, BridgeSplitMetaDataService>();

        serviceRegistry.AddSingleton<IBridgeSplitToothAssignmentService, BridgeSplitToothAssignmentService>();

        serviceRegistry.AddSingleton<IBridgeSplitConfigService, BridgeSplitConfigService>();

        serviceRegistry.AddSingleton<IBridgeSplitterLoadingService, BridgeSplitterLoadingService>();

        serviceRegistry.AddSingleton<IBridgeSplitterPlacementService, BridgeSplitterPlacementService>();

        serviceRegistry.AddSingleton<IBridgeModelFactoryService, BridgeModelFactoryService>();

        serviceRegistry.AddSingleton<IBridgeSplitAxisService, BridgeSplitAxisService>();

        serviceRegistry.AddSingleton<ISmileVidConfigService, SmileVidConfigService>();
        // BarSplitDentureDesignModel itself is not registered here; it is built with new from a
        // teeth collection, so the container neither creates nor disposes it, and its creator must
        // call Dispose to release the spline curve. A singleton that implements IDisposable is
        // disposed by the container when the root provider is disposed.
        serviceRegistry.AddSingleton<IBarSplitDentureDesignService, BarSplitDentureDesignService>();
    }
}
