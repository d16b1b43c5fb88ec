#nullable enable
namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models
{
    /// <summary>
    /// One platform size of a connection. It holds its own copy of the supplier and connection
    /// display fields and has no reference back to its ImplantConnectionModel.
    /// </summary>
    public class ImplantConnectionPlatformSizeModel
    {

        /// <summary>
        /// The parameter order differs from ImplantConnectionModel: platformSizeDisplayName comes
        /// before connectionID. Every parameter is a string, so swapped arguments still compile.
        /// </summary>
        public ImplantConnectionPlatformSizeModel(string supplierDisplayName,
                                                  string supplierLogoFileName,
                                                  string connectionDisplayName,
                                                  string connectionPreviewFileName,
                                                  string platformSizeDisplayName,
                                                  string connectionID)
        {
            this.SupplierDisplayName = supplierDisplayName;
            this.SupplierLogoFileName = supplierLogoFileName;
            this.ConnectionDisplayName = connectionDisplayName;
            this.ConnectionPreviewFileName = connectionPreviewFileName;
            this.PlatformSizeDisplayName = platformSizeDisplayName;
            this.ConnectionID = connectionID;
        }

        public string SupplierDisplayName { get; }
        public string SupplierLogoFileName { get; }
        // Note: Connection can either be name, or something else
        // For example, the interface connections have metric names which we do not know / understand
        public string ConnectionDisplayName { get; }
        public string ConnectionPreviewFileName { get; }
        public string ConnectionID { get; }
        // Note: PlatformSize can be either a name, or a size (e.g. 4.2)
        public string PlatformSizeDisplayName { get; }
    }
}
