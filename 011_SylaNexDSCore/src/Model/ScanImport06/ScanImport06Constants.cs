namespace SylaNex.DSCore.Model.ScanImport06;

/// <summary>
/// The DS Core scan import (ScanImport06). Its name, nameof(ScanImport06), is the prefix of the import's translation keys.
/// </summary>
public static class ScanImport06Constants
{
    public const string ImporterId = "ScanImport06";
}
