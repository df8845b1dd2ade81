/*
 * Turns a password into "aes256:" plus Base64 of the AES output, and back again. DecryptPassword
 * also accepts "plain:" values, and returns strings with no prefix unchanged.
 */
using System;
using System.Text;

namespace Fennotor.WorkPlan.WebSync.Configuration.Utils
{
	public class PasswordUtils
	{
		private const string EncryptionKey = "<encryption-key>";
		private const int EncryptionBits = 256;
		
		public static string EncryptPassword(string password)
		{
			string encrypted = Convert.ToBase64String(CryptoUtils.EncryptAES(Encoding.UTF8.GetBytes(password), EncryptionKey, EncryptionBits));
			return "aes256:" + encrypted;
		}
		
		public static string DecryptPassword(string encryptedPassword)
		{
			// The split limit of 2 keeps any later colons inside the value, so "plain:a:b" yields
			// "a:b".
			string[] parts = encryptedPassword.Split(new char[]{':'}, 2);
			if (parts.Length < 2)
				return encryptedPassword;
			
			string type = parts[0];
			string value = parts[1];
			
			switch (type)
			{
				case "plain":
					return value;
				
				case "aes256":
					return Encoding.UTF8.GetString(CryptoUtils.DecryptAES(Convert.FromBase64String(value), EncryptionKey, EncryptionBits));
			}
			
			// Any other prefix, such as "rsa:x", ends here.
			throw new Exception("Unsupported password type: " + type + ".");
		}
	}
}
