/*
 * Declares four void callbacks that each receive the same ReloadImplantPartModel, so one handler
 * object can react to every case the caller signals.
 */
namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models
{
    public interface IReloadImplantPartHandler
    {
        void OnNoLocallyAvailableLibrary(ReloadImplantPartModel model);

        void OnCacheInvalidException(ReloadImplantPartModel model);

        void OnUseAnyway(ReloadImplantPartModel model);

        void OnDoNotUse(ReloadImplantPartModel model);
    }
}
