// Stand-in for the CAD host's hashing helpers (DentalConfig.HashUtil): SHA-256 as lowercase hex.
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DentalConfig
{
    public static class HashUtil
    {
        public static OpResult<string> CreateSHA256FromString(string text) =>
            OpResult.FromSuccess(Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text))));

        public static OpResult<string> CreateSHA256HashFromFileContent(string path)
        {
            try
            {
                using var stream = File.OpenRead(path);
                return OpResult.FromSuccess(Convert.ToHexStringLower(SHA256.HashData(stream)));
            }
            catch (Exception ex)
            {
                return OpResult.FromError<string>(ex);
            }
        }
    }
}
