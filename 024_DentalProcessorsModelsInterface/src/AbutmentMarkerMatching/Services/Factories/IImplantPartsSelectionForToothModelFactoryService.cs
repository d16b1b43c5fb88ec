/*
 * Declares a factory that builds the per-tooth implant parts selection model from a tooth, a
 * connection-selection flag, all implant configs and two supplier structures.
 */
using DentalData;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using System.Collections.Generic;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.Factories
{
    public interface IImplantPartsSelectionForToothModelFactoryService
    {
        /// <summary>
        /// The last two arguments have the return types of
        /// IProstheticSelectablesFactoryService.CreateSuppliersAndComponentSystems and
        /// IImplantConnectionSelectionModelFactoryService.CreateSuppliersModel, so those results
        /// can be passed straight in.
        /// </summary>
        ImplantPartsSelectionForToothModel CreateModel(Tooth tooth,
            bool withConnectionSelection,
            IEnumerable<ImplantConfig> allImplantConfigs,
            AllSuppliersAndComponentSystems suppliersAndComponentSystems,
            IReadOnlyCollection<ImplantSupplierModel> implantConnectionSuppliers);
    }
}
