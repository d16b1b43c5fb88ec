/*
 * Data contract for a thermoforming application: a "splint" flag and optional "bleaching" details,
 * each stored under its serialized member name.
 */
using System.Runtime.Serialization;
using SylaNex.DSCore.FormatConversion;

namespace SylaNex.DSCore.Model.Api;

[DataContract]
public class DSCoreThermoformingApplication
{
    [DataMember(Name = "splint")]
    public bool Splint { get; set; }
        
    [DataMember(Name = "bleaching")]
    public DSCoreBleachingInfo? Bleaching { get; set; }
}
