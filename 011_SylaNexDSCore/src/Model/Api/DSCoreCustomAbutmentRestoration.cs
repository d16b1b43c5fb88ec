/*
 * Data-contract model for one restoration on a custom abutment, holding the abutment, crown and
 * implant for a single tooth; as a treatment info it reports the RESTORATION service and no
 * subgroups.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SylaNex.DSCore.FormatConversion;
using SylaNex.DSCore.Model.Api;

namespace SylaNex.DSCore.Model.Api
{
	[DataContract]
	public class DSCoreCustomAbutmentRestoration : IDSCoreTreatmentInfo
	{
		[DataMember(Name = "toothPosition")]
		public int ToothPosition { get; set; }

		[DataMember(Name = "abutment")]
		public DSCoreAbutment Abutment { get; set; }

		[DataMember(Name = "crown")]
		public DSCoreCrown Crown { get; set; }

		[DataMember(Name = "toothPositionFdi")]
		public int ToothPositionFdi { get; set; }

		[DataMember(Name ="implant")]
		public DSCoreAbutmentImplantV2 Implant { get; set; }

		public string GetServiceName()
		{
			return "RESTORATION";
		}

		public IReadOnlyCollection<IDSCoreTreatmentInfo> GetSubgroups()
		{
			return Array.Empty<IDSCoreTreatmentInfo>();
		}

		public List<int> GetToothNumbers()
		{
			// Only the FDI position is reported, as a one-element list; ToothPosition plays no
			// part here.
			return new List<int> { ToothPositionFdi };
		}
	}
}
