using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using Common;
using ToolControlSystem.Enums;

namespace ToolControlOperations
{
    /// <summary>
    /// Helper class for key encryption and writing encrypted files
    /// </summary>
    public class KeyManager
    {
        /// <summary>
        /// OAEP with SHA-512 on a 2048-bit key allows at most 126 plaintext bytes, which is enough
        /// for the 32-byte AES key.
        /// </summary>
        protected static readonly RSAEncryptionPadding mPaddingType = RSAEncryptionPadding.OaepSHA512;

        #region Generic Encryption routines

        public static string EncryptKey(String keyString)
        {
            // Non-ASCII characters are replaced by '?' before encryption.
            return Convert.ToBase64String(EncryptKey(UTF8Encoding.ASCII.GetBytes(keyString)));
        }
        protected static byte[] EncryptKey(byte[] keyBytes)
        {
            using (RSA key = RsaPublic())
            {
                return key.Encrypt(keyBytes, mPaddingType);
            }
        }

        protected static RSA RsaLoadFromFile(FileTypes keyFileType)
        {
            RSA key = RsaNew();
            // The public key is read from its file on every encryption call.
            string keyFilename = new FileTransfer.FileTypesLocator(keyFileType, false).FullPath;
            using (var sr = new StreamReader(keyFilename))
            {
                key.FromXmlString(sr.ReadToEnd());
                sr.Close();
            }
            return key;
        }

        protected static RSA RsaPublic()
        {
            return RsaLoadFromFile(FileTypes.DeviceKey);
        }

        protected static RSA RsaNew()
        {
            // The key size is replaced by FromXmlString with the size of the imported key.
            return new RSACng(2048); // knowing key length to let us specify rather than call with dynamic default values
        }

        protected static SymmetricAlgorithm GetSymmetric()
        {
            // AES is always symmetric (Rjindael with fixed block size).  Keysize is varible at 128,192 or 256 bit.
            // Make sure that keysize is a multiple of 8.
            return new AesCng
                       {
                           KeySize = 256,
                           BlockSize = 128,
                           Mode = CipherMode.CBC
                       };
        }

        /// <summary>
        /// Encrypts the given string using combined RSA for the symmetric secret key and AES for the data's encryption.
        /// Output file format:
        ///		32-bit:		byte length of secret RSA key
        ///		32-bit:		byte length of IV
        ///		nK-bytes:	encrypted symmetric key
        ///		nI-bytes:	(clear) initialization vector
        ///		rest-bytes:	AES encrypted plain text
        /// </summary>
        public static void SaveEncryptedFile(string theString, string outFile)
        {
            using (var sym = GetSymmetric())
            {
                //
                // We store the symmetric encryption aspects as encrypted/clear:
                //          32-bit      byte Length of encrypted key... nK
                //          32-bit      byte Length of clear IV........ nI
                //          nK  bytes   Encrypted Private Symmetric key.. (from clear sym.Key)
                //          nI  bytes   Clear IV..........................(from sym.IV)
                //
                byte[] secretKey = EncryptKey(sym.Key);
                
                byte[] nK = new byte[4];
                byte[] nV = new byte[4];
				
                int nKeyLen = secretKey.Length;
                // BitConverter uses machine byte order, which is little-endian on the platform
                // this targets.
                nK = BitConverter.GetBytes(nKeyLen);
				
                int ivLen = sym.IV.Length;
                nV = BitConverter.GetBytes(ivLen);
				
                // FileMode.Create truncates any existing file.
                using (var wrFile = new FileStream(outFile, FileMode.Create))
                {
                    wrFile.Write(nK, 0, 4);
                    wrFile.Write(nV, 0, 4);
                    wrFile.Write(secretKey, 0, nKeyLen);
                    wrFile.Write(sym.IV, 0, ivLen);
					
                    using (var encryptor = sym.CreateEncryptor())
                    using (CryptoStream wrEncrypt = new CryptoStream(wrFile, encryptor, CryptoStreamMode.Write))
                    {
                        // Just track blocksize in bytes
                        int blocksz = sym.BlockSize / 8;
                        // Copy secret text into secret text buffer.
                        byte[] secret = new byte[blocksz];
                        // Non-ASCII characters become '?', so the byte count can be lower than the
                        // character count.
                        byte[] pt = UTF8Encoding.ASCII.GetBytes(theString);
                        
                        for (int nProcessed = 0; nProcessed < pt.Length; nProcessed += blocksz)
                        {
                            // Example: for 40 characters and 16-byte blocks the writes are 16, 16
                            // and 8 bytes.
                            int thisBlockLen = Math.Min(blocksz, pt.Length - nProcessed);
                            Array.Copy(pt, nProcessed, secret, 0, thisBlockLen);

                            // Only the first thisBlockLen bytes of the buffer are written.
                            wrEncrypt.Write(secret, 0, thisBlockLen);
                        }
                        // Need to flush data, as it is buffered in the CryptoStream
                        wrEncrypt.FlushFinalBlock();
                        // Disposing the CryptoStream also closes wrFile, so the later Close makes
                        // no further change.
                        wrEncrypt.Close();
                    }
                    wrFile.Close();
                }
            }
        }
        #endregion
    }
}
