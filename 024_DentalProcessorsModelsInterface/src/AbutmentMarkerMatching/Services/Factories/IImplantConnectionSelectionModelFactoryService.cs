/*
 * Declares a factory that turns a sequence of prosthetic implant configs into a read-only
 * collection of supplier models.
 */
using DentalData;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using System.Collections.Generic;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.Factories
{
    public interface IImplantConnectionSelectionModelFactoryService
    {
        /// <summary>
        /// The input is IEnumerable, so it may be lazy; the result cannot be changed through its
        /// type.
        /// </summary>
        IReadOnlyCollection<ImplantSupplierModel> CreateSuppliersModel(IEnumerable<ImplantConfig> prostheticConfigs);
    }
}
