using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models
{
    /// <summary>
    /// A model containing variables required for reloading an implant part.
    /// </summary>
    public record ReloadImplantPartModel
    {
        /// <summary>
        /// The library used to create a supported part.
        /// </summary>
        public required ImplantConfig ImplantConfig { get; set; }

        /// <summary>
        /// Any supported part mesh to reload.
        /// </summary>
        public required ToothPart SupportPart { get; set; }

        /// <summary>
        /// The tooth to add a reloaded mesh to (the old part is removed automatically).
        /// </summary>
        public required Tooth Tooth { get; set; }

        /// <summary>
        /// The tooth part type which is being considered for reload.
        /// </summary>
        public required ToothPartType ToothPartType { get; set; }

        /// <summary>
        /// Receives at most one outcome callback per reload attempt. After a cache-invalid
        /// exception the model it gets may carry a replacement ImplantConfig.
        /// </summary>
        public required IReloadImplantPartHandler Handler { get; set; }
    }
}
