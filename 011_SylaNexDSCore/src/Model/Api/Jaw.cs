namespace SylaNex.DSCore.Model.Api;

/// <summary>
/// Defines tooth selection for single-jaw and up-down jaw scenarios.
/// </summary>
public enum Jaw
{
    /// <summary>
    /// None is also the default value. ToothHelper returns no teeth for it.
    /// </summary>
    None,

    /// <summary>
    /// Upper jaw (incisor, molars).
    /// </summary>
    Upper,

    /// <summary>
    /// Lower jaw (incisor, molars).
    /// </summary>
    Lower,

    /// <summary>
    /// Upper and lower jaw (incisor, molars).
    /// </summary>
    Both
}

/// <summary>
/// Unknown applies no filter in GetToothNumbersForJaw, the same as Full.
/// </summary>
public enum JawRange
{
	Unknown,
	/// <summary>
	/// Selects jaw teeth between left canine and right canine.
	/// </summary>
	Canine_To_Canine,

	/// <summary>
	/// Selects jaw premolars.
	/// </summary>
	Premolar_To_Premolar,

	/// <summary>
	/// Selects all available jaw teets including the third molar.
	/// </summary>
	Full
}
