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
			double before = GameTime.gameTime;
			EngineLoop.Run(3);
			Assert.Equal(before + 3 * EngineLoop.deltaStep, GameTime.gameTime, 4);
			EngineLoop.Quit();
			Assert.True(File.Exists(Path.Combine(data, "game_data.json")));
		}
	}
}
