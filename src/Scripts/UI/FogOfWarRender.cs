/*
 * Builds a fog-of-war texture from the explored cells of a FogOfWarData grid. Init creates the
 * texture, an orthographic camera above the bounds looking down, and a pool of 32 marker objects.
 * SetPoint records newly visited cells and marks the texture as stale, and UpdateTexture
 * re-renders only when it is stale. A render first clears to transparent black, then places
 * markers on the centres of explored cells in batches of 32, drawing each batch over the last.
 * Finally it copies the result into the texture.
 */
using System.Collections.Generic;
using rpg.game;
using pellavel.unity;
using UnityEngine;

namespace rpg.ui
{
  public class FogOfWarRender
  {
    private List<Transform> m_zoneObjects = new List<Transform>(ZONE_OBJ_COUNT);
    private Camera m_camera;
    private Texture2D m_texture;
    private int m_curPoint;
    private Bounds m_bounds;
    private FogOfWarData m_fogOfWarData;
    private const float HEIGHT = 100f;
    private const int ZONE_OBJ_COUNT = 32;
    private bool m_initialized;
    /// <summary>
    /// Set to false whenever a new cell is added, and to true after a finished re-render.
    /// </summary>
    private bool m_texutreActual;

    public Texture texture => (Texture) this.m_texture;

    public void Init(Bounds bounds, int textureSize, FogOfWarData fogOfWarData)
    {
      // Init runs only once; later calls keep the first bounds and data.
      if (this.m_initialized)
        return;
      this.m_bounds = bounds;
      this.m_fogOfWarData = fogOfWarData;
      this.m_texture = new Texture2D(textureSize, textureSize, TextureFormat.ARGB32, false);
      // If the texture or any marker fails to be created, Init returns without setting
      // m_initialized, so the public calls stay no-ops.
      if (!(bool) (Object) this.m_texture)
        return;
      this.m_texture.wrapMode = TextureWrapMode.Clamp;
      GameObject gameObject = new GameObject("@FogOfWarRenderer");
      gameObject.transform.position = bounds.center + new Vector3(0.0f, 120f, 0.0f);
      gameObject.transform.rotation = Quaternion.LookRotation(Vector3.down);
      for (int index = 0; index < ZONE_OBJ_COUNT; ++index)
      {
        GameObject zoneInstance = Object.Instantiate<GameObject>(GlobalParams.map.fogOfWarPlayer);
        if (!(bool) (Object) zoneInstance)
          return;
        this.m_zoneObjects.Add(zoneInstance.transform);
        zoneInstance.transform.SetParent(gameObject.transform);
      }
      this.m_camera = gameObject.AddComponent<Camera>();
      this.m_camera.orthographic = true;
      this.m_camera.aspect = 1f;
      // With aspect 1, half the larger horizontal extent makes the square view cover the whole
      // bounds, which matches the square texture.
      this.m_camera.orthographicSize = Mathf.Max(bounds.extents.x, bounds.extents.z);
      this.m_camera.cullingMask = Layers.ToMask(Layers.fogOfWarRender);
      this.m_camera.nearClipPlane = 1f;
      this.m_camera.farClipPlane = 100f;
      this.m_camera.clearFlags = CameraClearFlags.Depth;
      // The camera stays disabled so it draws only when Render calls it, and its culling mask
      // limits it to the fog-of-war layer.
      this.m_camera.enabled = false;
      this.m_initialized = true;
    }

    public void UpdateTexture()
    {
      if (!this.m_initialized || this.m_texutreActual)
        return;
      this.DoUpdateTexture();
    }

    public void SetPoint(Vector3 pos)
    {
      if (!this.m_initialized)
        return;
      Position position = new Position(pos);
      // A cell that is already explored leaves the texture valid, so repeated calls from the same
      // cell cost only a lookup.
      if (this.m_fogOfWarData.CheckPosition(position))
        return;
      this.m_fogOfWarData.AddPosition(position);
      this.m_texutreActual = false;
    }

