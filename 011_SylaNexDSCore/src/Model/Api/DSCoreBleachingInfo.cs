using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api;

/// <summary>
/// Represents the information needed to create a tooth position marker for Bleaching teeth.
/// </summary>
[DataContract]
public class DSCoreBleachingInfo
{
    /// <summary>
    /// Both lists are optional, and either may be null.
    /// </summary>
    [DataMember(Name = "teeth")]
    public List<int>? Teeth { get; set; }

    [DataMember(Name = "teethFdi")]
    public List<int>? TeethFdi { get; set; }
}
