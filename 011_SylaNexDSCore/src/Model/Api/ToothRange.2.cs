namespace SylaNex.DSCore.Model.Api
{
	/// <summary>
	/// Unknown is the zero value, so an unset range reads as Unknown rather than FULL_ARCH.
	/// </summary>
	public enum ToothRange
    {
        /// <summary>
        /// Unknown tooth range 
        /// </summary>
        Unknown,
        /// <summary>
        /// The range: tooth index 1 up to 14 or 17 up to 31
        /// ("a")
        /// </summary>
        FULL_ARCH,
        /// <summary>
        /// The range: tooth index 3 up to 14 or 17 up to 30
        /// ("r")
        /// </summary>
        EXCLUDE_THIRD_MOLARS,
        /// <summary>
        /// The range: tooth index 4 up to 14 or 17 up to 29.
        /// ("s")
        /// </summary>
        EXCLUDE_SECOND_MOLARS,
    }
}
