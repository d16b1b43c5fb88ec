/*
 * Exception that carries a practice name and an imported id, each set once in the constructor; no
 * message is passed to the base exception.
 */
namespace SylaNex.DSCore.FormatConversion;

public class DSCoreImportPracticeSelectionException : DSCoreImportException
{
    public string PracticeName { get; private set; }
    public string ImportedId { get; private set; }

    public DSCoreImportPracticeSelectionException(string practiceName, string importedId) : base()
    {
        PracticeName = practiceName;
        ImportedId = importedId;
    }
}
