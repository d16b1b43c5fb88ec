namespace SylaNex.DSCore.Model.Api;

/// <summary>
/// Unknown behaves like FULL_ARCH: no teeth are filtered out.
/// </summary>
public enum ToothRange
{
	Unknown,
	/// <summary>
	/// Selects all free teeth without wisdom teeth within a jaw (used for unilateral mirror definitions).
	/// </summary>
	EXCLUDE_THIRD_MOLARS,

	/// <summary>
	/// Selects all free teeth without second molars and wisdom teeth within a jaw.
	/// </summary>
	EXCLUDE_SECOND_MOLARS,

	/// <summary>
	/// Selects all jaw teeth
	/// </summary>
	FULL_ARCH,

}
