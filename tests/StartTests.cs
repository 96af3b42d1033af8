using System.Linq;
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
			GameHost.Start(3);
			GameObject main = GameObject.Find("@main");
			Assert.NotNull(main);
			Assert.True(Main.loaded);
			Assert.Equal(3, Time.frameCount);
			Assert.Equal("DontDestroyOnLoad", main.scene.name);
			EngineLoop.Quit();
			Assert.True(EngineLoop.quitRequested);
		}
	}
}
