/*
 * Data-contract holder for one external file link, kept as a URI string.
 */
using System;
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api
{
    [DataContract]
    public class DSCoreExternalFileLink
    {
        [DataMember(Name = "uri")]
        public string Uri { get; set; }
    }
}
