/*
 * Data-contract record identifying an order in an external system by source, id and a readable id,
 * all plain strings.
 */
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api
{
    [DataContract]
    public class DSCoreExternalOrderId
    {
        [DataMember(Name = "source")]
        public string Source { get; set; }

        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "readableId")]
        public string ReadableId { get; set; }
    }
}
