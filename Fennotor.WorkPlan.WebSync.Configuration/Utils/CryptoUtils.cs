/*
 * AES-encrypts bytes under a key derived from a password and a random salt, and returns one array
 * laid out as salt, then IV, then ciphertext. DecryptAES reads that layout back, so both calls
 * need the same password and bitSize.
 */
using System.IO;
using System.Security.Cryptography;

namespace Fennotor.WorkPlan.WebSync.Configuration.Utils
{
	internal static class CryptoUtils
	{
		public static byte[] EncryptAES(byte[] data, string password, int bitSize = 256)
		{
			using (var rngCsp = new RNGCryptoServiceProvider())
			using (var aesCsp = new AesCryptoServiceProvider())
			using (var ms = new MemoryStream())
			{
				// With the default of 256 bits, the salt is 32 bytes and the derived key is 32
				// bytes, giving AES-256.
				var salt = new byte[bitSize / 8];
				rngCsp.GetBytes(salt);
				var key = CreateKey(password, bitSize, salt);

				aesCsp.GenerateIV();
				ms.Write(salt, 0, salt.Length);
				ms.Write(aesCsp.IV, 0, aesCsp.IV.Length);
				using (var cs = new CryptoStream(ms, aesCsp.CreateEncryptor(key, aesCsp.IV), CryptoStreamMode.Write))
				{
					cs.Write(data, 0, data.Length);
					cs.FlushFinalBlock();
				}

				return ms.ToArray();
			}
		}

		public static byte[] DecryptAES(byte[] data, string password, int bitSize = 256)
		{
			using (var aesCsp = new AesCryptoServiceProvider())
			using (var ms = new MemoryStream(data))
			using (var outStream = new MemoryStream())
			{
				var salt = new byte[bitSize / 8];
				ms.Read(salt, 0, salt.Length);
				var key = CreateKey(password, bitSize, salt);
				
				// The AES block size is 128 bits, so the IV read here is 16 bytes, matching what
				// GenerateIV wrote.
				var iv = new byte[aesCsp.BlockSize / 8];
				ms.Read(iv, 0, iv.Length);
				
				using (var cs = new CryptoStream(outStream, aesCsp.CreateDecryptor(key, iv), CryptoStreamMode.Write))
				{
					var buffer = new byte[aesCsp.BlockSize / 8];
					int read;
					while ((read = ms.Read(buffer, 0, buffer.Length)) != 0)
						cs.Write(buffer, 0, read);
					cs.FlushFinalBlock();
				}
				
				return outStream.ToArray();
			}
		}
		
		private static byte[] CreateKey(string password, int bitSize, byte[] salt)
		{
			// The same password, salt and iteration count always derive the same key, which lets
			// DecryptAES rebuild it from the stored salt.
			using (var derive = new Rfc2898DeriveBytes(password, salt, 300))
			return derive.GetBytes(bitSize/8);
		}
	}
}
