/*
 * Stores an access code as a salt followed by its salted hash in one string, and checks a
 * candidate by re-hashing it with the stored salt.
 */
using ToolControlOperations;

namespace ToolControlGUI.Parameters
{
    public static class DeviceServiceAccessHelper
    {
        /// <summary>
        /// The stored string's first 44 characters are taken as the salt; everything after them is
        /// the hash.
        /// </summary>
        private static readonly int mSaltLength = 44;

        public static string GetSaltAndHash(string accessCode)
        {
            var salt = SaltedHasher.GetSalt();
            var hash = SaltedHasher.GetHash(accessCode, salt);
            return salt + hash;
        }

        public static bool Verify(string accessCodeCandidate, string accessCodeSaltAndHash)
        {
            if (string.IsNullOrWhiteSpace(accessCodeCandidate) || string.IsNullOrWhiteSpace(accessCodeSaltAndHash))
            {
                // do not accept empty hash
                return false;
            }

            var salt = accessCodeSaltAndHash.Substring(0, mSaltLength);
            var hashCheck = accessCodeSaltAndHash.Substring(mSaltLength, accessCodeSaltAndHash.Length - mSaltLength);
            // The candidate is hashed with the stored salt, so equal codes give identical hash
            // text.
            return hashCheck == SaltedHasher.GetHash(accessCodeCandidate, salt);
        }
    }
}
