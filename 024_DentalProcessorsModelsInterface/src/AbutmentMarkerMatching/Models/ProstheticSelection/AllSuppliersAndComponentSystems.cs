/*
 * Bundles the complete collections of prosthetic suppliers and component systems into one object;
 * both are stored as passed to the constructor and cannot be replaced later.
 */
#nullable enable
using System.Collections.Generic;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection
{
    public class AllSuppliersAndComponentSystems
    {
        public AllSuppliersAndComponentSystems(IReadOnlyCollection<SupplierModel> suppliers,
                                               IReadOnlyCollection<ComponentSystemModel> componentSystems)
        {
            AllSuppliers = suppliers;
            AllComponentSystems = componentSystems;
        }

        public IReadOnlyCollection<SupplierModel> AllSuppliers { get; }
        public IReadOnlyCollection<ComponentSystemModel> AllComponentSystems { get; }
    }
}
