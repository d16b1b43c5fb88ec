/*
 * Data-contract record of an external source identifier, given as partner, system and value
 * strings read from same-named serialized members.
 */
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api
{
    [DataContract]
    public class DSCoreExternalSourceId
    {
        [DataMember(Name = "partner")]
        public string Partner { get; set; }

        [DataMember(Name = "system")]
        public string System { get; set; }

        [DataMember(Name = "value")]
        public string Value { get; set; }
    }
}
