/*
 * Hashes the ASCII bytes of a string with SHA-1 and returns the digest as 40 lowercase hex
 * characters, with the dashes BitConverter puts between bytes removed.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ElriNex
{
	public static class Crypt
	{
		public static string sha1(string source)
		{
			ASCIIEncoding asciiEncoding = new ASCIIEncoding();
			SHA1 sha1 = new SHA1CryptoServiceProvider();
			byte[] array = sha1.ComputeHash(asciiEncoding.GetBytes(source));
			sha1.Clear();
			string text = BitConverter.ToString(array);
			return text.Replace("-", string.Empty).ToLower();
		}
	}
}
