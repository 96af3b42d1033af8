/*
 * Renders a hero's avatar into a texture. The avatar is set up from the hero and posed by sampling
 * its animation, and the ambient colour is set. The camera then renders into a square temporary
 * render texture, whose pixels are copied into a new Texture2D. Init must come before Render, and
 * Deinit or destruction returns the temporary texture.
 */
using System;
using pellavel;
using pellavel.unity;
using UnityEngine;
using rpg.gameitem;

namespace rpg.ui
{

// ##################################################################################################################
// #                                                                                                                #
// #    Generates hero front sprite                                                                                 #
// #                                                                                                                #
// ##################################################################################################################
public class HeroRender:MonoBehaviour
{
	[SerializeField] private Camera					_Camera;
	[SerializeField] private Color					_Ambient = Color.white;
	[SerializeField] private float					_AmbientMultiplier = 1f;
	[SerializeField] private rpg.gameobject.HeroAvatar _HeroAvatar;
	[SerializeField] private Animation              _HeroAnimation;

	private RenderTexture							m_renderTexture;
	private bool									m_initialized;

	/// <summary>
	/// Calls while already initialised are ignored until Deinit.
	/// </summary>
	public void		Init(int textureSize)
	{
		if (m_initialized)
		{
			return;
		}

		m_renderTexture = RenderTexture.GetTemporary(textureSize, textureSize, 24, RenderTextureFormat.ARGB32);
		m_initialized = true;
	}

	public void		Deinit()
	{
		if (m_renderTexture)
		{
			_Camera.targetTexture = null;
			RenderTexture.ReleaseTemporary(m_renderTexture);
			m_renderTexture = null;
		}
		m_initialized = false;
	}

	private void	OnDestroy()
	{
		Deinit();
	}

	/// <summary>
	/// Returns null for a missing hero, an uninitialised renderer or an exception.
	/// </summary>
	public Texture2D	Render(Hero hero)
	{
		if (!hero || !m_initialized)
		{
			return null;
		}

		try
		{
			_HeroAvatar.gameObject.SetActive(true);
			_HeroAvatar.Setup(hero);
			// Poses the avatar before the camera captures it.
			_HeroAnimation.Sample();
			Shaders.SetAmbientColor(_Ambient * _AmbientMultiplier);

			_Camera.aspect = 1f;
			_Camera.targetTexture = m_renderTexture;
			_Camera.Render();

			bool					enableMipMaps = false;
			RenderTexture.active = m_renderTexture;

			var						renderTexture = new Texture2D(m_renderTexture.width, m_renderTexture.height, TextureFormat.ARGB32, enableMipMaps);
			renderTexture.ReadPixels(new Rect(0, 0, m_renderTexture.width, m_renderTexture.height), 0, 0);
			renderTexture.Apply(enableMipMaps, true);
			
			RenderTexture.active = null;
			_Camera.targetTexture = null;

			return renderTexture;
		}
		catch (Exception e)
		{
			LOG.Exception("HeroRender.Render:", e);
			return null;
		}
		finally
		{
			// Runs on success and on failure, so the avatar is visible only while a render is in
			// progress.
			_HeroAvatar.gameObject.SetActive(false);
		}
	}
}

} // namespace rpg.ui
