/*
 * Internal record identifying an RPC host by name, version and commit hash.
 */
namespace SylaNex.AIFeatures.CloudOperations.Availability;

internal record RpcHost(string RpcHostName, string RpcHostVersion, string GitCommitHash);
