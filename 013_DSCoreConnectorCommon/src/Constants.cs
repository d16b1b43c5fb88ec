/*
 * Holds the connector's shared string constants: the import id, the order id separator, the mutex
 * and process names, the WCF endpoint and binding names, and the file extensions. It also has one
 * helper that builds an import archive file name.
 */
using Welnodor.ThirdPartyConnector.Common.Wcf;

namespace DSCoreConnector.Common;

public class Constants
{
    public static readonly string ImportId = "ScanImport06";
    public static readonly string OrderIdSeparator = "@";

    public static readonly string ApplicationRunningMutexName =
        "welnodor.DSCoreConnector.Mutex.OldProcessCleanup";


    public static readonly string ProcessName = "DSCoreConnector";

    public static readonly string WcfEndpointBaseName = "DSCoreConnector/";

    /// <summary>
    /// The endpoint name is the base name plus "Transfer", so it becomes
    /// "DSCoreConnector/Transfer".
    /// </summary>
    public static readonly WcfServiceNamingConfiguration WcfBindingConfig = new()
    {
        EndpointName = WcfEndpointBaseName + "Transfer",
        NetTcpBindingName = "DSCoreConnectorNetTcpBinding",
        NetNamedPipeBindingName = "DSCoreConnectorNetNamedBinding"
    };

    public static readonly string CaseStateMessageFileExtension =
        ".dscoreCaseMessageInfo";

    public static readonly string DefaultImportArchiveFileExtension =
        ".zip";

    /// <summary>
    /// Appends the archive extension with no check on the id, so order id "A1" gives "A1.zip".
    /// </summary>
    public static string GetDefaultImportArchiveFileName(string orderId)
    {
        return orderId + DefaultImportArchiveFileExtension;
    }
}
