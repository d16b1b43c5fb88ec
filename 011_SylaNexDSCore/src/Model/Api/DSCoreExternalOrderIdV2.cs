/*
 * Data-contract record of an external order identifier as name, source and value strings mapped
 * from matching fields.
 */
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api
{
    [DataContract]
    public class DSCoreExternalOrderIdV2
	{
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "source")]
        public string Source { get; set; }

        [DataMember(Name = "value")]
        public string Value { get; set; }
    }
}
