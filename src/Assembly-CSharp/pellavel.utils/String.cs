/*
 * Converts between strings and bytes: one byte a char for ASCII text, two bytes a char for any
 * text, and bytes to lowercase hex. The writers fill a caller's array from pos and don't check
 * that it is big enough.
 */
using System.Text;

namespace pellavel.utils
{
	public static class String
	{
		public static bool IsAsciiString(string value)
		{
			// Null is not ASCII; an empty string is.
			if (value == null)
				return false;
			foreach (char c in value)
			{
				if (c > 127)
					return false;
			}
			return true;
		}

		public static byte[] AsciiStringToBytes(string value)
		{
			var result = new byte[value.Length];
			AsciiStringToBytes(value, result, 0);
			return result;
		}

		public static void AsciiStringToBytes(string value, byte[] data, int pos)
		{
			// Only the low byte of each char is kept, so a char above 255 loses its high byte.
			for (int i = 0; i < value.Length; ++i)
				data[pos + i] = (byte)value[i];
		}

		public static string AsciiBytesToString(byte[] data)
		{
			return AsciiBytesToString(data, 0, data.Length);
		}

		public static string AsciiBytesToString(byte[] data, int pos, int length)
		{
			var chars = new char[length];
			for (int i = 0; i < length; ++i)
				chars[i] = (char)data[pos + i];
			return new string(chars);
		}

		public static string ByteArrayToHexString(byte[] data)
		{
			var sb = new StringBuilder(data.Length * 2);
			// Two lowercase digits a byte: {0x0A, 0xFF} gives "0aff".
			foreach (byte b in data)
				sb.Append(b.ToString("x2"));
			return sb.ToString();
		}

		// two bytes a char, low byte first
		public static void StringToBytes(string value, byte[] data, int pos)
		{
			for (int i = 0; i < value.Length; ++i)
			{
				data[pos + i * 2] = (byte)value[i];
				data[pos + i * 2 + 1] = (byte)(value[i] >> 8);
			}
		}

		public static string BytesToString(byte[] data, int pos, int length)
		{
			// length counts bytes: "Hi" takes 4 of them, and an odd last byte is ignored.
			var chars = new char[length / 2];
			for (int i = 0; i < chars.Length; ++i)
				chars[i] = (char)(data[pos + i * 2] | (data[pos + i * 2 + 1] << 8));
			return new string(chars);
		}
	}
}
