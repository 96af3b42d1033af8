/*
 * Builds and caches a flat image of each hero's customisation. HeroCustomisationRender loads hair,
 * glasses, mask and body sprites into UI images. It renders them through its camera with a
 * replacement shader into a square temporary render texture, then copies that into a new
 * Texture2D. HeroCustomisationTextures keeps those images per hero instance ID as sprites. For
 * each batch it creates a renderer, initialises it at 1024, renders every hero, then deinitialises
 * and destroys it. Replacing or clearing an entry destroys its sprites and their textures.
 */
using System.Collections.Generic;
using System.Linq;
using pellavel;
using pellavel.unity;
using UnityEngine;
using UnityEngine.UI;
using rpg.gameitem;

namespace rpg.ui
{

// ##################################################################################################################
// #                                                                                                                #
// #    Generates customisation sprite                                                                              #
// #                                                                                                                #
// ##################################################################################################################
public class HeroCustomisationRender:MonoBehaviour
{
	[SerializeField] private Camera					_Camera;
	[SerializeField] private Image					_Hair;
	[SerializeField] private Image					_Glasses;
	[SerializeField] private Image					_Mask;
	[SerializeField] private Image					_Body;

	private RenderTexture							m_renderTexture;
	private bool									m_initialized;

	/// <summary>
	/// Calls while already initialised are ignored, so a new size only takes effect after Deinit.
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

	/// <summary>
	/// The camera target is cleared before the texture is returned to the pool, so the camera does
	/// not keep pointing at it.
	/// </summary>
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
	/// Returns null when Init was not called or rendering throws. HeroCustomisationTextures.Free
	/// later destroys the texture it returns.
	/// </summary>
	public Texture2D	Render(Hero.Customisation customisation)
	{
		if (!m_initialized)
		{
			return null;
		}

		try
		{
			LoadImage("hair", customisation.hair, _Hair);
			LoadImage("glasses", customisation.glasses, _Glasses);
			// The mask field loads resources of type "face".
			LoadImage("face", customisation.mask, _Mask);
			LoadImage("body", customisation.body, _Body);

			_Camera.aspect = 1f;
			_Camera.targetTexture = m_renderTexture;
			Shader					shader = Shader.Find("Quest Hunter/UI Alpha Add");
			_Camera.RenderWithShader(shader, null);

			bool					enableMipMaps = false;
			// ReadPixels copies from the active render texture, so it must be set first and reset
			// afterwards.
			RenderTexture.active = m_renderTexture;

			var						renderTexture = new Texture2D(m_renderTexture.width, m_renderTexture.height, TextureFormat.ARGB32, enableMipMaps);
			renderTexture.ReadPixels(new Rect(0, 0, m_renderTexture.width, m_renderTexture.height), 0, 0);
			// The second argument drops the CPU-side copy after upload, so the texture can no
			// longer be read by script.
			renderTexture.Apply(enableMipMaps, true);
			
			RenderTexture.active = null;
			_Camera.targetTexture = null;

			return renderTexture;
		}
		catch (System.Exception e)
		{
			LOG.Exception("HeroCustomisationRender.Render:", e);
			return null;
		}
	}

	/// <summary>
	/// Releases the previous sprite before loading the next. The index is 0-based while the
	/// resource suffix is 1-based, so hair index 0 loads "UI/HeroCustom/HeroCustom_hair1".
	/// </summary>
	private void	LoadImage(string type, int index, Image image)
	{
		if (!image || string.IsNullOrEmpty(type))
		{
			return;
		}

		if (image.sprite)
		{
			Resources.UnloadAsset(image.sprite);
		}
		image.sprite = ResourceHelper.Load<Sprite>("UI/HeroCustom/HeroCustom_" + type + (index + 1), false);
	}
}

// ##################################################################################################################
// #                                                                                                                #
// #    Stores and gives customisation sprites                                                                      #
// #                                                                                                                #
// ##################################################################################################################
public static class HeroCustomisationTextures
{
	/// <summary>
	/// Returns null for an empty ID or a hero that has no entry.
	/// </summary>
	public static Sprite		GetFullSprite(string heroID)
	{
		if (string.IsNullOrEmpty(heroID))
		{
			return null;
		}
		Data					data = GetData(heroID);
		return data != null ? data.full : null;
	}

	/// <summary>
	/// Frees every cached entry before rendering the given heroes, so heroes not in the array lose
	/// their sprites.
	/// </summary>
	public static void			ReinitForHeroes(Hero[] heroes)
	{
		Clear();
		SetHeroes(heroes);
	}

	public static void			AddHero(Hero hero)
	{
		if (hero)
		{
			SetHeroes(new Hero[] { hero });
		}
	}

	/// <summary>
	/// A null or empty array returns before any renderer is created. The renderer exists only for
	/// the duration of one batch.
	/// </summary>
	private static void			SetHeroes(Hero[] heroes)
	{
		if (heroes == null || heroes.Length == 0)
		{
			return;
		}
		HeroCustomisationRender	heroCustomisationRender = ObjectCreator.CreateHeroCustomisationRender();
		heroCustomisationRender.Init(1024);
		for (int i = 0; i < heroes.Length; ++i)
		{
			Hero				hero = heroes[i];
			Hero.Customisation	customisation = hero.customisation;
			Texture2D			renderResult = heroCustomisationRender.Render(customisation);
			// No portrait is rendered here, so the entry's portrait becomes null.
			Set(hero.instanceID, renderResult, null);
		}
		heroCustomisationRender.Deinit();
		ObjectHelper.Destroy(heroCustomisationRender);
		heroCustomisationRender = null;
	}

	/// <summary>
	/// An existing entry is freed and reused instead of being removed, so the list never holds two
	/// entries for one hero.
	/// </summary>
	public static void			Set(string heroID, Texture2D full, Texture2D portrait)
	{
		if (string.IsNullOrEmpty(heroID))
		{
			return;
		}
		Data					data = GetData(heroID);
		if (data != null)
		{
			Free(data);
		}
		else 
		{
			data = new Data();
			m_data.Add(data);
		}
		data.heroID = heroID;
		// The sprite covers the whole texture with a bottom-left pivot.
		data.full = full ? Sprite.Create(full, new Rect(0f, 0f, full.width, full.height), Vector2.zero) : null;
		data.portrait = portrait ? Sprite.Create(portrait, new Rect(0f, 0f, portrait.width, portrait.height), Vector2.zero) : null;
	}

	public static void			Clear()
	{
		m_data.ForEach(Free);
		m_data.Clear();
	}

	private static void			Free(Data d)
	{
		// The textures are destroyed along with the sprites, because the sprites are the only
		// owners of the rendered textures.
		if (d.full) ObjectHelper.Destroy(d.full.texture);
		if (d.portrait) ObjectHelper.Destroy(d.portrait.texture);
		ObjectHelper.Destroy(d.full);
		ObjectHelper.Destroy(d.portrait);
		d.full = null;
		d.portrait = null;
	}

	private static Data			GetData(string heroID)
	{
		return m_data.FirstOrDefault(d => d.heroID == heroID);
	}



	private class Data
	{
		public string			heroID;
		public Sprite			full;
		public Sprite			portrait;
	}



	/// <summary>
	/// Searched linearly by GetData.
	/// </summary>
	private static List<Data>	m_data = new List<Data>(4);
}

} // namespace rpg.ui
