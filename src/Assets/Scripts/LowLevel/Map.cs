/*
 * Renders a top-down orthographic snapshot of the given bounds into the given texture and returns
 * that same texture. A temporary camera draws only the map-render layer with the map shader. The
 * square image is then cropped so the bounds keep their aspect ratio.
 */
using System;

namespace rpg
{
	public class MapRender 
	{
		public static UnityEngine.Texture2D Render(UnityEngine.Texture2D texture, UnityEngine.Bounds bounds)
		{
			// Same size as the target texture, so pixels copy one to one.
			var rt = UnityEngine.RenderTexture.GetTemporary(texture.width, texture.height, 24, UnityEngine.RenderTextureFormat.ARGB32);
			if (!rt) return null;

			var rend = new UnityEngine.GameObject("@MapRenderer");
			// смещаем чтобы фон точно не попал в изображение
			rend.transform.position = bounds.center + new UnityEngine.Vector3(0, 20, 0);
			rend.transform.rotation = UnityEngine.Quaternion.LookRotation(UnityEngine.Vector3.down);
			var camera = rend.AddComponent<UnityEngine.Camera>();
			camera.orthographic = true;
			camera.aspect = 1;
			// Half of the larger horizontal extent, so the square view covers the longer side of
			// the bounds.
			camera.orthographicSize = UnityEngine.Mathf.Max(bounds.extents.x, bounds.extents.z);
			camera.cullingMask = Layers.ToMask(Layers.mapRender);
			camera.nearClipPlane = 1;
			// The camera sits 20 above the bounds' center, so the far plane reaches 0.5 below
			// world y = 0.
			camera.farClipPlane = rend.transform.position.y + 0.5f; // чтобы точно не захватить на 0
			camera.clearFlags = UnityEngine.CameraClearFlags.SolidColor;
			camera.backgroundColor = GlobalParams.map.backColor;
			camera.targetTexture = rt;
			// Disabled so it draws only through the explicit call below.
			camera.enabled = false; // отрисуем вручную

			camera.RenderWithShader(GlobalParams.map.shader, null);
			// ReadPixels reads from the active render texture.
			UnityEngine.RenderTexture.active = rt;

			// обрезаем ненужные пиксели, чтобы при растяжении изображение сохранило пропорции и скейл
			float scale = bounds.size.x / bounds.size.z;
			int xOffset = 0;
			int yOffset = 0;
			// For bounds 200 by 100, scale is 2; on a 256-pixel texture yOffset =
			// floor(256·0.5·0.5) = 64, so rows 64 to 191 are copied and the rest of the texture is
			// left as it was.
			if (scale > 1)
				yOffset = UnityEngine.Mathf.FloorToInt(rt.height * 0.5f * (1f - 1f / scale));
			else
				xOffset = UnityEngine.Mathf.FloorToInt(rt.width * 0.5f * (1f - scale));
			texture.ReadPixels(new UnityEngine.Rect(
				xOffset, 
				yOffset, 
				rt.width - xOffset * 2, 
				rt.height - yOffset * 2), 
				xOffset, yOffset);
			// Uploads the copied pixels without generating mipmaps, and keeps the texture
			// readable.
			texture.Apply(false, false);

			// Cleanup undoes each setup step so the temporary texture can be released.
			UnityEngine.RenderTexture.active = null;
			camera.targetTexture = null;
			UnityEngine.RenderTexture.ReleaseTemporary(rt);
			UnityEngine.Object.Destroy(rend);

			return texture;
		}
	}
}
