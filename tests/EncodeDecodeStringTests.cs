/*
 * xUnit facts for EncodeDecodeString: configured-key tokens must decrypt even after URL-style
 * mangling, password tokens differ on each call and open only with their password, byte encryption
 * round-trips, the hash matches a fixed Base64 string, and the legacy decrypt rejects a wrong
 * password by message.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using Xunit;

namespace CRMUtility
{
	public class EncodeDecodeStringTests
	{
		[Fact]
		public void ConfiguredKeyDecryptsTokenEvenAfterUrl()
		{
			// With tests/App.config's key this token holds '+' and '=' padding.
			string token = EncodeDecodeString.Encrypt("Grüße");
			Assert.Contains('+', token);
			Assert.EndsWith("=", token);

			Assert.Equal("Grüße", EncodeDecodeString.Decrypt(token));
			// Turning '+' into spaces and dropping '=' padding mimics URL form decoding, and
			// Decrypt must still recover the text.
			Assert.Equal("Grüße", EncodeDecodeString.Decrypt(token.Replace('+', ' ').TrimEnd('=')));
		}

		[Fact]
		public void PasswordSaltsEachTokenAndOnlyThatPasswordDecrypts()
		{
			byte[] password = Encoding.UTF8.GetBytes("secret");
			string token = EncodeDecodeString.Encrypt("some text", password);

			Assert.Equal("some text", EncodeDecodeString.Decrypt(token, password));
			// A repeat encryption must differ, so equal text gives unequal tokens.
			Assert.NotEqual(token, EncodeDecodeString.Encrypt("some text", password));

			string other = null;
			try
			{
				other = EncodeDecodeString.Decrypt(token, Encoding.UTF8.GetBytes("other"));
			}
			catch (Exception)
			{
			}
			Assert.NotEqual("some text", other);
		}

		[Fact]
		public void BytesComeBack()
		{
			byte[] data = { 0, 1, 2, 250, 255 };
			byte[] password = Encoding.UTF8.GetBytes("secret");

			byte[] encrypted = EncodeDecodeString.AES_Encrypt(data, password);

			Assert.NotEqual(data, encrypted);
			Assert.Equal(data, EncodeDecodeString.AES_Decrypt(encrypted, password));
		}

		[Fact]
		public void HashIsBase64Sha1()
		{
			Assert.Equal("qZk+NkcGgWq6PiVxeFDCbJzQ2J0=", EncodeDecodeString.GetHashedPassString("abc"));
		}

		[Fact]
		public void LegacyDecryptRefusesWrongSoftwarePassword()
		{
			DataSet ds = new DataSet();
			DataTable dt = ds.Tables.Add("DT");
			dt.Columns.Add("Data", typeof(byte[]));
			dt.Rows.Add(new byte[0]);

			Exception ex = Assert.Throws<Exception>(() => EncodeDecodeString.LegecyDecrypt(ds, "wrong", new MemoryStream()));
			Assert.Equal("Invalid Software Password", ex.Message);
		}
	}
}
