/*
 * Tests for localized UI texts and their fallbacks, for music that cross-fades between songs and
 * calls back near a song's end, and for one-shot and looping 3D sounds. Every test first calls
 * GameHost.Start and then drives the game's static services (App, Localization, MusicManager) and
 * the engine loop. The chosen language is global state, so two tests set it back to en-US when
 * they end.
 */
using System.Reflection;
using rpg;
using rpg.gameobject;
using rpg.ui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class LocalizationTests
	{
		/// <summary>
		/// Creates a Text whose text is a localization key, for AutoLocalization to replace;
		/// SetParent with false keeps the label's local transform values.
		/// </summary>
		static Text Label(Transform parent, string text)
		{
			var t = new GameObject("Label").AddComponent<Text>();
			t.transform.SetParent(parent, false);
			t.text = text;
			return t;
		}

		[Fact]
		public void Localization_UiTextsFollowTheLanguage()
		{
			GameHost.Start();
			App.SetLanguage("de-DE");
			var panel = new GameObject("Panel");
			// While the panel is inactive, AddComponent does not run AutoLocalization's Awake yet,
			// so the texts are only replaced when the panel is activated.
			panel.SetActive(false);
			var buy = Label(panel.transform, "shop_buy");
			var hero = Label(panel.transform, "hero");
			// The "@" prefix marks a text to show as it is: it is only stripped, never looked up.
			var raw = Label(panel.transform, "@Quest Hunter");
			var missing = Label(panel.transform, "no_such_text");
			panel.AddComponent<AutoLocalization>();
			panel.SetActive(true); // the window comes up: AutoLocalization.Awake
			Assert.Equal("Kaufen", buy.text);
			Assert.Equal("Held", hero.text);           // a substitution
			Assert.Equal("Quest Hunter", raw.text);    // not localized
			Assert.Equal("", missing.text);            // a missing text is blanked
			Assert.Equal("Zu wenig Münzen", Localization.GetUIText("shop_no_money"));

			// A language change takes effect at once for GetUIText and heroName, with no reload.
			App.SetLanguage("ru-RU");
			Assert.Equal("Не хватает: Монеты", Localization.GetUIText("shop_no_money"));
			Assert.Equal("Герой", Localization.heroName);
			Assert.Equal("Продать", Localization.GetUIText("shop_sell"));
			// The language is global, so it is reset here to keep this test's choice out of the
			// others.
			App.SetLanguage("en-US");
			Assert.Equal("Sell", Localization.GetUIText("shop_sell"));
		}

		[Fact]
		public void Localization_Fallbacks()
		{
			GameHost.Start();
			App.SetLanguage("ru-RU");
			Assert.Equal("The shop is closed", Localization.GetUIText("shop_closed")); // no Russian text: English
			// A missing key gives an empty string from GetUIText but gives the key itself from
			// GetUIText2.
			Assert.Equal("", Localization.GetUIText("no_such_text"));
			Assert.Equal("no_such_text", Localization.GetUIText2("no_such_text"));
			Assert.Equal("", Localization.GetSubstitution("no_such_subst"));
			App.SetLanguage("fr-FR"); // a language without texts: English
			// The short code is the part before the hyphen, so "fr-FR" gives "fr".
			Assert.Equal("fr", Localization.currentLanguageShort);
			Assert.Equal("Buy", Localization.GetUIText("shop_buy"));
			App.SetLanguage("english"); // not a language code: the default
			Assert.Equal("en-US", Localization.currentLanguage);
			App.SetLanguage("en-US");
		}

		// a player whose system language is French, which the game maps but has no texts for: the English names
		[Fact]
		public void Localization_FrenchFallsBackToTheEnglishNames()
		{
			// The editorsPart hook runs inside the start and sets French before the start reads
			// the system language; switching it back on the next line shows the value was read
			// only once.
			GameHost.Start(editorsPart: () => Application.systemLanguage = SystemLanguage.French);
			Application.systemLanguage = SystemLanguage.English; // the start has read it
			Assert.Equal("fr-FR", Localization.currentLanguage);
			Assert.Equal("Hero", Localization.heroName);
			Assert.Equal("Not enough Coins", Localization.GetUIText("shop_no_money"));
			Assert.Equal("Healing potion", rpg.gameitem.GameItemManager.CreateGameItem("item_potion_heal").title);
		}

		[Fact]
		public void Music_CrossFadesFromOneSongToTheNext()
		{
			GameHost.Start();
			var scene = new GameObject("Scene").AddComponent<ActionHelper>();
			var forest = new AudioClip { name = "forest", length = 60 };
			var battle = new AudioClip { name = "battle", length = 60 };
			scene.PlayMusic(forest);
			AudioSource first = FindPlaying(forest);
			EngineLoop.Run(15);
			Assert.InRange(first.volume, 0.4f, 0.6f); // fading in over a second
			EngineLoop.Run(20);
			Assert.Equal(1f, first.volume);

			// The new song plays on a second AudioSource while the first fades out; once faded,
			// the first is stopped and its clip cleared.
			scene.PlayMusic(battle);
			AudioSource second = FindPlaying(battle);
			EngineLoop.Run(40);
			Assert.False(first.isPlaying);
			Assert.Null(first.clip);
			Assert.True(second.isPlaying);
			Assert.Equal(1f, second.volume);

			// a song that nears its end calls the game back (Gameplay plays the next one)
			int ended = 0;
			// The callback fires one second before a clip ends, so the 2-second clip triggers it,
			// and 75 steps still count just one call.
			MusicManager.SetAtEndCallback(() => ended++, 1f);
			var last = new AudioClip { name = "short", length = 2 };
			scene.PlayMusic(last);
			EngineLoop.Run(75);
			Assert.Equal(1, ended);
			// Clearing the callback and fading out leaves no music or callback running afterwards.
			MusicManager.SetAtEndCallback(null, 0f);
			MusicManager.FadeOutPlayingMusic(0.1f);
			EngineLoop.Run(5);
		}

		/// <summary>
		/// Returns the first AudioSource playing this clip, or null when none does.
		/// </summary>
		static AudioSource FindPlaying(AudioClip clip)
		{
			foreach (var s in Object.FindObjectsOfType<AudioSource>())
				if (s.clip == clip && s.isPlaying) return s;
			return null;
		}

		[Fact]
		public void Sounds_PlayAtTheirPlaceAndEnd()
		{
			GameHost.Start();
			var clip = new AudioClip { name = "chest_open", length = 1 };
			var helper = new GameObject("Chest").AddComponent<ActionHelper>();
			helper.transform.position = new Vector3(3, 0, 4);
			helper.Play3DSound(clip);
			AudioSource played = FindPlaying(clip);
			Assert.Equal(new Vector3(3, 0, 4), played.transform.position);
			Assert.Same(Sound.soundsGroup, played.outputAudioMixerGroup);
			EngineLoop.Run(40);
			// A Unity object converts to false once it is destroyed, so this checks the one-shot
			// sound's object was removed.
			Assert.False(played); // gone once it has played

			// an object's sound that starts with it
			var torch = new GameObject("Torch");
			torch.SetActive(false);
			var source = torch.AddComponent<QHAudioSource>();
			var fire = new AudioClip { name = "fire", length = 5 };
			// These private fields are set by reflection while the torch is inactive, so they are
			// in place before the component wakes.
			typeof(QHAudioSource).GetField("_Clip", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(source, fire);
			typeof(QHAudioSource).GetField("_PlayOnAwake", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(source, true);
			typeof(QHAudioSource).GetField("_Loop", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(source, true);
			typeof(QHAudioSource).GetField("_SoundRange", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(source, Sound3DRange.Near);
			torch.SetActive(true);
			EngineLoop.Step();
			AudioSource loop = FindPlaying(fire);
			Assert.Same(torch.transform, loop.transform.parent);
			// Fading out ends with the looping source destroyed, as the check after 20 steps
			// shows.
			source.Fade(0.5f);
			EngineLoop.Run(20);
			Assert.False(loop);
		}

		[Fact]
		public void EnemySounds_PickAClipOfTheKind()
		{
			GameHost.Start();
			var wolf = new GameObject("Wolf");
			wolf.SetActive(false);
			var sounds = wolf.AddComponent<EnemySounds>();
			var bite = new AudioClip { name = "bite", length = 1 };
			var howl = new AudioClip { name = "howl", length = 3 };
			// Because of the null entry in this array, bite is the only clip GetSound returns for
			// Melee.
			sounds._Melee = new[] { null, bite };
			sounds._Idle = new[] { howl };
			wolf.SetActive(true);
			Assert.Same(wolf.transform, sounds.audioSource.transform.parent);
			Assert.Same(bite, sounds.GetSound(EnemySounds.SoundType.Melee));
			Assert.True(sounds.Play(EnemySounds.SoundType.Melee));
			// Play returns false when the enemy has no clip of the requested kind.
			Assert.False(sounds.Play(EnemySounds.SoundType.Death)); // none of that kind
			Assert.True(sounds.PlayLooped(EnemySounds.SoundType.Idle));
			Assert.True(sounds.audioSource.isPlaying);
			Assert.True(sounds.audioSource.loop);
			sounds.Stop();
			Assert.False(sounds.audioSource.isPlaying);
		}
	}
}
