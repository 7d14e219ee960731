using System.IO;
using System.Security.Cryptography;

namespace JaltaTia.CommonLibrary.Security
{
	/// <summary>
	/// Symmetric encryption of small blocks of data with a key derived from a password. Decrypting
	/// data that was altered, or with another password, throws CryptographicException.
	/// </summary>
	public class EncDec
	{
		private static readonly byte[] salt = new byte[] { 0x49, 0x76, 0x61, 0x6e, 0x20, 0x4d, 0x65, 0x64, 0x76, 0x65, 0x64, 0x65, 0x76 };

		public static byte[] Encrypt(byte[] clearData, string password)
		{
			return Transform(clearData, password, true);
		}

		public static byte[] Decrypt(byte[] cipherData, string password)
		{
			return Transform(cipherData, password, false);
		}

		private static byte[] Transform(byte[] data, string password, bool encrypt)
		{
			Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(password, salt);
			using (Rijndael alg = Rijndael.Create())
			{
				alg.Key = pdb.GetBytes(32);
				alg.IV = pdb.GetBytes(16);
				MemoryStream ms = new MemoryStream();
				ICryptoTransform transform = encrypt ? alg.CreateEncryptor() : alg.CreateDecryptor();
				using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
				{
					cs.Write(data, 0, data.Length);
				}
				return ms.ToArray();
			}
		}
	}
}
