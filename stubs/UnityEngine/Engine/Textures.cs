// Stand-in for Unity's Texture, Texture2D, RenderTexture, Sprite and their formats (UnityEngine): pixels kept in memory, nothing drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

	public class Texture : Object
	{
		internal int m_width, m_height;

		public int width { get { return m_width; } }
		public int height { get { return m_height; } }
		public TextureWrapMode wrapMode { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		internal byte[] m_data;

		public TextureFormat format { get; private set; }

		Texture2D() : this(1, 1) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		/// <summary>
		/// mipChain is ignored, so only the top level is stored and GetRawTextureData gives width
		/// times height pixels even where Unity would also hold the smaller mip levels.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Reset(width, height, textureFormat); }

		void Reset(int w, int h, TextureFormat f)
		{
			m_width = w; m_height = h; format = f;
			m_data = new byte[w * h * BytesPerPixel(f)];
		}

		static int BytesPerPixel(TextureFormat f) { return f == TextureFormat.Alpha8 ? 1 : f == TextureFormat.RGB24 ? 3 : 4; }

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
			int bpp = BytesPerPixel(format), i = (y * m_width + x) * bpp;
			byte r = ToByte(color.r), g = ToByte(color.g), b = ToByte(color.b), a = ToByte(color.a);
			switch (format)
			{
				case TextureFormat.Alpha8: m_data[i] = a; break;
				case TextureFormat.RGB24: m_data[i] = r; m_data[i + 1] = g; m_data[i + 2] = b; break;
				case TextureFormat.ARGB32: m_data[i] = a; m_data[i + 1] = r; m_data[i + 2] = g; m_data[i + 3] = b; break;
				default: m_data[i] = r; m_data[i + 1] = g; m_data[i + 2] = b; m_data[i + 3] = a; break;
			}
		}

		static byte ToByte(float v) { return (byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f); }

		// Copies from the active render texture (a blank screen when there is none).
		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture rt = RenderTexture.active;
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, rt ? rt.GetPixel((int)source.x + x, (int)source.y + y) : Color.black);
		}

		// The texture's own bytes: writes through the array change the texture.
		public NativeArray<T> GetRawTextureData<T>() where T : struct
		{
			if (m_data is T[] raw) return new NativeArray<T>(raw);
			// For any element type other than byte, the array is a copy, so writes through it
			// don't reach the texture as they do in Unity.
			return new NativeArray<T>(MemoryMarshal.Cast<byte, T>(m_data).ToArray(), Allocator.None);
		}

		public void Apply() { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

		// Reads a PNG (8 bits a channel, not interlaced); the texture becomes RGBA32 of the image's size.
		public bool LoadImage(byte[] data)
		{
			try
			{
				if (data == null || data.Length < 8 || data[0] != 0x89 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
				int w = 0, h = 0, colorType = 0, pos = 8;
				var idat = new MemoryStream();
				while (pos + 8 <= data.Length)
				{
					int len = ReadInt(data, pos);
					string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
					if (type == "IHDR")
					{
						w = ReadInt(data, pos + 8); h = ReadInt(data, pos + 12); colorType = data[pos + 17];
						if (data[pos + 16] != 8 || data[pos + 20] != 0) return false;
					}
					else if (type == "IDAT") idat.Write(data, pos + 8, len);
					else if (type == "IEND") break;
					pos += 12 + len;
				}
				// Indexed-colour PNGs give no channel count here and so return false, as JPEG data
				// does, though Unity's LoadImage reads both.
				int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 4 ? 2 : colorType == 6 ? 4 : 0;
				if (w <= 0 || h <= 0 || channels == 0) return false;
				idat.Position = 0;
				var raw = new MemoryStream();
				using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
				byte[] src = raw.ToArray();
				int stride = w * channels;
				byte[] img = new byte[stride * h];
				for (int y = 0; y < h; y++)
				{
					int f = src[y * (stride + 1)], s = y * (stride + 1) + 1, d = y * stride;
					for (int x = 0; x < stride; x++)
					{
						int a = x >= channels ? img[d + x - channels] : 0, b = y > 0 ? img[d - stride + x] : 0, c = x >= channels && y > 0 ? img[d - stride + x - channels] : 0;
						int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
						int pred = f == 1 ? a : f == 2 ? b : f == 3 ? (a + b) / 2 : f == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
						img[d + x] = (byte)(src[s + x] + pred);
					}
				}
				Reset(w, h, TextureFormat.RGBA32);
				for (int y = 0; y < h; y++)
					for (int x = 0; x < w; x++)
					{
						int i = ((h - 1 - y) * w + x) * channels, o = (y * w + x) * 4;
						byte r = img[i], g = channels >= 3 ? img[i + 1] : r, b = channels >= 3 ? img[i + 2] : r;
						byte al = channels == 4 ? img[i + 3] : channels == 2 ? img[i + 1] : (byte)255;
						m_data[o] = r; m_data[o + 1] = g; m_data[o + 2] = b; m_data[o + 3] = al;
					}
				return true;
			}
			catch (Exception) { return false; }
		}

		static int ReadInt(byte[] d, int p) { return (d[p] << 24) | (d[p + 1] << 16) | (d[p + 2] << 8) | d[p + 3]; }
	}

	public class RenderTexture : Texture
	{
		Color[] m_pixels;

		public static RenderTexture active { get; set; }

		internal int depth { get; set; }
		internal RenderTextureFormat format { get; set; }

		RenderTexture() { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_width = width; m_height = height; this.depth = depth; this.format = format;
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			// This always makes a new texture, whereas Unity reuses released temporaries of
			// matching size and format.
			return new RenderTexture(width, height, depthBuffer, format);
		}
		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (active == temp) active = null;
			if (temp) DestroyImmediate(temp);
		}

		internal void Clear(Color color)
		{
			m_pixels = new Color[Math.Max(0, m_width * m_height)];
			for (int i = 0; i < m_pixels.Length; i++) m_pixels[i] = color;
		}

		internal Color GetPixel(int x, int y)
		{
			if (m_pixels == null || x < 0 || y < 0 || x >= m_width || y >= m_height) return new Color(0f, 0f, 0f, 0f);
			return m_pixels[y * m_width + x];
		}
	}

	public sealed class Sprite : Object
	{
		Sprite() { }

		public Texture2D texture { get; private set; }
		internal Rect rect { get; private set; }
		internal Vector2 pivot { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			if (!texture) return null;
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture.name };
		}
	}
}
