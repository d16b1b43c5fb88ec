/*
 * Declares two operations on implant config sequences: building an AllSuppliersAndComponentSystems
 * from configs, and picking the prosthetic configs out of all available ones.
 */
using DentalData;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using System.Collections.Generic;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.Factories
{
    public interface IProstheticSelectablesFactoryService
    {
        AllSuppliersAndComponentSystems CreateSuppliersAndComponentSystems(IEnumerable<ImplantConfig> configs);

        /// <summary>
        /// Returns IEnumerable, so its output can feed CreateSuppliersAndComponentSystems directly.
        /// </summary>
        IEnumerable<ImplantConfig> GetProstheticConfigs(IEnumerable<ImplantConfig> allAvailableConfigs);
    }
}
