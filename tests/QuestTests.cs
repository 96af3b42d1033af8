using System.Collections.Generic;
using System.Linq;
using rpg;
using rpg.game;
using rpg.gameitem;
using rpg.questsystem;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class QuestTests
	{
		const string LOCATION = "level_village";

		// starts a single game and enters the quest location as the game does
		static Game EnterVillage()
		{
			GameHost.Start();
			App.server.ConnectOffline(); // as the main menu's Single button does
			EngineLoop.Run(1);
			App.StartSingle(-1, GameDifficulty.Normal, null);
			App.LoadLevel(LOCATION);
			EngineLoop.Run(2);
			return App.game;
		}

		static List<IEvent> Record(params QHEventType[] types)
		{
			var got = new List<IEvent>();
			GameEvents.SubscribeForEvent(types, got, (me, e) => me.Add(e));
			return got;
		}

		[Fact]
		public void Quests()
		{
			var game = EnterVillage();
			Assert.NotNull(game.questSystem);
			var trigger = game.questSystem.GetNode("trigger_wood");
			Assert.True(game.questSystem.IsCurrentNode(trigger));
			int exp = game.firstHero.levelExperience;

			game.firstHero.PutToBackpack(Hero.BackpackType.Backpack, GameItemManager.CreateGameItem("item_wood"), 1);
			EngineLoop.Run(2);
			Assert.True(game.questSystem.IsCurrentNode(trigger)); // one is not enough

			game.firstHero.PutToBackpack(Hero.BackpackType.Backpack, GameItemManager.CreateGameItem("item_wood"), 1);
			EngineLoop.Run(3);
			Assert.False(game.questSystem.IsCurrentNode(trigger));
			Assert.True(trigger.passed);
			Assert.Equal(exp + 50, game.firstHero.levelExperience);
			Assert.True(game.gameVariables.GetGlobalQuestVariable_Bool("wood_found"));
		}
	}
}
