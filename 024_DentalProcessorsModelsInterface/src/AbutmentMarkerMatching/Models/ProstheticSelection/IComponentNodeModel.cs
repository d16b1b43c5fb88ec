/*
 * Defines a node model that exposes read-only collections of child implant configs and of
 * connection ID strings, and raises property-changed notifications so bound views can refresh.
 */
using DentalBaseDotNet;
using DentalData;
using DentalData.LibraryServices;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models.Generic;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection
{
    public interface IComponentNodeModel : System.ComponentModel.INotifyPropertyChanged
    {
        IReadOnlyCollection<ImplantConfig> ChildConfigs { get; }
        /// <summary>
        /// Plain strings in a read-only collection; this contract does not state whether they are
        /// unique.
        /// </summary>
        IReadOnlyCollection<string> ConnectionIDs { get; }
    }
}
