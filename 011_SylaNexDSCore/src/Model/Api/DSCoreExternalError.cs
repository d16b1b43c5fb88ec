/*
 * Data-contract wrapper carrying an external error's content as one string.
 */
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api
{
	[DataContract]
	public class DSCoreExternalError
	{
        [DataMember(Name = "content")]
        public string Content { get; set; }
    }
}
