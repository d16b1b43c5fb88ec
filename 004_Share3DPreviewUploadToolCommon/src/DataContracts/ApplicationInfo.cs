using System.Runtime.Serialization;

namespace Share3DPreviewUploadTool.Common.DataContracts
{
    /// <summary>
    /// Holds information about the application
    /// </summary>
    [DataContract]
    public record ApplicationInfo
    {
        /// <summary>
        /// Gets or sets the software version.
        /// </summary>
        [DataMember(Name = "Version")]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the vendor product name.
        /// </summary>
        [DataMember(Name = "VendorProductName")]
        public string VendorProductName { get; set; }

        /// <summary>
        /// Gets or sets the vendor product version.
        /// </summary>
        [DataMember(Name = "VendorProductVersion")]
        public string VendorProductVersion { get; set; }
    }
}
