using System.Collections.Generic;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalData;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.Factories
{
    // "Factory" in this context refers to being responsible for generating a collection of objects different from its input.
    public interface IProstheticSelectablesFactoryService
    {
        /// <summary>
        /// Keeps configs usable as CAD prosthetics or production prosthetics. The result is lazily
        /// evaluated.
        /// </summary>
        IEnumerable<ImplantConfig> GetProstheticConfigs(IEnumerable<ImplantConfig> configs);

        /// <summary>
        /// Builds suppliers plus a sorted flat list of all component systems.
        /// </summary>
        AllSuppliersAndComponentSystems CreateSuppliersAndComponentSystems(IEnumerable<ImplantConfig> allAvailableConfigs);
    }
}
