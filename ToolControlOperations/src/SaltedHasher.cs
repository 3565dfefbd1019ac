using System;
using System.Security.Cryptography;

namespace ToolControlOperations
{
	public class SaltedHasher
	{
		/// <summary>
		/// Only GetHash uses a salt, taken as its argument; this constant is not read in the code
		/// shown.
		/// </summary>
		public const string Salt = "SALT_PLACEHOLDER";
		private const int Iterations = 10000;

		public static string GetSalt()
		{
			// 32 random bytes, returned as a 44-character Base64 string.
			var salt = new byte[32];
			using (var provider = new RNGCryptoServiceProvider())
			{
				provider.GetBytes(salt);
				return Convert.ToBase64String(salt);
			}
		}

		/// <summary>
		/// This cannot be changed once created or files encrypted with old hash will be unreadable 
		/// and existing users will not be able to login.
		/// </summary>
		public static string GetHash(string hashee, string salt)
		{
			// PBKDF2 with SHA-1 over 10000 iterations, giving 20 bytes (28 Base64 characters).
			// Changing the iteration count, the output length or the salt decoding changes every
			// stored hash.
			return
				Convert.ToBase64String(new Rfc2898DeriveBytes(hashee, Convert.FromBase64String(salt), Iterations).GetBytes(20));
		}
	}
}
