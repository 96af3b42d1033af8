/*
 * Hashes the UTF-8 bytes of a string with MD5 and returns the 16-byte digest as Base64 text.
 */
using System;
using System.Text;

namespace pellavel.crypto
{
	public static class MD5
	{
		public static string Compute_Base64(string value)
		{
			using (var md5 = System.Security.Cryptography.MD5.Create())
				return Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(value)));
		}
	}
}
