/*
 * Data contract that holds an implant treatment's optional lab analog, serialized as "labAnalog".
 */
using System.Runtime.Serialization;
using SylaNex.DSCore.FormatConversion;
using SylaNex.DSCore.Utils;

namespace SylaNex.DSCore.Model.Api;

[DataContract]
public class DSCoreTreatmentImplant
{
    [DataMember(Name = "labAnalog")]
    public string? LabAnalog { get; set; }
}
