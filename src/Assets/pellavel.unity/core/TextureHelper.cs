/*
 * Sets every pixel of a texture to one color, with one SetPixel call per pixel.
 */
using UnityEngine;

namespace pellavel.unity
{
	public static class TextureHelper
	{
		public static void FillTexture(this Texture2D texture, Color color)
		{
			for (int y = 0; y < texture.height; y++)
			{
				for (int x = 0; x < texture.width; x++)
				{
					texture.SetPixel(x, y, color);
				}
			}
		}
	}
}
