/*
 * Describes one imported case. It holds the case id, the import directory, the paths to the case
 * archive, DICOM archive, thumbnail and project, the company and order identifiers, the imported
 * comment, the scan device and software details, and the account type.
 */
using welnodor;

namespace DSCoreConnector.Common.Model;

[GenerateXmlSerializerInclude]
public class DSCoreCaseImportInfo
{
    /// <summary>
    /// Every property starts as an empty string, so a new instance has no nulls until one is
    /// assigned.
    /// </summary>
    public string CaseId { get; set; } = string.Empty;

    public string CaseImportDirectory { get; set; } = string.Empty;

    public string CaseDataArchivePath { get; set; } = string.Empty;

    public string DicomDataArchivePath { get; set; } = string.Empty;

    public string CaseThumbnailPath { get; set; } = string.Empty;

    public string DSCoreProjectPath { get; set; } = string.Empty;

    public string CompanyId { get; set; } = string.Empty;

    public string CompanyName { get; set; } = string.Empty;

    public string OrderGuid { get; set; } = string.Empty;

    public string ImportedCommentText { get; set; } = string.Empty;

    public string ScanDevice { get; set; } = string.Empty;

    public string ScanSoftware { get; set; } = string.Empty;

    public string ScanSoftwareVersion { get; set; } = string.Empty;

    public string AccountType { get; set; } = string.Empty;
}
