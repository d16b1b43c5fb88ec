namespace SylaNex.DSCore.Model.Api
{
	/// <summary>
	/// Unknown is the zero value and therefore the default.
	/// </summary>
	public enum JawRange
	{
		/// <summary>
		/// Unknown
		/// </summary>
		Unknown,

		/// <summary>
		/// Complete jaw
		/// </summary>
		Full,

		/// <summary>
		/// Part between canines
		/// </summary>
		Canine_To_Canine,

		/// <summary>
		/// Part between premolars
		/// </summary>
		Premolar_To_Premolar,
	}
}
