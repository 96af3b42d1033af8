using System.IO;
using pellavel;
using rpg;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class StartTests
	{
		[Fact]
		public void StartTheGame()
		{
			string data = GameHost.Start(3);
			GameObject main = GameObject.Find("@main");
			Assert.True(Main.loaded);
			Assert.Equal("DontDestroyOnLoad", main.scene.name);
			Assert.Equal("en-US", App.settings.language);                  // settings, then localization in the system's language
			Assert.NotEmpty(GameParamManager.GetHeroes());                  // the data tables
			Assert.NotNull(App.heroSkills);
			Assert.NotNull(GameInput.singlePlayerInput);                    // input
			Assert.True(App.server && App.social != null);                  // server and social
			double before = GameTime.gameTime;
			EngineLoop.Run(3);
			Assert.Equal(before + 3 * EngineLoop.deltaStep, GameTime.gameTime, 4);
			EngineLoop.Quit();
			Assert.True(File.Exists(Path.Combine(data, "game_data.json")));
		}

		[Fact]
		public void PauseAndQuit_SaveTheSettings()
		{
			string data = GameHost.Start();
			App.settings.game.friendlyKick = true;
			EngineLoop.Pause(true);
			Assert.True(App.LoadCustomData<Settings>("settings").game.friendlyKick);
			App.settings.game.autoAttack = false;
			EngineLoop.Pause(false); // coming back saves nothing
			Assert.True(App.LoadCustomData<Settings>("settings").game.autoAttack);
			EngineLoop.Quit();
			Assert.False(App.LoadCustomData<Settings>("settings").game.autoAttack);

			EngineLoop.Reset(); // the next start reads them
			host.Program.StartGame(data);
			Assert.False(App.autoAttack);
			Assert.True(App.settings.game.friendlyKick);
		}
	}
}
