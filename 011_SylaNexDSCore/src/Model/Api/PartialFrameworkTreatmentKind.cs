namespace SylaNex.DSCore.Model.Api
{
    /// <summary>
    /// Describes stored partial framework treatment kinds, which is transferred to the dental technique
    /// </summary>
    public enum PartialFrameworkTreatmentKind
	{
        /// <summary>
        /// Unknown is the zero value, so an unset kind reads as Unknown.
        /// </summary>
        Unknown,
        /// <summary>
        /// Telescopes, also called Crowns primary or double crowns
        /// </summary>
        Telescope,
        /// <summary>
        /// Attachment
        /// </summary>
        Attachment,
        /// <summary>
        /// Clasp
        /// </summary>
        Clasp,
    }
}
