/*
 * Turns strings into Base64 AES-256-CBC ciphertext and back, hashes passwords with SHA-1, and
 * DES-decrypts a blob held in a DataSet. Each string Encrypt and Decrypt overload hashes its
 * password with SHA-256 before calling AES_Encrypt or AES_Decrypt. The overloads that take a
 * password prepend random bytes, whose count GetSaltSize derives from the hashed password, and the
 * matching Decrypt strips them. The overloads that read the config key add no prefix, so each
 * Encrypt only pairs with its own Decrypt.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CRMUtility
{
    public class EncodeDecodeString
    {
        protected EncodeDecodeString()
        {
        }

		static byte[] m_DesKey = {0,0,0,0,0,0,0,0};
		static byte[] m_DesIV = {0,0,0,0,0,0,0,0};

		static string m_SoftwarePassword	= "SOFTWARE_PASSWORD_HASH_PLACEHOLDER";

		public static byte[] AES_Encrypt(byte[] bytesToBeEncrypted, byte[] passwordBytes)
		{
			byte[] encryptedBytes = null;

			// The salt bytes must be at least 8 bytes.
			byte[] saltBytes = passwordBytes;

			using (MemoryStream ms = new MemoryStream())
			{
				using (RijndaelManaged AES = new RijndaelManaged())
				{
					AES.KeySize = 256;
					AES.BlockSize = 128;

					// Key and IV come from one derivation stream: the first 32 bytes become the
					// key and the next 16 the IV. AES_Decrypt must read them in the same order.
					var key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
					AES.Key = key.GetBytes(AES.KeySize / 8);
					AES.IV = key.GetBytes(AES.BlockSize / 8);

					AES.Mode = CipherMode.CBC;

					using (var cs = new CryptoStream(ms, AES.CreateEncryptor(), CryptoStreamMode.Write))
					{
						cs.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
						// Writes the padded last block into ms before its contents are read.
						cs.FlushFinalBlock();
						cs.Close();
					}
					encryptedBytes = ms.ToArray();
				}
			}

			return encryptedBytes;
		}

		public static byte[] AES_Decrypt(byte[] bytesToBeDecrypted, byte[] passwordBytes)
		{
			byte[] decryptedBytes = null;

			// The salt bytes must be at least 8 bytes.
			byte[] saltBytes = passwordBytes;

			using (MemoryStream ms = new MemoryStream())
			{
				using (RijndaelManaged AES = new RijndaelManaged())
				{
					AES.KeySize = 256;
					AES.BlockSize = 128;

					var key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
					AES.Key = key.GetBytes(AES.KeySize / 8);
					AES.IV = key.GetBytes(AES.BlockSize / 8);
					AES.Mode = CipherMode.CBC;

					using (var cs = new CryptoStream(ms, AES.CreateDecryptor(), CryptoStreamMode.Write))
					{
						cs.Write(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
						// Closing applies the final block and strips padding. A wrong password or
						// damaged input usually throws CryptographicException here.
						cs.Close();
					}
					// ToArray still returns the contents after the CryptoStream has closed ms.
					decryptedBytes = ms.ToArray();
				}
			}

			return decryptedBytes;
		}

		public static string Encrypt(string text)
		{
			var data = Encoding.UTF8.GetBytes(text);
			var DatabaseKey = Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["AESEncryptionPassword"]);
			DatabaseKey = SHA256.Create().ComputeHash(DatabaseKey);

			return Convert.ToBase64String(AES_Encrypt(data, DatabaseKey));
		}

		public static string Encrypt(string text, byte[] passwordBytes)
		{
			var data = Encoding.UTF8.GetBytes(text);

			passwordBytes = SHA256.Create().ComputeHash(passwordBytes);

			// The prefix length depends only on the password, so Decrypt can recompute it without
			// storing it.
			var salt = GetRandomBytes(GetSaltSize(passwordBytes));
			var combine = new byte[salt.Length + data.Length];

			for (int i = 0; i < salt.Length; i++)
			{
				combine[i] = salt[i];
			}

			for (int i = 0; i < data.Length; i++)
			{
				combine[i + salt.Length] = data[i];
			}

			return Convert.ToBase64String(AES_Encrypt(combine, passwordBytes));
		}

		public static string Decrypt(string decryptedText, byte[] passwordBytes)
		{
			var data = Convert.FromBase64String(decryptedText);

			passwordBytes = SHA256.Create().ComputeHash(passwordBytes);

			byte[] b = AES_Decrypt(data, passwordBytes);

			var saltSize = GetSaltSize(passwordBytes);

			// If the plaintext is shorter than saltSize, the negative length throws
			// OverflowException.
			var encode = new byte[b.Length - saltSize];

			for (int i = saltSize; i < b.Length; i++)
			{
				encode[i - saltSize] = b[i];
			}


			return Encoding.UTF8.GetString(encode);
		}

		public static string Decrypt(string decryptedText)
		{
			// Restores '+' characters that URL decoding turns into spaces, then pads to a multiple
			// of four. For example, a length of 22 gives mod4 2 and appends "==".
			decryptedText = decryptedText.Replace(" ", "+");
			var mod4 = decryptedText.Length % 4;

			if (mod4 > 0)
			{
				decryptedText += new string('=', 4 - mod4);
			}

			var data = Convert.FromBase64String(decryptedText);

			var DatabaseKey = Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["AESEncryptionPassword"]);

			DatabaseKey = SHA256.Create().ComputeHash(DatabaseKey);

			byte[] b = AES_Decrypt(data, DatabaseKey);

			return Encoding.UTF8.GetString(b);
		}

		/// <summary>
		/// Takes two PBKDF2 bytes, writes them as decimal text, and sums the digits. For example,
		/// bytes 200 and 7 give "2007", which sums to 9. The result lies between 0 and 38.
		/// </summary>
		public static int GetSaltSize(byte[] passwordBytes)
		{
			var rfc = new Rfc2898DeriveBytes(passwordBytes, passwordBytes, 1000).GetBytes(2);
			var sb = new StringBuilder();

			foreach (var item in rfc)
			{
				sb.Append(Convert.ToInt32(item));
			}

			int num = 0;
			foreach (var item in sb.ToString())
			{
				var digit = Convert.ToInt32(item.ToString());
				num = num + digit;
			}

			return num;
		}

		public static byte[] GetRandomBytes(int length)
		{
			byte[] ba = new Byte[length];
			RandomNumberGenerator.Create().GetBytes(ba);
			return ba;
		}
		/// <summary>
		/// Returns the SHA-1 digest of the UTF-8 input as Base64.
		/// </summary>
		public static string GetHashedPassString(string InputString)
		{
			SHA1CryptoServiceProvider objSHA1 = new SHA1CryptoServiceProvider();
			byte[] bytbuffer = Encoding.UTF8.GetBytes(InputString);
			byte[] bytHash = objSHA1.ComputeHash(bytbuffer);
			objSHA1.Clear();

			return Convert.ToBase64String(bytHash);
		}

		public static string LegecyDecrypt(DataSet LDataSet, string SoftwarePassword, MemoryStream RetVal)
		{
			// The hash is checked before any data is read, so a mismatch leaves RetVal untouched.
			if (GetHashedPassString(SoftwarePassword) != m_SoftwarePassword)
			{
				throw new Exception("Invalid Software Password");
			}

			string msOriginalFileName = "";
			// Table "DT", row 0 holds the encrypted bytes in column 0 and an optional file name in
			// column 1. The name is returned, or an empty string when there is only one column.
			if (LDataSet.Tables["DT"].Columns.Count >= 2)
				msOriginalFileName = LDataSet.Tables["DT"].Rows[0][1].ToString();

			MemoryStream msEncrypted = new MemoryStream(LDataSet.Tables["DT"].Rows[0][0] as byte[]);
			byte[] binaryBuff = new byte[100];
			long lPos = 0, lFileSize = msEncrypted.Length;
			int lRead;
			// RetVal is emptied and then receives the plaintext. lCyStrm is never closed, so
			// RetVal stays open for the caller.
			RetVal.SetLength(0);
			DES lDes = new DESCryptoServiceProvider();
			CryptoStream lCyStrm = new CryptoStream(RetVal, lDes.CreateDecryptor(m_DesKey, m_DesIV), CryptoStreamMode.Write);
			// Copies the blob into the decryptor in chunks of up to 100 bytes.
			while (lPos < lFileSize)
			{
				lRead = msEncrypted.Read(binaryBuff, 0, 100);
				lCyStrm.Write(binaryBuff, 0, lRead);
				lPos += lRead;
			}
			// An empty blob skips the final block and leaves RetVal empty.
			if (lFileSize > 0)
				lCyStrm.FlushFinalBlock();
			msEncrypted.Close();

			return msOriginalFileName;
		}
	}
}
