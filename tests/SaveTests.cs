using System.Collections.Generic;
using System.IO;
using System.Text;
using rpg;
using rpg.game;
using Xunit;

namespace Tests
{
	public class SaveTests
	{
		[Fact]
		public void SaveAndLoad_ZipInDataFolder()
		{
			string data = GameHost.Start();
			var gv = new GameVariables();
			gv.OpenLevel("level_forest");
			gv.SetGlobalQuestVariable("met_king", "true");
			var json = new DataSerializer_Json();
			var save = new DataProvider_Zip(null, "secret");
			save.Save("game/variables", json.Serialize(gv));
			save.GetSubprovider("locations").Save("forest", json.Serialize(new QuickPanel(2)));
			string file = Path.Combine(data, "save0.dat");
			File.WriteAllBytes(file, save.Save());
			Assert.DoesNotContain("met_king", Encoding.ASCII.GetString(File.ReadAllBytes(file))); // encrypted

			var loaded = new DataProvider_Zip(File.ReadAllBytes(file), "secret");
			var reader = new DataReader<string>(loaded, json);
			var back = reader.Load<GameVariables>("game/variables");
			Assert.True(back.IsLevelOpen("level_forest"));
			Assert.True(back.GetGlobalQuestVariable_Bool("met_king"));
			Assert.Equal(2, reader.Load<QuickPanel>("locations/forest").slotCount);
			Assert.Null(reader.Load<GameVariables>("game/none"));

			var wrong = new DataProvider_Zip(File.ReadAllBytes(file), "guess");
			Assert.ThrowsAny<System.Exception>(() => wrong.Load<string>("game/variables"));
		}

		[Fact]
		public void DataProvider_Zip_EntriesAndFolders()
		{
			GameHost.Start();
			var zip = new DataProvider_Zip(null, null);
			var level = zip.GetSubprovider("level", p => p + ".json");
			level.Save("a", "1");
			level.Save("b", "2");
			zip.Save("top", "x");
			Assert.True(zip.Exist("level/a.json"));
			Assert.Throws<System.NotImplementedException>(() => zip.Save("n", 5));

			var reopened = new DataProvider_Zip(zip.Save(), null);
			Assert.Equal("x", zip.Load<string>("top")); // saving reopens the zip: readable again, also by its subproviders
			Assert.Equal("2", level.Load<string>("b"));
			reopened.Delete("top");
			Assert.False(reopened.Exist("top"));
			reopened.DeleteFolder("level");
			Assert.False(reopened.Exist("level/a.json"));
			Assert.False(reopened.Exist("level/b.json"));
			Assert.Null(reopened.Load<string>("top"));

			var broken = new DataProvider_Zip(new byte[] { 1, 2, 3 }, null); // not a zip: an empty save
			Assert.False(broken.Exist("top"));
		}

		[Fact]
		public void DataProvider_Temp_LoadAndDelete()
		{
			GameHost.Start();
			var json = new DataSerializer_Json();
			var store = new Dictionary<string, string> { { "heroes/h1", json.Serialize(new QuickPanel(4)) } };
			var temp = new DataProvider_Temp(store, json);
			var heroes = temp.GetSubprovider("heroes");
			Assert.True(heroes.Exist("h1"));
			Assert.Equal(4, heroes.Load<QuickPanel>("h1").slotCount);
			Assert.Null(heroes.Load<QuickPanel>("h2"));
			temp.Save("note", "hi");
			temp.Save("number", 5); // only strings are kept
			Assert.Equal("hi", temp.Load<string>("note"));
			Assert.False(temp.Exist("number"));
			heroes.Delete("h1");
			Assert.False(temp.Exist("heroes/h1"));
		}

		[Fact]
		public void Serializer_RoundTripAndErrors()
		{
			string data = GameHost.Start();
			App.gameData.SetGameEvent("tutorial_done");
			App.ForceSaveGameData();
			Assert.True(App.LoadCustomData<App.GameData>("game_data").IsGameEventPassed("tutorial_done"));
			File.WriteAllText(Path.Combine(data, "broken.json"), "{ not json");
			Assert.Null(App.LoadCustomData<App.GameData>("broken"));

			Assert.Equal("", Serializer.Serialize<object>(null));
			Assert.Null(Serializer.Deserialize<GameVariables>(""));
			var typed = Serializer.Deserialize(Serializer.Serialize<object>(new InstanceIDGenerator()));
			Assert.IsType<InstanceIDGenerator>(typed);

			Assert.True(Serializer.GetSerializedParam(7L, out int i) && i == 7);
			Assert.True(Serializer.GetSerializedParam(0.5, out float f) && f == 0.5f);
			Assert.False(Serializer.GetSerializedParam(7L, out string s));
			Assert.False(Serializer.GetSerializedParam(0.5, out int _));
		}
	}
}
