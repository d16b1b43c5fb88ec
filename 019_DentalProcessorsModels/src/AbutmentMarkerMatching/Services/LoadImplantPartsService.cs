/*
 * Loads implant library parts and, for a tooth whose library part of a given type is missing,
 * decides whether to reload it, hand the case to a handler or do nothing.
 * ReloadImplantPartIfExpectedAndMissing first validates the model. It skips when the library has
 * no mesh for the type or the tooth already has that part. Otherwise it consults the config's
 * UseAnyWay flag or asks the user through the config, and routes the outcome to the model's
 * handler. Only a null dialog reply reloads the part here, placed with the transformation that the
 * library mesh service reports for the support part.
 */
using System;
using DentalData;
using DentalBaseDotNet;
using DentalConfig.Utils.FileUtils;
using DentalData.LibraryServices;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;

namespace DentalProcessors.Models.AbutmentMarkerMatching.Services
{
    public partial class LoadImplantPartsService : ILoadImplantPartsService
    {
        /// <summary>
        /// Supplies the transformation applied to a support part since it was loaded; both
        /// validation and the reload depend on it.
        /// </summary>
        private ILibraryMeshService _LibraryMeshService;

        public LoadImplantPartsService(ILibraryMeshService LibraryMeshService) 
            => _LibraryMeshService = LibraryMeshService;

        public ToothPart LoadImplantPart(ImplantConfig config, Scene scene, ToothPartType type)
        {
            try
            {
                return config.LoadImplantPart(scene, type);
            }
            catch (CacheInvalidException ex)
            {
                // A CacheInvalidException may carry a replacement config. The load is retried once
                // with it, and null is returned when none is given.
                return ex.ValidConfig is null ? null : ((ImplantConfig)ex.ValidConfig).LoadImplantPart(scene, type);
            }
        }

        public void ReloadImplantPartIfExpectedAndMissing(ReloadImplantPartModel model)
        {
            ThrowIfNullOrInvalid(model);

            // Nothing happens when the library has no mesh filename for this type or the tooth
            // already holds a part of this type.
            if (!DoesLibraryProvideMeshForToothPartType(model) || IsLibraryPartAlreadyLoadedToTooth(model))
            {
                return;
            }

            ImplantConfig config = model.ImplantConfig;
            IReloadImplantPartHandler handler = model.Handler;

            // With UseAnyWay set, the user is not asked at all.
            if (config.UseAnyWay)
            {
                handler.OnUseAnyway(model);
                return;
            }

            Boolean? dialogReplyOverridingUseAnywayForThisTime;

            try
            {
                dialogReplyOverridingUseAnywayForThisTime = config.AskUserToLoadSelectedUnsignedImplantLibraryOrLibraryWithUnimplementedProperties(new ToothPartTypeCollection { model.ToothPartType }, true);
            }
            catch (CacheInvalidException ex)
            {
                // A replacement config from the exception goes to the handler in a copy of the
                // model made with the record's with expression, so the caller's model keeps its
                // old config.
                if (ex.ValidConfig is not ImplantConfig validConfig)
                {
                    handler.OnNoLocallyAvailableLibrary(model);
                    return;
                }

                handler.OnCacheInvalidException(model with { ImplantConfig = validConfig });
                return;
            }

            // The reply has three cases: null reloads here, while true and false are passed on to
            // the handler.
            if (dialogReplyOverridingUseAnywayForThisTime is null)
            {
                // Let's just keep the library part rather than reset the selections.
                ReloadImplantPart(model);
            }
            else if (dialogReplyOverridingUseAnywayForThisTime.Value)
            {
                handler.OnUseAnyway(model);
            }
            else
            {
                handler.OnDoNotUse(model);
            }
        }

        private Boolean DoesLibraryProvideMeshForToothPartType(ReloadImplantPartModel model) => !String.IsNullOrEmpty(model.ImplantConfig.GetFilenameOfTheMeshUsedFor(model.ToothPartType));

        private Boolean IsLibraryPartAlreadyLoadedToTooth(ReloadImplantPartModel model) => model.Tooth.GetPartByType(model.ToothPartType) is not null;

        private void ThrowIfNullOrInvalid(ReloadImplantPartModel model)
        {
            ArgumentNullException.ThrowIfNull(model, nameof(model));
            ArgumentNullException.ThrowIfNull(model.Tooth, $"{model}.{model.Tooth}");
            ArgumentNullException.ThrowIfNull(model.ImplantConfig, $"{model}.{model.ImplantConfig}");
            ArgumentNullException.ThrowIfNull(model.SupportPart, $"{model}.{model.SupportPart}");
            ArgumentNullException.ThrowIfNull(model.Handler, $"{model}.{model.Handler}");

            // A support part with no tracked transformation fails here, before any dialog, so
            // ReloadImplantPart can rely on having one.
            Matrix4? transformation = GetTransformationAppliedToLibraryPartSinceLoaded(model.SupportPart);
            if (transformation is null) 
            { 
                throw new InvalidOperationException("The support part does not have any mesh data tracking its transformation"); 
            }
        }

        private void ReloadImplantPart(ReloadImplantPartModel model)
        {
            ToothPart supportPart = model.SupportPart;
            ToothPartType type = model.ToothPartType;

            // The new part is loaded with the support part's transformation since load. A null
            // result leaves the tooth unchanged.
            ToothPart? newLibraryPart = model.ImplantConfig.LoadImplantPart(supportPart.Scene, type, GetTransformationAppliedToLibraryPartSinceLoaded(supportPart), false);
            if (newLibraryPart is null) 
            { 
                return; 
            }

            // We expect the provided mesh (even nulls is a result) as being centred.
            newLibraryPart.MatrixToWorld = model.SupportPart.MatrixToWorld;

            Tooth tooth = model.Tooth;
            // The existing part of this type is removed before the new one is added, so the old
            // part is replaced rather than kept alongside it.
            tooth.RemovePartByType(type);
            tooth.AddPart(newLibraryPart);
        }

        private Matrix4? GetTransformationAppliedToLibraryPartSinceLoaded(ToothPart supportPart)
            => _LibraryMeshService.GetTransformationAppliedToLibraryPartSinceLoaded(supportPart);
    }
}
