/*
 * Tests the save layer. They cover the zip data provider with an optional password, the in-memory
 * temp provider, the serializer's edge cases, App's save-and-continue flow, and the patching of
 * saves written by older game versions. Each test first calls GameHost.Start, whose returned path
 * is the data folder where App looks for saves. WriteSave and ReadEntry build and read
 * "save{index}.zip" files in that folder directly, so the tests can plant old saves and see what
 * App wrote back without going through App.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using rpg;
using rpg.game;
using rpg.gameitem;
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
			// A null byte array gives an empty zip to write into. The second argument is the
			// password, and the same one must be given when the bytes are opened again.
			var save = new DataProvider_Zip(null, "secret");
			save.Save("game/variables", json.Serialize(gv));
			save.GetSubprovider("locations").Save("forest", json.Serialize(new QuickPanel(2)));
			string file = Path.Combine(data, "save0.dat");
			// The parameterless Save packs every entry written so far into one byte array, which
			// is what goes to disk.
			File.WriteAllBytes(file, save.Save());
			// The variable name would show up in a plain ASCII reading of the file if entries were
			// stored unencrypted, so its absence is the check.
			Assert.DoesNotContain("met_king", Encoding.ASCII.GetString(File.ReadAllBytes(file))); // encrypted

			var loaded = new DataProvider_Zip(File.ReadAllBytes(file), "secret");
			// DataReader pairs a provider with a serializer, so Load<T> finds the stored string
			// and deserializes it into T.
			var reader = new DataReader<string>(loaded, json);
			var back = reader.Load<GameVariables>("game/variables");
			Assert.True(back.IsLevelOpen("level_forest"));
			Assert.True(back.GetGlobalQuestVariable_Bool("met_king"));
			// An entry saved through the "locations" subprovider is reached here by its full slash
			// path, so a subprovider's name is a prefix of the zip's entry paths.
			Assert.Equal(2, reader.Load<QuickPanel>("locations/forest").slotCount);
			// A missing entry loads as null rather than throwing.
			Assert.Null(reader.Load<GameVariables>("game/none"));

			var wrong = new DataProvider_Zip(File.ReadAllBytes(file), "guess");
			// Any exception type is accepted for the wrong password, since only the refusal
			// matters.
			Assert.ThrowsAny<System.Exception>(() => wrong.Load<string>("game/variables"));
		}

		[Fact]
		public void DataProvider_Zip_EntriesAndFolders()
		{
			GameHost.Start();
			var zip = new DataProvider_Zip(null, null);
			// The second argument maps each key to its entry name, so "a" is stored as
			// "level/a.json", as the Exist check below shows.
			var level = zip.GetSubprovider("level", p => p + ".json");
			level.Save("a", "1");
			level.Save("b", "2");
			zip.Save("top", "x");
			Assert.True(zip.Exist("level/a.json"));
			Assert.Equal("1", level.Load<string>("a")); // written, not saved yet
			// The zip provider stores strings only and throws on anything else, unlike the temp
			// provider below, which quietly drops it.
			Assert.Throws<System.NotImplementedException>(() => zip.Save("n", 5));

			var reopened = new DataProvider_Zip(zip.Save(), null);
			// After packing, the original zip and its subprovider still answer loads, so saving
			// does not leave them closed.
			Assert.Equal("x", zip.Load<string>("top")); // saving reopens the zip: readable again, also by its subproviders
			Assert.Equal("2", level.Load<string>("b"));
			reopened.Delete("top");
			Assert.False(reopened.Exist("top"));
			// DeleteFolder removes every entry under the prefix, including names built by the
			// subprovider's suffix mapping.
			reopened.DeleteFolder("level");
			Assert.False(reopened.Exist("level/a.json"));
			Assert.False(reopened.Exist("level/b.json"));
			Assert.Null(reopened.Load<string>("top"));

			// Bytes that do not form a zip open as an empty save instead of throwing.
			var broken = new DataProvider_Zip(new byte[] { 1, 2, 3 }, null); // not a zip: an empty save
			Assert.False(broken.Exist("top"));
		}

		[Fact]
		public void DataProvider_Temp_LoadAndDelete()
		{
			GameHost.Start();
			var json = new DataSerializer_Json();
			// The temp provider works over a dictionary keyed by full paths whose values are
			// already serialized strings, and it uses the given serializer to read them.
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
			// Deleting through the subprovider removes the full-path key from the shared store.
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
			// A data file that fails to parse loads as null rather than throwing.
			Assert.Null(App.LoadCustomData<App.GameData>("broken"));

			// Null serializes to an empty string, and an empty string deserializes back to null.
			Assert.Equal("", Serializer.Serialize<object>(null));
			Assert.Null(Serializer.Deserialize<GameVariables>(""));
			// Serializing as object keeps the concrete type in the output, so the untyped
			// Deserialize can rebuild an InstanceIDGenerator.
			var typed = Serializer.Deserialize(Serializer.Serialize<object>(new InstanceIDGenerator()));
			Assert.IsType<InstanceIDGenerator>(typed);

			// GetSerializedParam narrows JSON number kinds: a long to an int, a double to a float.
			// It returns false when the target type does not fit the value's kind, such as long to
			// string or double to int.
			Assert.True(Serializer.GetSerializedParam(7L, out int i) && i == 7);
			Assert.True(Serializer.GetSerializedParam(0.5, out float f) && f == 0.5f);
			Assert.False(Serializer.GetSerializedParam(7L, out string s));
			Assert.False(Serializer.GetSerializedParam(0.5, out int _));
		}

		/// <summary>
		/// The type tag that each level's Variables object carries inside the game entry.
		/// </summary>
		const string VARS = "\"$type\":\"rpg.game.Variables, Assembly-CSharp\"";
		/// <summary>
		/// A minimal game entry whose only level variables mark level_bald_skull as open.
		/// </summary>
		const string BALD_SKULL_OPEN = "{\"gameMode\":1,\"difficulty\":1,\"gameVariables\":{\"m_variables\":{\"v\":{\"level_bald_skull\":{" + VARS + ",\"v\":{\"sys_open\":true}}}}}}";

		// a save as an older game wrote it: the test's entries beside its info
		static void WriteSave(string data, int index, string version, params string[] entries)
		{
			var zip = new DataProvider_Zip(null, null);
			zip.Save("info", "{\"heroLevel\":3,\"saveTime\":\"2019-05-01T00:00:00Z\",\"gameVersion\":{\"fullVersion\":\"" + version + "\"}}");
			// The rest of the arguments are read in pairs: an entry name, then its content.
			for (int i = 0; i < entries.Length; i += 2)
				zip.Save(entries[i], entries[i + 1]);
			File.WriteAllBytes(Path.Combine(data, "save" + index + ".zip"), zip.Save());
		}

		static string ReadEntry(string data, int index, string entry)
		{
			// Opens one entry straight from the file, without App, to see what patching wrote
			// back.
			return new DataProvider_Zip(File.ReadAllBytes(Path.Combine(data, "save" + index + ".zip")), null).Load<string>(entry);
		}

		[Fact]
		public void SaveAndContinue()
		{
			GameHost.Start();
			App.StartSingle(-1, GameDifficulty.Hard, new Hero.Customisation { hair = 2, body = 1 });
			var hero = App.game.firstHero;
			Assert.True(hero.PutToBackpack(Hero.BackpackType.Backpack, GameItemManager.CreateGameItem("item_potion_heal"), 3));
			App.game.gameVariables.SetGlobalQuestVariable("met_king", "true");
			App.SaveGame();
			App.LoadMainMenu();
			// Loading the main menu ends the game, so nothing remains but the file on disk.
			Assert.Null(App.game);

			Assert.True(App.HasSave(0) && App.HasGameSave(0));
			Assert.False(App.HasSave(1));
			var info = App.GetSaveInfo(0);
			Assert.Equal(App.gameVersion, info.gameVersion);
			Assert.False(info.defaultHero);
			var saved = App.LoadHeroFromSave(0);
			Assert.Equal(hero.instanceID, saved.instanceID);
			Assert.Equal(2, saved.customisation.hair);

			App.StartSingle(0, GameDifficulty.None, null); // the menu's "continue" of a customised hero
			// A difficulty of None takes the saved difficulty, Hard here, rather than setting a
			// new one.
			Assert.Equal(GameDifficulty.Hard, App.game.difficulty);
			Assert.True(App.game.gameVariables.GetGlobalQuestVariable_Bool("met_king"));
			Assert.Equal("level_tutorial_v2", App.game.currentLocationID);
			Assert.True(App.game.hasCurrentLocationSave);
			Assert.Equal(hero.instanceID, App.game.firstHeroID);
			Assert.Equal(3, App.game.firstHero.backpack.GetAmount("item_potion_heal"));
			Assert.False(App.HasSave(1)); // the same save, no new one
			App.LoadTutorial(); // the level left and entered again reads the state written on leaving
			Assert.True(App.game.onLocation);
		}

		[Fact]
		public void OldSave_PatchedOnLoad()
		{
			string data = GameHost.Start();
			WriteSave(data, 0, "0.9.10",
				"game", BALD_SKULL_OPEN,
				"locations/level_camp.locationstate", "{\"objects\":{\"graveyard_column2\":{\"ia\":true}}}",
				"locations/level_camp.queststate", "{\"nodeStates\":{\"n1\":{\"$type\":\"rpg.questsystem.SubquestNode+SubquestNodeState, Assembly-CSharp\",\"passed\":true,\"questState\":{\"nodeStates\":{},\"currentNodes\":[\"n2\"]}}},\"currentNodes\":[]}",
				"locations/level_c2_random_dungeon01.locationstate", "{}",
				"world_map", "{\"playedRobbery\":[\"level_c2_road_encounter_first_warrior\"]}");

			// The save info already reports the raised version, so patching runs when a save is
			// first read, before StartSingle.
			Assert.Equal(new GameVersion("0.9.90"), App.GetSaveInfo(0).gameVersion); // the last patch that changed the save
			App.StartSingle(0, GameDifficulty.None, null);
			Assert.True(App.game.gameVariables.IsLevelOpen("level_c2_big_gate"));    // 0.9.80
			Assert.True(App.game.gameVariables.IsLevelOpen("level_c3_swamp_lord"));  // 0.9.90
			Assert.Contains("\"graveyard_column2\":{\"ia\":false}", App.LoadLocationState("level_camp")); // 0.9.11
			Assert.False(App.game.HasLocationSave("level_c2_random_dungeon01"));     // 0.9.86
			Assert.Equal(GameDifficulty.Easy, App.game.difficulty);

			// a level the patches open already has its variables, sys_open false: the patches set it and keep the others
			const string swampLordClosed = "{\"gameVariables\":{\"m_variables\":{\"v\":{\"level_c3_swamp_lord\":{" + VARS + ",\"v\":{\"sys_open\":false,\"sys_completed\":true}}}}}}";
			const string playedFirstWarrior = "{\"playedRobbery\":[\"level_c2_road_encounter_first_warrior\"]}";
			// Saves 1 and 2 differ only in their version. Both end with sys_open true and
			// sys_completed kept, and the newer one reports 1.0.15, so a patch above 1.0.14 also
			// sets the flag.
			WriteSave(data, 1, "0.9.10", "game", swampLordClosed, "world_map", playedFirstWarrior);
			WriteSave(data, 2, "1.0.14", "game", swampLordClosed, "world_map", playedFirstWarrior);
			Assert.Equal(new GameVersion("0.9.90"), App.GetSaveInfo(1).gameVersion);
			Assert.Equal(new GameVersion("1.0.15"), App.GetSaveInfo(2).gameVersion);
			foreach (var index in new[] { 1, 2 })
				Assert.Equal("{\"sys_open\":true,\"sys_completed\":true}", JObject.Parse(ReadEntry(data, index, "game")).SelectToken("gameVariables.m_variables.v.level_c3_swamp_lord.v").ToString(Formatting.None));
			// Inserts a closed level_c2_big_gate entry right after bald_skull's variables by
			// replacing the end of that object.
			WriteSave(data, 3, "0.9.10", "game", BALD_SKULL_OPEN.Replace("true}}", "true}},\"level_c2_big_gate\":{" + VARS + ",\"v\":{\"sys_open\":false}}"));
			// The version stops at the last patch that changed this save, not at the newest patch
			// there is.
			Assert.Equal(new GameVersion("0.9.80"), App.GetSaveInfo(3).gameVersion);
			Assert.True((bool)JObject.Parse(ReadEntry(data, 3, "game")).SelectToken("gameVariables.m_variables.v.level_c2_big_gate.v.sys_open"));
		}

		[Fact]
		public void SavePatcher_RunsPatchesNewerThanTheSave()
		{
			string data = GameHost.Start();
			const string entry = "locations/level_c3_final_interior_dungeon.queststate";
			const string brave = "{\"currentNodes\":[\"YhV0iU3QAUeWKbuO7FSs\"]}";
			WriteSave(data, 0, "1.0.10", entry, brave);
			WriteSave(data, 1, "1.0.11", entry, brave);
			WriteSave(data, 2, "0.9.9", "game", BALD_SKULL_OPEN); // 0.9.9 is older than 0.9.80
			var written = new System.DateTime(2000, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
			// An old write time on save1 lets the test show later that a save with no applicable
			// patch is not rewritten.
			File.SetLastWriteTimeUtc(Path.Combine(data, "save1.zip"), written);

			Assert.Equal(new GameVersion("1.0.11"), App.GetSaveInfo(0).gameVersion);
			// Save 0 at 1.0.10 has its node id replaced, while save 1 at 1.0.11 keeps it below, so
			// this entry's patch sits above 1.0.10 and no higher than 1.0.11.
			Assert.Contains("p62c-55btkKyW_Xw_uKU", ReadEntry(data, 0, entry)); // patched and written back
			Assert.DoesNotContain("YhV0iU3QAUeWKbuO7FSs", ReadEntry(data, 0, entry));
			Assert.Equal(new GameVersion("1.0.11"), App.GetSaveInfo(1).gameVersion);
			Assert.Equal(brave, ReadEntry(data, 1, entry));                     // no later patch changes it: not written again
			Assert.Equal(written, File.GetLastWriteTimeUtc(Path.Combine(data, "save1.zip")));
			Assert.Equal(new GameVersion("0.9.80"), App.GetSaveInfo(2).gameVersion);
			// A version below 0.9.80 gets the big_gate patch, which adds that level to the game
			// entry.
			Assert.Contains("level_c2_big_gate", ReadEntry(data, 2, "game"));
		}

		[Fact]
		public void DamagedOrMissingSave_IsRefused()
		{
			string data = GameHost.Start();
			File.WriteAllBytes(Path.Combine(data, "save0.zip"), new byte[] { 1, 2, 3 });
			WriteSave(data, 1, "1.0.15");
			var noInfo = new DataProvider_Zip(null, null);
			noInfo.Save("game", "{}");
			// Slot 1 is overwritten with a zip that has a game entry but no info entry. Slot 0 is
			// not a zip and slot 2 has no file.
			File.WriteAllBytes(Path.Combine(data, "save1.zip"), noInfo.Save());
			foreach (int i in new[] { 0, 1, 2 })
			{
				Assert.False(App.HasSave(i));
				Assert.False(App.HasGameSave(i));
				Assert.Null(App.GetSaveInfo(i));
				Assert.Null(App.LoadHeroFromSave(i));
			}

			// A new game started on a refused slot writes a fresh save there, which then reads
			// back with valid info.
			App.StartSingle(0, GameDifficulty.None, null); // a new game takes the damaged one's place
			Assert.Equal("level_tutorial_v2", App.game.currentLocationID);
			Assert.True(App.GetSaveInfo(0).heroLevel >= 1);
		}
	}
}