    private void DoUpdateTexture()
    {
      // Renders into a temporary target of the same size and reads it back into the Texture2D. The
      // active target and the camera target are reset before the temporary is released.
      RenderTexture temporary = RenderTexture.GetTemporary(this.m_texture.width, this.m_texture.height, 24, RenderTextureFormat.ARGB32);
      if (!(bool) (Object) temporary)
        return;
      temporary.wrapMode = TextureWrapMode.Clamp;
      this.m_camera.targetTexture = temporary;
      this.Render();
      RenderTexture.active = temporary;
      this.m_texture.ReadPixels(new Rect(0.0f, 0.0f, (float) temporary.width, (float) temporary.height), 0, 0);
      // Applies the pixels without building mipmaps and keeps the texture readable.
      this.m_texture.Apply(false, false);
      RenderTexture.active = (RenderTexture) null;
      this.m_camera.targetTexture = (RenderTexture) null;
      RenderTexture.ReleaseTemporary(temporary);
      this.m_texutreActual = true;
    }

    private void Render()
    {
      // A render with a transparent clear first wipes the old result. Clear flags then go back to
      // depth only, so each batch adds to the image instead of erasing it.
      this.m_camera.clearFlags = CameraClearFlags.Color;
      this.m_camera.backgroundColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
      this.m_camera.Render();
      this.m_camera.clearFlags = CameraClearFlags.Depth;
      this.BegingRenderPoints();
      // Walks cell centres row by row. Example: with bounds min x of -10 and a cell size of 2, the
      // column centres are -9, -7, -5 and so on, across sizeX columns.
      Position pos = new Position()
      {
        z = this.m_bounds.min.z + this.m_fogOfWarData.cellSize * 0.5f
      };
      for (int index1 = 0; index1 < this.m_fogOfWarData.sizeY; ++index1)
      {
        pos.x = this.m_bounds.min.x + this.m_fogOfWarData.cellSize * 0.5f;
        for (int index2 = 0; index2 < this.m_fogOfWarData.sizeX; ++index2)
        {
          if (this.m_fogOfWarData.CheckPosition(pos))
            this.RenderPoint(pos.asVector);
          pos.x += this.m_fogOfWarData.cellSize;
        }
        pos.z += this.m_fogOfWarData.cellSize;
      }
      this.EndRenderPoints();
    }

    private void BegingRenderPoints()
    {
      this.m_curPoint = 0;
    }

    private void EndRenderPoints()
    {
      this.RenderPoints();
    }

    private void RenderPoint(Vector3 pos)
    {
      this.SetPointPos(this.m_curPoint, pos);
      ++this.m_curPoint;
      // Once all 32 markers hold a position, the batch is rendered and the pool is reused.
      if (this.m_curPoint < this.m_zoneObjects.Count)
        return;
      this.RenderPoints();
    }

    private void RenderPoints()
    {
      // An empty batch renders nothing. Otherwise, markers past the last one used are parked
      // first, so positions left from an earlier batch are not drawn again.
      if (this.m_curPoint == 0)
        return;
      for (int curPoint = this.m_curPoint; curPoint < this.m_zoneObjects.Count; ++curPoint)
        this.HideZoneObject(this.m_zoneObjects[curPoint]);
      this.m_camera.Render();
      this.m_curPoint = 0;
    }

    private void SetPointPos(int pointIndex, Vector3 pos)
    {
      if (pointIndex < 0 || pointIndex >= this.m_zoneObjects.Count)
        return;
      // Markers are placed at a fixed height of 101, whatever the cell's own y.
      pos.y = 101f;
      this.m_zoneObjects[pointIndex].position = pos;
    }

    private void HideZoneObject(Transform zobj)
    {
      // A height of 1000 is above the camera whenever the bounds are centred below 880, which
      // keeps parked markers out of view.
      zobj.SetY(1000f);
    }
  }
}
