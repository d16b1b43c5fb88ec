namespace SylaNex.DSCore.FormatConversion
{
	public interface IToothShadeConverter
	{
		/// <summary>
		/// Map a tooth shade guid from the specificied shade guid to the configured ones in DSCore applications.
		/// </summary>
		/// <param name="shadeGuide">The shade guid from the input data file.</param>
		/// <returns>The configured matching shade guid or an empty string if no matching shade guid was found.</returns>
		string MapShadeGuide(string shadeGuide);

        /// <summary>
        /// ToothShadeConverter returns null for null input or when neither the configured mapping
        /// nor the 3D-Master pattern matches.
        /// </summary>
        string MapShade(string shade);

		ToothShadeMapping MapShadeForMaterial(string materialName, string shade);
	}
}
