/*
 * Declares metadata keys describing how a library attachment was loaded and placed. It also
 * declares operations that initialize that metadata, mark a part with an AttachmentBoltType, and
 * store or prune merged attachment information on a bridge part. Further operations maintain
 * sub-object tooth numbers and engine build data.
 */
namespace DentalProcessors.Models.Interface.Services;

public interface IAttachmentMetaDataService
{
    #region Metadata keys

    /// <summary>
    /// These keys are public constants, so their values are copied into each calling assembly at
    /// compile time; changing one here takes effect there only after that assembly is rebuilt.
    /// </summary>
    public const string IsAttachmentBoltTypeMetaKey = "IsAttachmentBoltType";

    public const string AttachmentLoadedByProcessorMetaKey = "AttachmentLoadedByProcessor";

    /// <summary>
    /// The X, Y and Z axis keys, together with the location, matrix, zero, center and oriented box
    /// keys below, form the group of keys suffixed OnLoad.
    /// </summary>
    public const string AttachmentAxisXOnLoadMetaKey = "AttachmentAxisXOnLoad";

    public const string AttachmentAxisYOnLoadMetaKey = "AttachmentAxisYOnLoad";

    public const string AttachmentAxisZOnLoadMetaKey = "AttachmentAxisZOnLoad";

    public const string AttachmentLocationOnLoadMetaKey = "AttachmentLocationOnLoad";

    public const string AttachmentMatrixOnLoadMetaKey = "AttachmentMatrixOnLoad";

    public const string AttachmentZeroOnLoadMetaKey = "AttachmentZeroOnLoad";

    public const string AttachmentCenterOnLoadMetaKey = "AttachmentCenterOnLoad";

    public const string AttachmentOBoxOnLoadMetaKey = "AttachmentOBoxOnLoad";

    /// <summary>
    /// File name and file signature are stored under separate keys, so either can be present
    /// without the other.
    /// </summary>
    public const string AttachmentFilenameMetaKey = "AttachmentFilename";

    public const string AttachmentFileSignatureMetaKey = "AttachmentFileSignature";

    public const string AttachmentAllowScalingMetaKey = "AttachmentAllowScaling";

    /// <summary>
    /// SubObject_Count and SubObject_ToothNumber are full literal strings, not built from
    /// SubObject, so each must be kept in step by hand.
    /// </summary>
    public const string SubObjectMetaKey = "SubObject";

    public const string SubObjectCountMetaKey = "SubObject_Count";
        
    public const string EngineBuildMetaKey = "EngineBuild";
        
    public const string EngineBuildStringMetaKey = "EngineBuildString";

    public const string SubObjectToothNumberMetaKey = "SubObject_ToothNumber";

    #endregion

    /// <summary>
    /// Two overloads identify the loading processor either by instance or by a string.
    /// </summary>
    void AttachmentInitCurrentLoadedLibraryAttachmentMetaData(ToothPart att, IIProcessor processorThatLoadedAttachment);
    void AttachmentInitCurrentLoadedLibraryAttachmentMetaData(ToothPart att, string processorThatLoadedAttachment);

    void AttachmentInitMarkAsBoltType(ToothPart att, AttachmentBoltType boltType);
    
    /// <summary>
    /// Takes both the bridge part and its splitter; the two trailing flags select whether
    /// non-merged information is included and whether it came from a subtraction.
    /// </summary>
    void StoreMergedAttachmentInformationIntoMetaData(ToothPart bridgePart, ToothPart bridgeSplitter, bool includeNonMergedInformation, bool includeNonMergedInformationWasSubtract);
    void RemoveMergedAttachmentInformationFromMetaDataThatAreTooFarAway(ToothPart toothPart);

    void UpdateSubObjectToothNumbers(ToothPart part);
    
    void StoreEngineBuildIntoSubObjectMetaData(ToothPart toothPart, string context);
}
