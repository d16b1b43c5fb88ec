/*
 * Static checks that log the reason for each failure and return false instead of throwing.
 * AreCommandLineArgumentsValid reads both of its values from Config.ApplicationSettings, so those
 * settings must be filled in before it is called. IsRequestValid runs its checks in a fixed order
 * and stops at the first one that fails, so only that failure gets logged.
 */
using System.IO;
using System.Text.RegularExpressions;
using log4net;

namespace Share3DPreviewUploadTool.Common
{
    /// <summary>
    /// Validates a <see cref="Share3DPreviewRequest"/> and the command line arguments.
    /// </summary>
    public class Share3DPreviewValidator
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(Share3DPreviewValidator));

        /// <summary>
        /// Returns true if the command line items was filled according to the expectations of
        /// this software.
        /// </summary>
        public static bool AreCommandLineArgumentsValid(string expectedTarget)
        {
            _logger.Info("Start validating command line arguments...");

            // Because `&&` short-circuits, an invalid metadata path skips the target check and its
            // log lines.
            var isValid = IsMetadataArgumentValid(Config.ApplicationSettings.Share3DPreviewRequestPath)
                          && IsTargetArgumentValid(Config.ApplicationSettings.Target, expectedTarget);

            _logger.Info($"Command line arguments are valid: {isValid}");

            return isValid;
        }

        /// <summary>
        /// Returns true if the provided preview path is valid.
        /// </summary>
        internal static bool IsPreviewPathValid(string preview)
        {
            if (string.IsNullOrEmpty(preview))
            {
                _logger.Error($"Please set the path for the 3D preview file.");

                return false;
            }

            // Both sides are lowercased, so the match ignores case. For example,
            // "C:\x\A.DENTALCADWEB" passes this step.
            if (!preview.ToLowerInvariant().EndsWith(Share3DPreviewContracts.PREVIEW_FILE_EXTENSION.ToLowerInvariant()))
            {
                _logger.Error("Shared 3d preview file has unexpected file extension.");

                return false;
            }

            // This check runs after the extension check. A relative name with the right extension,
            // such as "a.dentalCADWeb", is therefore rejected here.
            if (!Path.IsPathRooted(preview))
            {
                _logger.Error($"Shared 3d preview file is an invalid path.");

                return false;
            }

            _logger.Info($"Preview file path \"{preview}\" is valid.");

            return true;
        }

        /// <summary>
        /// Returns true if the metadata argument is valid. That is, the argument is non-null,
        /// has the expected file extension and is a rooted path.
        /// </summary>
        internal static bool IsMetadataArgumentValid(string metadata)
        {
            if (string.IsNullOrEmpty(metadata))
            {
                _logger.Error("Command line argument \"/Share3DPreviewRequestPath\" not set. Please set the path for the metadata file.");

                return false;
            }

            // Both sides are lowercased here as well, so "C:\r\x.Share3DPreviewRequest" passes
            // this step.
            if (!metadata.ToLowerInvariant().EndsWith(Share3DPreviewContracts.PREVIEW_METADATA_FILE_EXTENSION.ToLowerInvariant()))
            {
                _logger.Error("Share 3d preview metadata file has unexpected file extension.");

                return false;
            }


            // A drive-rooted path like "C:\x.share3dpreviewrequest" passes, while the bare file
            // name "x.share3dpreviewrequest" fails.
            if (!Path.IsPathRooted(metadata))
            {
                _logger.Error("Shared 3d preview metadata file is an invalid path.");

                return false;
            }

            _logger.Info($"Command line argument \"{Share3DPreviewContracts.COMMANDLINE_REQUEST_PATH}\" has valid value \"{metadata}\".");

            return true;
        }

        /// <summary>
        /// Returns true if the target argument is valid. That is, the argument is non-null and has the expeced value.
        /// </summary>
        internal static bool IsTargetArgumentValid(string target, string expectedTarget)
        {
            if (string.IsNullOrEmpty(target))
            {
                _logger.Error("Command line argument \"/Target\" not set. Please set the target.");

                return false;
            }

            // The comparison ignores case, so "TARGET" matches an expected "target". If
            // expectedTarget is null, any non-empty target fails this step.
            if (!string.Equals(expectedTarget, target, System.StringComparison.InvariantCultureIgnoreCase))
            {
                _logger.Error($"Target \"{target}\" does not match expected target \"{expectedTarget}\".");

                return false;
            }

            _logger.Info($"Command line argument \"{Share3DPreviewContracts.COMMANDLINE_TARGET}\" has valid value \"{target}\".");

            return true;
        }

        /// <summary>
        /// Returns true if the request is valid.
        /// </summary>
        public static bool IsRequestValid(Share3DPreviewRequest request)
        {
            // This runs first so that none of the later checks dereference a null request.
            if (request == null)
            {
                _logger.Error("Request is invalid: Request is null.");
                return false;
            }

            // IsPreviewPathValid has already logged the specific reason, and this line adds a
            // general one.
            if (!IsPreviewPathValid(request.Share3DPreviewPath))
            {
                _logger.Error("The path for the 3d preview is invalid.");

                return false;
            }

            // Rejecting null or empty here means Regex.IsMatch below never receives a null input,
            // which it would throw on.
            if (string.IsNullOrEmpty(request.ImportedOrderId))
            {
                _logger.Error($"Request is invalid: Request has no order defined.");

                return false;
            }

            if (string.IsNullOrEmpty(request.ProjectName))
            {
                _logger.Error($"Request is invalid: Request has no project set.");

                return false;
            }

            // The order id must be letters or digits, then exactly one separator, then letters or
            // digits again. For example, "Ab12@cd34" passes, while "ab@", "a@b@c" and "a-b@c" all
            // fail.
            if (!Regex.IsMatch(request.ImportedOrderId,
                    $"^[a-z0-9]+{Share3DPreviewContracts.InternalOrderIdSeparator}[a-z0-9]+$", RegexOptions.IgnoreCase))
            {
                _logger.Error($"Request is invalid: Request is null.");

                return false;
            }

            _logger.Info($"Request is valid.");

            return true;
        }
    }
}
