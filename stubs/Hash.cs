// Stand-in for System.Security.Policy.Hash.CreateSHA256 and Hash.SHA256:
// the .NET Framework has them, Mono's mscorlib does not.
namespace System.Security.Policy
{
    public sealed class Hash
    {
        private Hash(byte[] sha256)
        {
            SHA256 = sha256;
        }

        /// <summary>
        /// The SHA-256 hash of the data the Hash was created from
        /// </summary>
        public byte[] SHA256 { get; }

        public static Hash CreateSHA256(byte[] data)
        {
            using (var sha256 = Cryptography.SHA256.Create())
                return new Hash(sha256.ComputeHash(data));
        }
    }
}
