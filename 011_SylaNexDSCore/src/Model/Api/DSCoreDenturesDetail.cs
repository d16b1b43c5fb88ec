/*
 * Data-contract record of tooth positions to extract for dentures, kept as two integer lists, one
 * plain and one FDI.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SylaNex.DSCore.Model.Api;

namespace SylaNex.DSCore.Model.Api
{
	[DataContract]
	public class DSCoreDenturesDetail
	{
        [DataMember(Name = "extractPositions")]
        public List<int> ExtractPositions { get; set; }

		[DataMember(Name = "extractPositionsFdi")]
		public List<int> ExtractPositionsFdi { get; set; }
	}
}
