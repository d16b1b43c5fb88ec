/*
 * Groups an implant supplier's display name and logo file name with the connections it offers;
 * ImplantConnectionSelectionModel lists these suppliers and flattens their Connections into its
 * favoritable items.
 */
#nullable enable
using System.Collections.Generic;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models
{
    public class ImplantSupplierModel
    {        
        /// <summary>
        /// The constructor overwrites this empty default.
        /// </summary>
        public IReadOnlyCollection<ImplantConnectionModel> Connections { get; } = System.Array.Empty<ImplantConnectionModel>();

        public ImplantSupplierModel(string displayName,
                                    string logoFileName,
                                    IReadOnlyCollection<ImplantConnectionModel> connections)
        {
            DisplayName = displayName;
            LogoFileName = logoFileName;
            Connections = connections;
        }

        public string DisplayName { get; }
        public string LogoFileName { get; }
    }
}
