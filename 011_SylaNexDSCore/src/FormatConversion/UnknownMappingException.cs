namespace SylaNex.DSCore.FormatConversion;

/// <summary>
/// A value from the foreign system was encountered that has not yet been defined as mapping in the mapping table.
/// </summary>
public class UnknownMappingException : DSCoreImportException
{
    /// <summary>
    /// message goes to Exception.Message for technical output, while userFacingMessage is kept
    /// separately for display.
    /// </summary>
    public UnknownMappingException(string message, string userFacingMessage) : base(message)
    {
        UserFacingMessage = userFacingMessage;
    }

    /// <summary>
    /// The text that should be shown to the user.
    /// </summary>
    public string UserFacingMessage { get; private set; }
}
