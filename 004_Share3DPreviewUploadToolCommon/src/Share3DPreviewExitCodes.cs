namespace Share3DPreviewUploadTool.Common
{
    /// <summary>
    /// Represents the exit codes of the upload tool.
    /// </summary>
    public enum Share3DPreviewExitCodes : int
    {
        /// <summary>
        /// Success
        /// </summary>
        Success = 0,

        /// <summary>
        /// Returned, if the data provided to the Windows service was malformed.
        /// </summary>
        InvalidDataProvided = 1,

        /// <summary>
        /// Returned, if the server encountered an expected exception while trying to communicate
        /// with the upstream server.
        /// </summary>
        WCFServiceException = 2,

        /// <summary>
        /// Returned, if the Windows service failed to connect to the server.
        /// </summary>
        CommunicationException = 3,

        /// <summary>
        /// Returned, if the the transfer timed-out to the server.
        /// </summary>
        Timeout = 4,
        
        /// <summary>
        /// Represents the connection status of the upstream server.
        /// </summary>
        UpstreamServerConnectionException = 5,

        /// <summary>
        /// Represents the connection status of the upstream server.
        /// </summary>
        UpstreamServerUnreachableException = 6,

        /// <summary>
        /// Returned, if something critical unexpectetly happened.
        /// </summary>
        UnknownError = 7,
        
        /// <summary>
        /// Represents a valid case to confirm the upload
        /// </summary>
        ConfirmUpload = 8
    }
}
