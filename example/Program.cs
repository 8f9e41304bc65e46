/*
 * Command-line demo that round-trips the text through the configured-key encryption and then the
 * password-based encryption, printing each token beside its decryption. It then prints the
 * password's hash and runs the legacy decrypt on a one-row table, printing any exception message
 * instead of crashing.
 */
using System;
using System.Data;
using System.IO;
using System.Text;

namespace CRMUtility
{
	class Program
	{
		static void Main(string[] args)
		{
			// Fewer than two arguments prints usage and exits.
			if (args.Length < 2)
			{
				Console.WriteLine("usage: Example TEXT PASSWORD");
				return;
			}

			string token = EncodeDecodeString.Encrypt(args[0]);
			Console.WriteLine(token + " -> " + EncodeDecodeString.Decrypt(token));

			byte[] password = Encoding.UTF8.GetBytes(args[1]);
			token = EncodeDecodeString.Encrypt(args[0], password);
			Console.WriteLine(token + " -> " + EncodeDecodeString.Decrypt(token, password));

			Console.WriteLine(EncodeDecodeString.GetHashedPassString(args[1]));

			DataSet ds = new DataSet();
			DataTable dt = ds.Tables.Add("DT");
			dt.Columns.Add("Data", typeof(byte[]));
			dt.Columns.Add("FileName", typeof(string));
			dt.Rows.Add(new byte[0], "file.txt");
			try
			{
				EncodeDecodeString.LegecyDecrypt(ds, args[1], new MemoryStream());
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}
	}
}
