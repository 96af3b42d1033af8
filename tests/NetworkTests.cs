using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using pellavel;
using rpg;
using rpg.game;
using rpg.gameitem;
using rpg.gameobject;
using rpg.ui;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	// Online and couch co-op. The test plays the other peer through the Photon stand-in (PhotonRemote).
	public class NetworkTests
	{
		static Action<PhotonPlayer, byte, object> s_listener;

		// The game's events as the remote players receive them, unpacked as PUNServer packs them: (receiver, code, content).
		static List<(PhotonPlayer to, Coop.Events code, object data)> Listen()
		{
			var got = new List<(PhotonPlayer, Coop.Events, object)>();
			if (s_listener != null) PhotonRemote.eventReceived -= s_listener;
			s_listener = (p, code, content) =>
			{
				var bytes = (byte[])content;
				if (code == (byte)PUNServer.Events.EventArray_Compressed)
				{
					var buffer = new byte[1024 * 1024];
					rpg.system.Zip.DecompressInplace(bytes, buffer, out int size);
					bytes = buffer.Take(size).ToArray();
				}
				var buf = new ByteStreamBuffer(bytes);
				while (!buf.end)
				{
					var c = buf.ReadByte();
					if (c < (byte)PUNServer.Events.GameEvent) { got.Add((p, (Coop.Events)c, buf.ReadObject())); continue; }
					var type = (QHEventType)buf.ReadByte();
					var receiver = buf.ReadString();
					var data = c == (byte)PUNServer.Events.GameEvent ? buf.ReadObject() : QHEvents.DeserializeParameter(buf);
					got.Add((p, Coop.Events.GameEvent, new GameEvents.Event(receiver, type, data)));
				}
			};
			PhotonRemote.eventReceived += s_listener;
			return got;
		}

		// The remote player sends a Coop event as PUNServer does.
		static void Send(PhotonPlayer from, Coop.Events code, object data, ReceiverGroup to = ReceiverGroup.MasterClient)
		{
			var buf = new ByteStreamBuffer(64 * 1024);
			buf.WriteByte((byte)code);
			buf.WriteObject(data);
			PhotonRemote.RaiseEvent(from, (byte)PUNServer.Events.EventArray, buf.CloneData(), new RaiseEventOptions { Receivers = to });
		}

		// The remote player sends a game event as PUNServer does, to the master.
		static void SendGameEvent(PhotonPlayer from, QHEventType type, string receiver, object data)
		{
			PhotonRemote.RaiseEvent(from, (byte)PUNServer.Events.EventArray, Pack(b => { b.WriteByte((byte)PUNServer.Events.GameEvent); b.WriteByte((byte)type); b.WriteString(receiver); b.WriteObject(data); }), new RaiseEventOptions { Receivers = ReceiverGroup.MasterClient });
		}

		static byte[] Pack(Action<ByteStreamBuffer> write)
		{
			var buf = new ByteStreamBuffer(64 * 1024);
			write(buf);
			return buf.CloneData();
		}

		// The editor's part: the component with a child for each of its serialized UI references.
		static T Prefab<T>() where T : Component
		{
			var go = new GameObject(typeof(T).Name);
			go.SetActive(false);
			var c = go.AddComponent<T>();
			for (var t = typeof(T); t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
				{
					if (f.GetCustomAttribute<SerializeField>() == null || !typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(GameObject)) continue;
					var child = new GameObject(f.Name);
					child.transform.SetParent(go.transform);
					f.SetValue(c, f.FieldType == typeof(GameObject) ? child : (object)child.AddComponent(f.FieldType));
				}
			go.SetActive(true);
			return c;
		}

		static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
		}

		// the main menu's co-op on the LAN: its mode switch, then its Coop button
		static void ConnectLan()
		{
			var menu = UnityEngine.Object.FindObjectOfType<MainMenu>();
			menu.UI_OnCoopMode(1);
			menu.UI_OnCoop();
			EngineLoop.Run(4);
			Assert.True(App.server.connected);
		}

		// The game creates "test" with password "pw" through the create window, as the main menu hands it on, and starts it as master.
		static void CreateGame(string name = "test", string password = "pw")
		{
			ConnectLan();
			var window = Prefab<CreateCoopWindow>();
			window.createGame = (gameName, pw) => App.server.CreateGame(gameName, pw, GameDifficulty.Normal, false, 1, false,
				() => Assert.True(App.StartCoop(-1, null, GameDifficulty.Normal)));
			window.OpenWindow();
			Field<InputField>(window, "_GameName").text = name;
			Field<InputField>(window, "_Password").text = password;
			window.UI_StartGame();
			EngineLoop.Run(4);
		}

		// A second player, played by the test, joins the game and connects its hero.
		static PhotonPlayer JoinPlayer(string nick = "Bob")
		{
			var bob = PhotonRemote.AddPlayer(nick);
			EngineLoop.Run(1);
			Send(bob, Coop.Events.Connect, Serializer.Serialize(GameHelpers.CreateHero()));
			EngineLoop.Run(3);
			return bob;
		}

		// The test opens room "test" with password "pw" as another game's master would.
		static PhotonPlayer OpenRoom(string password = "pw")
		{
			var props = new Hashtable { { "C0", "steamX" }, { "gn", "test" }, { "pn", "Ann" }, { "pw", password == null ? "" : pellavel.crypto.MD5.Compute_Base64(password) }, { "gv", App.gameVersion.networkVersion } };
			return PhotonRemote.OpenRoom("steamX|room", "Ann", new RoomOptions { MaxPlayers = 4, IsVisible = true, CustomRoomProperties = props, CustomRoomPropertiesForLobby = new[] { "C0", "gn", "pn", "pw", "gv" } });
		}

		// The game joins the listed room as client and the test's master sends it the game and its hero, then the level.
		static void JoinAsClient(PhotonPlayer ann, List<(PhotonPlayer to, Coop.Events code, object data)> got)
		{
			ConnectLan();
			var game = App.server.GetGameList().Single();
			Assert.True(App.server.JoinGame(game.gameID, "pw", () => Assert.True(App.StartCoop(-1, null, GameDifficulty.None))));
			EngineLoop.Run(3);
			var hero = (string)got.Single(e => e.code == Coop.Events.Connect).data;
			Send(ann, Coop.Events.LoadGame, Pack(b => { b.WriteString(hero); b.WriteString(Serializer.Serialize(new Game(GameMode.Coop, GameDifficulty.Normal, false))); b.WriteTransformation(new Transformation()); }), ReceiverGroup.Others);
			var annHero = GameHelpers.CreateHero();
			Send(ann, Coop.Events.AddHero, Pack(b => { b.WriteString(Serializer.Serialize(annHero)); b.WriteInt(ann.ID); b.WriteInt(0); b.WriteTransformation(new Transformation()); }), ReceiverGroup.Others);
			Send(ann, Coop.Events.LoadLevel, Pack(b => { b.WriteString("level_tutorial_v2"); b.WriteString(null); b.WriteString(null); }), ReceiverGroup.Others);
			EngineLoop.Run(4);
		}

		[Fact]
		public void CreateCoopGame_AsMasterWithSecondPlayer()
		{
			GameHost.Start(3);
			var got = Listen();
			CreateGame();
			Assert.True(App.isCoop && App.server.isMaster && App.server.inGame);
			Assert.Equal("test", PhotonNetwork.room.CustomProperties["gn"]);
			Assert.Equal(pellavel.crypto.MD5.Compute_Base64("pw"), PhotonNetwork.room.CustomProperties["pw"]);
			Assert.Equal("level_tutorial_v2", SceneManager.GetActiveScene().name);

			var bob = JoinPlayer();
			Assert.Equal(2, App.coop.playerCount);
			Assert.Equal(2, App.game.heroes.Count);
			Assert.Single(App.game.localHeroes);
			Assert.Equal(new[] { "Bob", App.server.playerName }.OrderBy(n => n), App.coop.players.Select(p => p.name).OrderBy(n => n));
			var toBob = got.Where(e => e.to == bob).Select(e => e.code).ToList();
			Assert.Equal(Coop.Events.LoadGame, toBob[0]);
			Assert.Equal(2, toBob.Count(c => c == Coop.Events.AddHero)); // both heroes
			var level = new ByteStreamBuffer((byte[])got.Single(e => e.code == Coop.Events.LoadLevel).data);
			Assert.Equal(App.game.currentLocationID, level.ReadString()); // the level to load together

			LevelTests.AddLevel<Level>(); // the scene's level: once it is ready, the master is on it and tells Bob
			EngineLoop.Run(6);
			Assert.Equal(App.coop.playerID, (int)got.Single(e => e.to == bob && e.code == Coop.Events.ReadyToPlay).data);
			Assert.False(App.coop.allPlayersReady);
			Coop.IPlayer ready = null;
			App.coop.onPlayerReady += p => ready = p;
			Send(bob, Coop.Events.ReadyToPlay, bob.ID, ReceiverGroup.Others);
			EngineLoop.Run(2);
			Assert.Equal("Bob", ready.name);
			Assert.True(App.coop.allPlayersReady);
		}

		// The main menu's co-op: online, Photon's cloud isn't there and the menu goes back to single play, disconnected; on the LAN
		// Steam gives the ticket, the server connects and lists the open game.
		[Fact]
		public void CoopFromMainMenu_ConnectsWithSteamTicket()
		{
			GameHost.Start(3);
			OpenRoom();
			var menu = UnityEngine.Object.FindObjectOfType<MainMenu>();
			menu.UI_OnCoop();
			EngineLoop.Run(5);
			Assert.True(Field<Window>(menu, "_DisconnectedWindow").open);
			ConnectLan();
			Assert.True(Field<Button>(menu, "_ButtonCreateCoopGame").gameObject.activeSelf);
			var coop = menu.GetType().GetField("_Coop", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu);
			Assert.Equal(1, ((Transform)coop.GetType().GetField("_GameSlots").GetValue(coop)).childCount);
		}

		[Fact]
		public void JoinCoopGame_AsClient()
		{
			GameHost.Start(3);
			var got = Listen();
			var ann = OpenRoom();
			ConnectLan();
			var slot = Prefab<NetGameSlot>();
			var game = App.server.GetGameList().Single();
			bool clicked = false;
			slot.Init(game, () => clicked = true);
			slot.UI_OnButton();
			Assert.True(clicked);
			Assert.Equal("1/4", Field<Text>(slot, "_Players").text);
			Assert.True(Field<GameObject>(slot, "_PasswordLocked").activeSelf);
			Assert.True(slot.button.interactable);
			App.server.Disconnect(null);
			EngineLoop.Run(2);

			JoinAsClient(ann, got);
			Assert.False(App.server.isMaster);
			Assert.False(App.isMaster);
			Assert.Equal(2, PhotonNetwork.playerList.Length);
			Assert.Equal(Coop.Events.Connect, got.First(e => e.to == ann).code);
			Assert.Equal(2, App.game.heroes.Count);
			Assert.Single(App.game.localHeroes);
			Assert.Equal(2, App.coop.playerCount);
			Assert.Equal("level_tutorial_v2", App.game.currentLocationID);
			Assert.Equal("level_tutorial_v2", SceneManager.GetActiveScene().name);

			// the master's net view ids reach the client's views, once its level is ready
			LevelTests.AddLevel<Level>();
			EngineLoop.Run(6);
			Assert.Equal(App.coop.playerID, (int)got.Single(e => e.to == ann && e.code == Coop.Events.ReadyToPlay).data);
			var marker = new GameObject("marker");
			Assert.False(App.coop.AddNetView_Transform("hero", marker, 5f));
			Send(ann, Coop.Events.SetNetViewIDs, Pack(b => { b.WriteString("hero"); b.WriteInt(1005); }), ReceiverGroup.Others);
			EngineLoop.Run(2);
			Assert.True(App.coop.AddNetView_Transform("hero", marker, 5f));
			Assert.Equal(1005, marker.GetComponent<PhotonView>().viewID);
		}

		[Fact]
		public void JoinCoopGame_WrongPasswordRefused()
		{
			GameHost.Start(3);
			OpenRoom();
			ConnectLan();
			var game = App.server.GetGameList().Single();
			Assert.True(game.needPassword);
			Assert.False(App.server.CheckPassword(game.gameID, "bad"));
			Assert.True(App.server.CheckPassword(game.gameID, "pw"));
			Assert.False(App.server.JoinGame(game.gameID, "bad"));
			EngineLoop.Run(3);
			Assert.False(PhotonNetwork.inRoom);
			Assert.False(App.server.CheckPassword("nope", "pw"));
		}

		[Fact]
		public void CoopEvents_KeepHeroesAndNetObjectsInStep()
		{
			GameHost.Start(3);
			var got = Listen();
			CreateGame();
			var bob = JoinPlayer();
			got.Clear();

			// a net view the master creates (the map's hero marker) reaches the other player with its id
			var marker = new GameObject("marker");
			Assert.True(App.coop.AddNetView_Transform("hero", marker, 5f));
			EngineLoop.Run(2);
			var ids = new ByteStreamBuffer((byte[])got.Single(e => e.code == Coop.Events.SetNetViewIDs).data);
			Assert.Equal("hero", ids.ReadString());
			Assert.Equal(marker.GetComponent<PhotonView>().viewID, ids.ReadInt());

			// a net object created here is created, told and destroyed at the other player's
			var effect = ObjectCreator.CreateEffect_HeroSkill(rpg.gameitem.Hero.SkillType.Freeze, marker.transform);
			effect.GetComponent<NetObject>().SendNetMessage("setParent", "nobody");
			EngineLoop.Run(2);
			var create = new ByteStreamBuffer((byte[])got.Single(e => e.code == Coop.Events.CreateGameObject).data);
			Assert.Equal("Effects/HeroSkill_Freeze", create.ReadString());
			var id = create.ReadInt();
			Assert.Equal(id, new ByteStreamBuffer((byte[])got.Single(e => e.code == Coop.Events.GameObjectMessage).data).ReadInt());
			EngineLoop.Run(40); // the effect ends
			Assert.Equal(id, (int)got.Single(e => e.code == Coop.Events.DestroyGameObject).data);

			// and one the other player creates appears here, then goes
			Send(bob, Coop.Events.CreateGameObject, Pack(b => { b.WriteString("Effects/HeroSkill_Freeze"); b.WriteInt(5); b.WritePosition(new Position(new Vector3(1, 2, 3))); b.WriteRotation(new Rotation(Quaternion.identity)); }), ReceiverGroup.Others);
			EngineLoop.Run(2);
			var fromNet = UnityEngine.Object.FindObjectsOfType<NetObject>().Single();
			Assert.Equal(new Vector3(1, 2, 3), fromNet.transform.position);
			Send(bob, Coop.Events.DestroyGameObject, 5, ReceiverGroup.Others);
			EngineLoop.Run(2);
			Assert.False(fromNet);

			// the other player's state reaches its player
			Send(bob, Coop.Events.AgreeToExit, true, ReceiverGroup.All);
			EngineLoop.Run(2);
			Assert.True(App.coop.players.Single(p => p.name == "Bob").agreedToExit);
		}

		// a player who joins once the master is on the level gets its heroes on the level and the master's ready state
		[Fact]
		public void LateJoiner_GetsTheLevelsHeroesAndReadyStates()
		{
			GameHost.Start(3);
			var got = Listen();
			CreateGame();
			LevelTests.AddLevel<Level>();
			EngineLoop.Run(6);
			var bob = JoinPlayer();
			var toBob = got.Where(e => e.to == bob).ToList();
			Assert.Equal(App.coop.playerID, (int)toBob.Single(e => e.code == Coop.Events.ReadyToPlay).data);
			var added = toBob.Where(e => e.code == Coop.Events.GameEvent && ((GameEvents.Event)e.data).eventType == QHEventType.M2A_GameItemAdded);
			Assert.Equal(App.game.heroes.Select(h => h.instanceID).OrderBy(id => id), added.Select(e => ((GameEvents.Event)e.data).As<QHEvents.GameItemAddedParams>().loid).Distinct().OrderBy(id => id));
		}

		[Fact]
		public void LeaveCoopGame()
		{
			GameHost.Start(3);
			CreateGame();
			JoinPlayer();
			App.LoadMainMenu();
			EngineLoop.Run(3);
			Assert.Null(App.coop);
			Assert.Null(App.game);
			Assert.True(App.server.offlineMode); // out of the co-op room, offline as a single game needs it
			Assert.False(PhotonNetwork.inRoom);
		}

		[Fact]
		public void PlayerDroppedMidGame_HeroRemoved()
		{
			GameHost.Start(3);
			CreateGame();
			var bob = JoinPlayer();
			PhotonRemote.DropPlayer(bob);
			EngineLoop.Run(3);
			Assert.Equal(1, App.coop.playerCount);
			Assert.Single(App.game.heroes);
			Assert.True(App.server.inGame);
		}

		[Fact]
		public void MasterDroppedMidGame_ClientOutOfGame()
		{
			GameHost.Start(3);
			var got = Listen();
			var ann = OpenRoom();
			JoinAsClient(ann, got);
			Assert.True(App.server.inGame);
			PhotonRemote.DropPlayer(ann);
			EngineLoop.Run(3);
			Assert.False(App.server.inGame); // the HUD opens its disconnected window on this
			Assert.True(App.server.isMaster == false);
		}

		[Fact]
		public void GameEvents_RoutedByRole()
		{
			GameHost.Start(3);
			var got = Listen();
			CreateGame();
			var bob = JoinPlayer();
			var cid = JoinPlayer("Cid");
			Assert.Equal(3, App.coop.playerCount);
			got.Clear();
			var bobHero = App.game.heroes.Single(h => App.coop.GetPlayer(h.instanceID).name == "Bob").instanceID;
			var here = new List<QHEventType>();
			foreach (var t in new[] { QHEventType.M2P_ItemPicked, QHEventType.S2S_CustomEvent, QHEventType.A2O_ItemDropped, QHEventType.M2A_CustomEvent, QHEventType.A2M_Interact })
				GameEvents.SubscribeForEvent(t, this, (me, e) => here.Add(e.eventType));
			EngineLoop.Run(1);
			App.server.SendGameEvent(bobHero, QHEventType.M2P_ItemPicked, "x");   // to its hero's player only
			App.server.SendGameEvent(bobHero, QHEventType.S2S_CustomEvent, "x");  // here only
			App.server.SendGameEvent(bobHero, QHEventType.A2O_ItemDropped, "x");  // the others
			App.server.SendGameEvent(bobHero, QHEventType.M2A_CustomEvent, "x");  // everyone
			App.server.SendGameEvent(bobHero, QHEventType.A2M_Interact, "x");     // the master: here
			EngineLoop.Run(2);
			QHEventType[] To(PhotonPlayer p) => got.Where(e => e.to == p).Select(e => ((GameEvents.Event)e.data).eventType).ToArray();
			Assert.Equal(new[] { QHEventType.M2P_ItemPicked, QHEventType.A2O_ItemDropped, QHEventType.M2A_CustomEvent }, To(bob));
			Assert.Equal(new[] { QHEventType.A2O_ItemDropped, QHEventType.M2A_CustomEvent }, To(cid));
			Assert.Equal(new[] { QHEventType.S2S_CustomEvent, QHEventType.M2A_CustomEvent, QHEventType.A2M_Interact }.OrderBy(t => t), here.OrderBy(t => t));

			// a remote player's game event reaches the master's game
			here.Clear();
			got.Clear();
			SendGameEvent(bob, QHEventType.A2M_Interact, bobHero, "x");
			EngineLoop.Run(2);
			Assert.Equal(new[] { QHEventType.A2M_Interact }, here);
		}

		// Bob talks to the elder in the village and answers "Of course.": the elder's gift goes to Bob's hero, which the
		// master's game tells
		[Fact]
		public void CoopDialog_GiftGoesToTheHeroWhoTalked()
		{
			GameHost.Start(3);
			CreateGame();
			var bob = JoinPlayer();
			QuestTests.ServeElder();
			App.LoadLevel("level_village");
			EngineLoop.Run(1);
			LevelTests.AddLevel<Level>();
			EngineLoop.Run(6);
			var bobHero = App.game.heroes.Single(h => !App.game.IsLocalHero(h.instanceID));
			int mine = App.game.firstHero.GetItemAmount("item_potion_heal"), his = bobHero.GetItemAmount("item_potion_heal");
			var put = QuestTests.Record(QHEventType.S2S_OnPutToBackpack);
			Assert.DoesNotContain("Exception", GameHost.Logged(() =>
			{
				SendGameEvent(bob, QHEventType.A2M_Interact, bobHero.instanceID, "npc_elder");
				EngineLoop.Run(3);
				foreach (var node in new[] { "elder", "elder_hello", "answer_help" }) // Bob's HUD goes on
				{
					SendGameEvent(bob, QHEventType.A2M_NextDialog, node, bobHero.instanceID);
					EngineLoop.Run(6);
				}
			}));
			Assert.Equal(his + 1, bobHero.GetItemAmount("item_potion_heal"));
			Assert.Equal(bobHero.instanceID, Assert.Single(put).receiver); // his hero, with his skills data, took it in
			Assert.Equal(mine, App.game.firstHero.GetItemAmount("item_potion_heal"));
		}

		[Fact]
		public void ConnectOffline_EventsStayHere()
		{
			GameHost.Start(3);
			var got = Listen();
			Assert.True(App.server.offlineMode && App.server.connected && !App.server.isCoop);
			Assert.True(App.server.CreateGameOffline());
			Assert.True(PhotonNetwork.inRoom && App.server.isMaster);
			var here = new List<QHEventType>();
			GameEvents.SubscribeForEvent(QHEventType.M2A_CustomEvent, this, (me, e) => here.Add(e.eventType));
			GameEvents.SubscribeForEvent(QHEventType.A2O_ItemDropped, this, (me, e) => here.Add(e.eventType));
			EngineLoop.Run(1);
			App.server.SendGameEvent("h", QHEventType.M2A_CustomEvent, "x");
			App.server.SendGameEvent("h", QHEventType.A2O_ItemDropped, "x"); // no others offline
			EngineLoop.Run(2);
			Assert.Equal(new[] { QHEventType.M2A_CustomEvent }, here);
			Assert.Empty(got);
		}

		// Two players on one machine, keyboard and gamepad, as the couch window hands them on (App.StartCouch).
		[Fact]
		public void StartCouch_TwoLocalHeroesWithOwnControls()
		{
			GameHost.Start(3);
			var players = new[]
			{
				Tuple.Create(-1, GameInput.counchPlayerKNMInput, (rpg.gameitem.Hero.Customisation?)null),
				Tuple.Create(-1, GameInput.counchPlayerInputs[0], (rpg.gameitem.Hero.Customisation?)null),
			};
			App.StartCouch(-1, players, GameDifficulty.Normal);
			EngineLoop.Run(3);
			Assert.True(App.isCouch);
			Assert.Equal(2, App.game.localHeroes.Count);
			Assert.NotEqual(App.game.localHeroes[0].instanceID, App.game.localHeroes[1].instanceID);
			Assert.Same(GameInput.counchPlayerKNMInput, GameInput.GetPlayerInput(0));
			Assert.Same(GameInput.counchPlayerInputs[0], GameInput.GetPlayerInput(1));
			Assert.Null(GameInput.GetPlayerInput(2));
			Assert.Equal("level_tutorial_v2", SceneManager.GetActiveScene().name);
		}
	}
}
