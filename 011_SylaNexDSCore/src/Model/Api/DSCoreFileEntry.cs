/*
 * Data-contract record of a file reference: a URI string plus a label, both deserialized as they
 * arrive.
 */
using System;
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api
{
    [DataContract]
    public class DSCoreFileEntry
    {
        [DataMember(Name = "uri")]
        public string Uri { get; set; }

        [DataMember(Name = "label")]
        public string Label { get; set; }
    }
}
