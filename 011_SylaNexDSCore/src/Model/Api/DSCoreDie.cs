/*
 * Data-contract record for a die: whether it is removable, and its fit as free text.
 */
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api
{
	[DataContract]
	public class DSCoreDie
	{
        [DataMember(Name = "removable")]
        public bool Removable { get; set; }

        [DataMember(Name = "fit")]
        public string Fit { get; set; }
    }
}
