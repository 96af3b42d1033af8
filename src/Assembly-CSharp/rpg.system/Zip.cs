/*
 * Compresses and decompresses raw deflate data between byte arrays. Each method writes into the
 * caller's fixed buffer and reports the number of bytes used in size.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace rpg.system
{
	// deflate into a caller's buffer; false when the data doesn't fit or isn't deflated data
	public static class Zip
	{
		public static bool CompressInplace(byte[] data, byte[] buffer, out int size)
		{
			size = 0;
			try
			{
				// A fixed buffer can't grow, so output past its end throws NotSupportedException,
				// which is caught below as a failed fit.
				var output = new MemoryStream(buffer, true);
				using (var deflate = new DeflateStream(output, CompressionLevel.Fastest, true))
					deflate.Write(data, 0, data.Length);
				size = (int)output.Position;
				return true;
			}
			catch (NotSupportedException)
			{
				return false;
			}
		}

		public static bool DecompressInplace(byte[] data, byte[] buffer, out int size)
		{
			size = 0;
			try
			{
				using (var deflate = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
				{
					int read;
					while (size < buffer.Length && (read = deflate.Read(buffer, size, buffer.Length - size)) > 0)
						size += read;
					// A full buffer still fails when another byte is left: with a 4-byte buffer, 4
					// bytes of output fit but 5 don't.
					if (size == buffer.Length && deflate.ReadByte() >= 0)
						return false;
				}
				return true;
			}
			catch (InvalidDataException)
			{
				return false;
			}
		}
	}
}
