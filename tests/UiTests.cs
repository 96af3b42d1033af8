using System.IO;
using System.Reflection;
using pellavel;
using rpg;
using rpg.ui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class UiTests
	{
		// a serialized field set as the window's prefab sets it
		static T Field<T>(object window, string name, T value)
		{
			for (var t = window.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (f != null) { f.SetValue(window, value); return value; }
			}
			throw new System.ArgumentException(name);
		}

		static T Control<T>(string name) where T : Component { return new GameObject(name).AddComponent<T>(); }

		static string Restart(string data)
		{
			EngineLoop.Reset();
			host.Program.StartGame(data);
			EngineLoop.Step();
			return data;
		}

		[Fact]
		public void Options_GraphicsAreAppliedAndSaved()
		{
			string data = GameHost.Start();
			App.settings.graphics.vsynk = false;
			App.settings.graphics.antiAliasingMode = App.AntiAlliazingMode.X4;
			App.settings.graphics.fullscreen = false;
			App.ApplyGraphicsSettings();
			Assert.Equal(0, QualitySettings.vSyncCount);
			Assert.Equal(4, QualitySettings.antiAliasing);
			Assert.False(Screen.fullScreen);
			App.SaveSettings();

			Restart(data);
			Assert.False(App.settings.graphics.vsynk);
			Assert.Equal(App.AntiAlliazingMode.X4, App.settings.graphics.antiAliasingMode);
			Assert.Equal(4, QualitySettings.antiAliasing); // applied at the start
			Assert.True(App.settings.graphics.bloom);
		}

		[Fact]
		public void Options_SoundVolumesGoToTheMixer()
		{
			GameHost.Start();
			Sound.soundVolume = 0.25f;
			Sound.musicVolume = 1f;
			Assert.Equal(0.25f, Sound.soundVolume, 3);
			Assert.Equal(1f, Sound.musicVolume, 3);
			Sound.musicVolume = 0f;
			Assert.Equal(0f, Sound.musicVolume, 3);
		}

		[Fact]
		public void Options_LanguageChosenInTheWindow()
		{
			string data = GameHost.Start();
			App.SetLanguage("en-US");
			var options = new GameObject("Options").AddComponent<OptionsWindow>();
			options.UI_SetLanguage("ru-RU");
			Assert.Equal("ru-RU", Localization.currentLanguage);
			Assert.Equal("Купить", Localization.GetUIText("shop_buy"));
			EngineLoop.Step();
			Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

			Restart(data);
			Assert.Equal("ru-RU", Localization.currentLanguage);
			Assert.Equal("Продать", Localization.GetUIText("shop_sell"));
			App.SetLanguage("en-US");
		}

		[Fact]
		public void Options_ControlsBackToDefaults()
		{
			GameHost.Start();
			var options = new GameObject("Options").AddComponent<OptionsWindow>();
			var deadZone = Field(options, "_ControllerDeadZone", Control<Slider>("DeadZone"));
			GameInput.SetLowerDeadZone(0.5f);
			Assert.Equal(0.5f, GameInput.GetLowerDeadZone());
			Assert.True(GameInput.GetState().overrideDeadZone);
			GameInput.SetLowerDeadZone(2f);
			Assert.Equal(0.95f, GameInput.GetLowerDeadZone(), 3); // clamped
			options.UI_SetControlsToDefault();
			Assert.Equal(0.2f, deadZone.value, 3);
			Assert.Null(GameInput.GetState());
		}

		static Button MenuButton(Transform parent, string name)
		{
			var b = Control<Button>(name);
			b.gameObject.AddComponent<Animator>();
			b.transform.SetParent(parent, false);
			return b;
		}

		static void Call(object target, string method, params object[] args)
		{
			target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
		}

		[Fact]
		public void Pause_StopsGameTimeAndResumes()
		{
			string data = GameHost.Start();
			App.StartSingle(-1, rpg.game.GameDifficulty.Normal, null);
			EngineLoop.Run(3);

			// the HUD and its pause window as the game scene's prefab has them
			var pauseGo = new GameObject("PauseWindow");
			pauseGo.SetActive(false);
			var pause = pauseGo.AddComponent<PauseWindow>();
			var resume = MenuButton(pauseGo.transform, "Continue");
			var camp = Field(pause, "_GoCamp", MenuButton(pauseGo.transform, "Camp"));
			var tavern = Field(pause, "_GoTavern", MenuButton(pauseGo.transform, "Tavern"));
			var options = MenuButton(pauseGo.transform, "Options");
			pauseGo.SetActive(true);
			var hud = new GameObject("HUD").AddComponent<HUD>();
			Field(hud, "_PauseWindow", pause);
			Field(hud, "_HeroTabsWindow", new GameObject("HeroTabs").AddComponent<HeroTabsWindow>());
			Field(hud, "m_game", new GameObject("Gameplay").AddComponent<Gameplay>()); // what HUD.Init is given
			var players = typeof(HUD).GetField("m_players", BindingFlags.NonPublic | BindingFlags.Instance);
			players.SetValue(hud, System.Array.CreateInstance(players.FieldType.GetElementType(), 0)); // no hero panels
			Call(hud, "InitWindow", pause);                                             // as HUD.Init does

			hud.UI_OpenPauselWindow();
			Assert.True(pause.open);
			double game = GameTime.gameTime, real = GameTime.realTime;
			EngineLoop.Run(5);
			Assert.Equal(0f, Time.timeScale);
			Assert.Equal(game, GameTime.gameTime);
			Assert.True(GameTime.realTime > real);
			// a new game: the camp is not reached yet, the tavern not open; the menu runs top-down over what can be pressed
			Assert.False(camp.interactable);
			Assert.False(tavern.gameObject.activeSelf);
			Assert.Same(options, resume.navigation.selectOnDown);
			Assert.Same(resume, options.navigation.selectOnUp);
			Assert.Same(resume.gameObject, UI.selectedOrDealyedGameObject);

			File.Delete(Path.Combine(data, "settings.json"));
			hud.CloseCurrentWindow();
			Assert.False(pause.open);
			EngineLoop.Run(5);
			Assert.Equal(1f, Time.timeScale);
			Assert.True(GameTime.gameTime > game);
			Assert.True(File.Exists(Path.Combine(data, "settings.json"))); // settings saved as the pause window closes
		}
	}
}
