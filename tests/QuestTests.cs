using System.Collections.Generic;
using System.Linq;
using rpg;
using rpg.game;
using rpg.gameitem;
using rpg.questsystem;
using rpg.ui;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class QuestTests
	{
		const string LOCATION = "level_village";

		static List<IEvent> s_events;
		static int s_slot;

		// starts a single game and enters the quest location as the game does (its quests start once the scene's level is
		// ready); the quests' events are recorded from there.
		// saved: the game saved in the slot of the last start is played on.
		static Game EnterVillage(bool saved = false)
		{
			if (!saved)
			{
				GameHost.Start();
				s_slot = Enumerable.Range(0, App.MAX_SAVES).First(i => !App.HasSave(i));
			}
			EngineLoop.Run(1);
			s_events = Record(QHEventType.M2A_DialogAvailable, QHEventType.M2A_DialogNeedTalk, QHEventType.M2A_DialogStart,
				QHEventType.M2A_DialogSetSpeech, QHEventType.M2A_DialogSetGiveItem, QHEventType.M2A_DialogEnd,
				QHEventType.M2A_TaskGot, QHEventType.M2A_TaskComplete);
			App.StartSingle(s_slot, GameDifficulty.Normal, null); // a saved game goes back to where it was saved
			if (!saved)
				App.LoadLevel(LOCATION);
			EngineLoop.Run(1);
			LevelTests.AddLevel<Level>();
			EngineLoop.Run(6);
			return App.game;
		}

		static List<T> Events<T>(QHEventType type)
		{
			return s_events.Where(e => e.eventType == type).Select(e => e.As<T>()).ToList();
		}

		static void Set(object o, string field, object value)
		{
			o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
		}

		// the dialog window with three answers, as its prefab has it
		static Dialog CreateDialogWindow()
		{
			var go = new GameObject("dialog");
			var dialog = go.AddComponent<Dialog>();
			Set(dialog, "_Back", new GameObject("back"));
			for (int i = 1; i <= 3; ++i)
			{
				var a = new GameObject("answer" + i);
				a.transform.SetParent(go.transform);
				var answer = a.AddComponent<DialogAnswer>();
				Set(answer, "_Button", a.AddComponent<Button>());
				Set(answer, "_Text", a.AddComponent<Text>());
				Set(dialog, "_AnswerText" + i, answer);
			}
			return dialog;
		}

		internal static List<IEvent> Record(params QHEventType[] types)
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
			Assert.True(game.questSystem.GetNode("trigger_enter").passed); // on entering the location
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
	
		// the HUD's part in a dialog with the elder: the player talks to the NPC, the conversation goes to the journal,
		// each speech goes to a dialog window taken anew after Next, and Next goes to the node that spoke last
		class ElderDialog
		{
			public Dialog window = CreateDialogWindow();
			public QHEvents.StartDialogParams start;
			public Journal.Conversation conversation;
			string m_sender;
			bool m_fresh = true;
			int m_shown;

			public ElderDialog(Game game)
			{
				string hero = game.firstHeroID;
				// HIO_NPC.OnInteraction sends the node the NPC was told of
				var available = Events<QHEvents.DialogAvailableParams>(QHEventType.M2A_DialogAvailable).Last();
				QHEvents.SendM2M_StartDialog(new QHEvents.StartDialogParams { heroID = hero, npcID = "npc_elder", npcIcon = "UI/Icons/npc_elder", senderID = available.nodeID });
				EngineLoop.Run(6);
				start = Events<QHEvents.StartDialogParams>(QHEventType.M2A_DialogStart).Last();
				m_sender = start.senderID;
				conversation = game.journal.GetCreateLocation(game.currentLocationID).GetCreateNPC(start.npcID).CreateConversation(null);
				window.ReinitDialog(start, conversation, Next);
			}

			void Next(string id)
			{
				QHEvents.SendA2M_NextDialog(id ?? m_sender, start.heroID);
				m_fresh = true;
			}

			public void Next(int answer = -1)
			{
				if (answer < 0) window.Next(); else window.Next(answer);
				EngineLoop.Run(6);
				foreach (var sp in Events<QHEvents.DialogSpeechParams>(QHEventType.M2A_DialogSetSpeech).Skip(m_shown))
				{
					if (m_fresh)
						window.ReinitDialog(start, conversation, Next);
					m_fresh = false;
					window.SetSpeech(sp, sp.senderID);
					m_sender = sp.senderID;
					m_shown++;
				}
			}
		}

		// a new game's hero in the village with its HUD (the HUD's prefab from HudTests); the elder's prefab is served, and the
		// level makes his scene object as it makes each location object's
		static HUD EnterVillageWithHUD()
		{
			HudTests.EnterLevel();
			ServeElder();
			App.LoadLevel(LOCATION);
			EngineLoop.Run(1);
			LevelTests.AddLevel<Level>();
			EngineLoop.Run(6);
			return Object.FindObjectOfType<HUD>();
		}

		// the elder's prefab, served: a level makes his scene object from it
		internal static void ServeElder()
		{
			var elder = new GameObject("inter_npc");
			elder.SetActive(false);
			elder.layer = Layers.gameItem;
			var zone = elder.AddComponent<SphereCollider>(); // where the hero may talk to him
			zone.isTrigger = true;
			zone.radius = 1;
			LevelTests.Set(elder.AddComponent<rpg.gameobject.HIO_NPC>(), "_UIType", rpg.gameobject.HeroInteractionObject.UIType.Talk);
			Resources.AddPrefab("Interactables/inter_npc", elder);
		}

		// the player walks the hero up to the elder and presses the action key: the hero talks to him, and at the talk clip's
		// action the elder's dialog starts, which the HUD shows
		[Fact]
		public void ActionKeyByTheElder_StartsHisDialog()
		{
			var hud = EnterVillageWithHUD();
			WalkToTheElder();
			Input.SetKey(KeyCode.Space, true);
			EngineLoop.Run(10);
			Assert.Null(Shown(hud));
			EngineLoop.Run(20);
			Assert.Equal("Welcome to the village, traveller.", Shown(hud).GetComponentInChildren<Text>(true).text); // elder_hello
		}

		static void WalkToTheElder()
		{
			Input.SetKey(KeyCode.W, true);
			Input.SetKey(KeyCode.D, true);
			EngineLoop.Run(60); // to his side
			Input.SetKey(KeyCode.W, false);
			Input.SetKey(KeyCode.D, false);
		}

		// the player presses the action key by the elder: the hero talks to him
		static void PressAction()
		{
			Input.SetKey(KeyCode.Space, true);
			EngineLoop.Run(2);
			Input.SetKey(KeyCode.Space, false);
			EngineLoop.Run(30);
		}

		// the dialog window that the HUD shows
		static Dialog Shown(HUD hud)
		{
			var p = typeof(HUD).GetField("m_dialogParams", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hud);
			return p == null ? null : (Dialog)p.GetType().GetField("currentDialog").GetValue(p);
		}

		// the hero talks to the elder through the HUD: the task of the quest the dialog starts goes to the journal under the
		// elder; the quest ends when the hero has the wood, with the elder's key (the task complete), and he takes the wood when
		// the hero talks to him again (the HUD closes the task then)
		[Fact]
		public void TalkingToTheElder_StartsHisQuest()
		{
			var hud = EnterVillageWithHUD();
			var game = App.game;
			TalkToTheElder(hud);
			Assert.Null(Shown(hud));
			var task = game.journal.GetLocation(LOCATION).GetNPC("npc_elder").GetTask("t_wood");
			Assert.Equal("task_wood", task.descriptionID);
			Assert.Equal(0, task.conversationIndex);
			Assert.Equal(rpg.game.Journal.Task.TaskState.Active, task.taskState);

			Assert.False(game.HasQuestItem("item_quest_key"));
			game.firstHero.PutToBackpack(Hero.BackpackType.Backpack, GameItemManager.CreateGameItem("item_wood"), 2);
			EngineLoop.Run(3);
			Assert.True(game.HasQuestItem("item_quest_key"));
			Assert.Equal(rpg.game.Journal.Task.TaskState.Complete, task.taskState);

			// the hero steps back and comes to him again: the elder thanks him and takes the wood in the dialog
			Input.SetKey(KeyCode.S, true);
			EngineLoop.Run(30);
			Input.SetKey(KeyCode.S, false);
			Input.SetKey(KeyCode.W, true);
			EngineLoop.Run(30);
			Input.SetKey(KeyCode.W, false);
			PressAction();
			Assert.Equal(2, game.firstHero.GetItemAmount("item_wood"));
			Assert.Equal(rpg.game.Journal.Task.TaskState.Closed, task.taskState);
			Shown(hud).Next();
			EngineLoop.Run(10);
			Assert.Equal(0, game.firstHero.GetItemAmount("item_wood"));
			Assert.Null(Shown(hud));
		}

		// a quest that is not for the journal (so marked in the editor's data): the HUD holds its task, the journal does not
		[Fact]
		public void NotJournalQuest_TaskOnTheHUDOnly()
		{
			var hud = EnterVillageWithHUD();
			((QuestNode)App.game.questSystem.GetNodeInChildren("quest_wood")).notJournal = true;
			TalkToTheElder(hud);
			var tasks = (List<HUD.Task>)typeof(HUD).GetField("m_tasks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hud);
			Assert.Contains(tasks, t => t.taskID == "t_wood");
			Assert.Null(App.game.journal.GetLocation(LOCATION)?.GetNPC("npc_elder")?.GetTask("t_wood"));
		}

		// the hero walks to the elder and talks to him through the HUD's dialog: he reads, answers "Of course." and takes the
		// elder's gift
		static void TalkToTheElder(HUD hud)
		{
			WalkToTheElder();
			PressAction();
			Shown(hud).Next();
			EngineLoop.Run(10);
			Shown(hud).Next(0); // "Of course."
			EngineLoop.Run(10);
			Shown(hud).Next();
			EngineLoop.Run(10);
		}

		// co-op: the master's HUD shows the dialog of the other player's hero (Bob, played by the test) and takes each speech
		// to a new window when Bob goes on (the game sends every player M2A_DialogNext)
		[Fact]
		public void CoopDialog_OfAnotherPlayer_FollowsHisNext()
		{
			HudTests.EnterLevel();
			Set(Resources.Load<GameObject>("UI/HUD").GetComponent<HUD>(), "_CoopIndicators", new Sprite[4]); // the players' marks
			// the main menu's co-op: a LAN game created as master; Bob joins and connects his hero
			App.server.Disconnect(null);
			EngineLoop.Run(2);
			App.server.Connect(new PUNServer.ConnectionData { connectionType = PUNServer.ConnectionType.Lan });
			EngineLoop.Run(3);
			App.server.CreateGame("test", "pw", GameDifficulty.Normal, false, 1, false, () => App.StartCoop(-1, null, GameDifficulty.Normal));
			EngineLoop.Run(4);
			Assert.True(App.isCoop);
			var bob = PhotonRemote.AddPlayer("Bob");
			EngineLoop.Run(1);
			var buf = new ByteStreamBuffer(64 * 1024);
			buf.WriteByte((byte)Coop.Events.Connect);
			buf.WriteObject(Serializer.Serialize(GameHelpers.CreateHero()));
			PhotonRemote.RaiseEvent(bob, (byte)PUNServer.Events.EventArray, buf.CloneData(), new RaiseEventOptions { Receivers = ReceiverGroup.MasterClient });
			EngineLoop.Run(3);
			App.LoadLevel(LOCATION);
			EngineLoop.Run(1);
			LevelTests.AddLevel<Level>();
			EngineLoop.Run(6);
			var hud = Object.FindObjectOfType<HUD>();
			string bobHero = App.game.heroes.Single(h => !App.game.IsLocalHero(h.instanceID)).instanceID;

			QHEvents.SendM2M_StartDialog(new QHEvents.StartDialogParams { heroID = bobHero, npcID = "npc_elder", npcIcon = "UI/Icons/", senderID = "elder" });
			EngineLoop.Run(4);
			QHEvents.SendA2M_NextDialog("elder", bobHero); // Bob's HUD sends it, the master gets it
			EngineLoop.Run(6);
			var hello = Shown(hud);
			Assert.NotNull(hello);
			QHEvents.SendA2M_NextDialog("elder_hello", bobHero);
			EngineLoop.Run(6);
			Assert.NotSame(hello, Shown(hud));
			Assert.False(hello.gameObject.activeSelf);
		}

		// a level without a quest file (the camp) has an empty quest system: the HUD's map opens, the HUD's exit saves the game
		[Fact]
		public void LevelsWithoutQuests_MapOpensAndGameSaves()
		{
			HudTests.EnterLevel();
			App.LoadCamp();
			EngineLoop.Run(1);
			LevelTests.AddLevel<Level>();
			EngineLoop.Run(6);
			var hud = Object.FindObjectOfType<HUD>();
			hud.UI_OpenMaplWindow();
			EngineLoop.Run(2);
			Assert.True(hud.GetComponentInChildren<UIMap>(true).open);
			App.game.firstHero.PutToBackpack(Hero.BackpackType.Backpack, GameItemManager.CreateGameItem("item_wood"), 1);
			hud.Exit(); // the game as it is now, not as the camp was entered
			Assert.Equal(1, App.LoadHeroFromSave(0).backpack.GetAmount("item_wood"));
		}

		[Fact]
		public void Dialogs()
		{
			var game = EnterVillage();
			var available = Events<QHEvents.DialogAvailableParams>(QHEventType.M2A_DialogAvailable).Single();
			Assert.True(available.available);
			Assert.Equal("elder", available.nodeID);
			Assert.True(Events<bool>(QHEventType.M2A_DialogNeedTalk).Single());

			var dialog = new ElderDialog(game);
			Assert.Equal("npc_elder", dialog.start.npcID);
			dialog.Next();
			Assert.Equal(new[] { "elder_hello" }, Events<QHEvents.DialogSpeechParams>(QHEventType.M2A_DialogSetSpeech).Select(p => p.text));
			dialog.Next();
			var speeches = Events<QHEvents.DialogSpeechParams>(QHEventType.M2A_DialogSetSpeech);
			Assert.Equal(new[] { "elder_hello", "elder_ask", "answer_help", "answer_bye" }, speeches.Select(p => p.text));
			Assert.True(speeches[1].branch);
			Assert.True(speeches[2].actorHero && speeches[3].actorHero);
			Assert.True(game.questSystem.IsOnDialog());
			var answers = dialog.window.GetComponentsInChildren<DialogAnswer>().Where(a => a.gameObject.activeSelf);
			Assert.Equal(new[] { "Of course.", "Not now. Farewell." }, answers.Select(a => GetText(a, "_Text")));

			// the player picks the first answer: the elder gives a potion, then the dialog ends
			int potions = game.firstHero.GetItemAmount("item_potion_heal");
			dialog.Next(0);
			Assert.Equal("item_potion_heal", Events<QHEvents.DialogSetGiveItemParams>(QHEventType.M2A_DialogSetGiveItem).Single().itemID);
			Assert.Equal(potions + 1, game.firstHero.GetItemAmount("item_potion_heal"));
			dialog.Next();
			Assert.Equal("elder_end", s_events.Single(e => e.eventType == QHEventType.M2A_DialogEnd).asString);
			Assert.False(Events<QHEvents.DialogAvailableParams>(QHEventType.M2A_DialogAvailable).Last().available);
			Assert.False(game.questSystem.IsOnDialog());
			Assert.True(game.questSystem.GetNode("answer_help").passed);
			Assert.False(game.questSystem.GetNode("answer_bye").passed);
			Assert.Equal(new[] { "elder_ask", "answer_help" }, dialog.conversation.GetSpeeches().Select(sp => sp.speech));
		}

		[Fact]
		public void Dialogs_SavedMidDialog_RestartAtTheirStart()
		{
			var game = EnterVillage();
			string hero = game.firstHeroID;
			QHEvents.SendM2M_StartDialog(new QHEvents.StartDialogParams { heroID = hero, npcID = "npc_elder", npcIcon = "UI/Icons/", senderID = "elder" });
			QHEvents.SendA2M_NextDialog("elder", hero);
			EngineLoop.Run(6);
			QHEvents.SendA2M_NextDialog("elder_hello", hero);
			EngineLoop.Run(6);
			Assert.True(game.questSystem.IsCurrentNode(game.questSystem.GetNode("answer_bye"))); // waits for an answer
			Assert.True(game.questSystem.IsOnDialog());
			App.SaveGame();
			App.LoadMainMenu();
			EngineLoop.Run(2);

			game = EnterVillage(true);
			var qs = game.questSystem;
			Assert.True(qs.IsCurrentNode(qs.GetNode("elder")));
			Assert.False(qs.IsCurrentNode(qs.GetNode("answer_bye")));
			Assert.False(qs.IsOnDialog());
			Assert.True(qs.GetNode("elder_hello").passed);
			Assert.True(qs.IsCurrentNode(qs.GetNode("trigger_wood"))); // the rest of the state comes back as saved
			Assert.False(qs.IsCurrentNode(qs.GetNode("start")));
			Assert.True(Events<QHEvents.DialogAvailableParams>(QHEventType.M2A_DialogAvailable).Last().available);
		}
	
		// a quest graph in the quest files' form
		static string N(string type, string id, string ins, string outs, string fields = "")
		{
			return "{\"$type\":\"rpg.questsystem." + type + ", Assembly-CSharp\",\"nodeID\":\"" + id + "\",\"in\":[" + ins + "],\"out\":[" + outs + "]" + fields + "}";
		}

		static QuestSystem Read(params string[] nodes)
		{
			return Serializer.Deserialize<QuestSystem>("{\"m_nodes\":[" + string.Join(",", nodes) + "]}");
		}

		static bool Result(QuestSystem qs, string id)
		{
			return ((ConditionNode)qs.GetNode(id)).conditionResult;
		}

		[Fact]
		public void Conditions_CompareAndCombine()
		{
			GameHost.Start();
			string Item(string op) { return N("ConditionNode_Item", op, "", "", ",\"itemID\":\"item_wood\",\"amount\":2,\"compOp\":\"" + op + "\""); }
			var qs = Read(Item("GreaterOrEqual"), Item("Greater"), Item("Less"), Item("LessOrEqual"), Item("Equal"),
				N("ConditionNode_Variable", "door", "", "", ",\"name\":\"door\",\"value\":\"open\""),
				N("ConditionConjunctionNode", "and", "\"GreaterOrEqual\",\"door\",null", ""),
				N("ConditionDisjunctionNode", "or", "\"Less\",\"door\",null", ""),
				N("ConditionInvertNode", "not", "\"door\"", ""));
			int wood = 0;
			string door = null;
			var callbacks = new QuestSystem.Callbacks();
			callbacks.SetDummy();
			callbacks.getItemAmount = id => id == "item_wood" ? wood : 0;
			callbacks.getVariable = name => name == "door" ? door : null;
			qs.Init(null, callbacks);

			string[] ops = { "GreaterOrEqual", "Greater", "Less", "LessOrEqual", "Equal" };
			wood = 1;
			Assert.Equal(new[] { false, false, true, true, false }, ops.Select(op => Result(qs, op)));
			wood = 2;
			Assert.Equal(new[] { true, false, false, true, true }, ops.Select(op => Result(qs, op)));
			wood = 3;
			Assert.Equal(new[] { true, true, false, false, false }, ops.Select(op => Result(qs, op)));

			// wood 3, door shut: and needs both, or needs one, not turns the variable's result
			Assert.False(Result(qs, "and"));
			Assert.False(Result(qs, "or"));
			Assert.True(Result(qs, "not"));
			door = "open";
			Assert.True(Result(qs, "and"));
			Assert.True(Result(qs, "or"));
			Assert.False(Result(qs, "not"));
			door = "closed";
			wood = 1;
			Assert.True(Result(qs, "or"));
			Assert.False(Result(qs, "and"));
		}

		[Fact]
		public void Subquests_PassWhenTheirNodesAreDone_AndAreSaved()
		{
			GameHost.Start();
			var main = new[] { N("StartNode", "start", "", "\"sub\""), N("SubquestNode", "sub", "\"start\"", "", ",\"subquestID\":\"hunt\"") };
			var sub = new[] {
				N("StartNode", "s_start", "", "\"s_wait\""),
				N("ConditionNode_Variable", "s_cond", "", "\"s_wait\"", ",\"name\":\"wolf\",\"value\":\"dead\""),
				N("TriggerNode", "s_wait", "\"s_start\",\"s_cond\"", "\"s_delay\""),
				N("FloatValueNode_Constant", "s_time", "", "\"s_delay\"", ",\"fvalue\":1.0"),
				N("DelayNode", "s_delay", "\"s_wait\",\"s_time\"", "null") };
			string wolf = null;
			string loaded = null;
			var callbacks = new QuestSystem.Callbacks();
			callbacks.SetDummy();
			callbacks.loadQuestCallback = id => { loaded = id; return Read(sub); };
			callbacks.getVariable = name => name == "wolf" ? wolf : null;
			var qs = Read(main);
			qs.Init(null, callbacks, LOCATION);
			Assert.Equal("hunt", loaded);
			qs.Update(0.1f);
			var subquest = (SubquestNode)qs.GetNode("sub");
			Assert.True(qs.IsCurrentNode(subquest));
			Assert.True(qs.IsCurrentNode(qs.GetNodeInChildren("s_wait")));

			// saved and read back while the subquest runs
			var state = Serializer.Deserialize<QuestSystemState>(Serializer.Serialize(qs.GetState()));
			qs = Read(main);
			qs.Init(state, callbacks, LOCATION);
			subquest = (SubquestNode)qs.GetNode("sub");
			Assert.True(qs.IsCurrentNode(subquest));
			Assert.True(qs.GetNodeInChildren("s_start").passed);
			Assert.True(qs.IsCurrentNode(qs.GetNodeInChildren("s_wait")));

			qs.Update(0.1f);
			Assert.Equal(1, subquest.questSystem.currentNodeCount);
			wolf = "dead";
			qs.Update(0.5f); // the trigger passes to the delay, which counts this frame already
			Assert.True(qs.IsCurrentNode(qs.GetNodeInChildren("s_delay")));
			qs.Update(0.4f);
			Assert.True(qs.IsCurrentNode(subquest)); // 1 s is not over yet
			qs.Update(0.2f);
			Assert.Equal(0, subquest.questSystem.currentNodeCount);
			Assert.True(subquest.passed);
			Assert.Equal(0, qs.currentNodeCount);
		}
	
		static T Prefab<T>(params string[] texts) where T : Component
		{
			var go = new GameObject(typeof(T).Name);
			var c = go.AddComponent<T>();
			foreach (var field in texts)
				Set(c, field, new GameObject(field).AddComponent<Text>());
			if (c.GetType().GetField("_Button", BindingFlags.NonPublic | BindingFlags.Instance) != null)
				Set(c, "_Button", go.AddComponent<Button>());
			go.SetActive(false);
			return c;
		}

		static string GetText(object o, string field)
		{
			return ((Text)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o)).text;
		}

		static ScrollRect Scroll(RectTransform content)
		{
			var scroll = new GameObject("scroll", typeof(RectTransform)).AddComponent<ScrollRect>();
			scroll.content = content;
			return scroll;
		}

		[Fact]
		public void Journal()
		{
			var game = EnterVillage();
			var dialog = new ElderDialog(game);
			dialog.Next();
			dialog.Next();
			dialog.Next(1); // "bye"
			dialog.Next();
			Assert.Equal(new[] { "elder_ask", "answer_bye" }, dialog.conversation.GetSpeeches().Select(sp => sp.speech));

			// the journal window, as its prefab has it, reads the journal
			var window = new GameObject("journal").AddComponent<JournalWindow>();
			var quests = new GameObject("quests", typeof(RectTransform)).GetComponent<RectTransform>();
			var speeches = new GameObject("speeches", typeof(RectTransform)).GetComponent<RectTransform>();
			Set(window, "_QuestsPanel", quests);
			Set(window, "_DialogPanel", speeches);
			Set(window, "_ScrollRectQuest", Scroll(quests));
			Set(window, "_ScrollRectDialog", Scroll(speeches));
			Set(window, "_DialogPrefab", Prefab<JournalDialog>("_Caption"));
			Set(window, "_SpeechPrefabHero", Prefab<JournalSpeech>("_Caption", "_Text"));
			Set(window, "_SpeechPrefabNPC", Prefab<JournalSpeech>("_Caption", "_Text"));
			Set(window, "_LocationPrefab", Prefab<JournalLocation>("_TextLocationName"));
			var task = Prefab<JournalTask>();
			Set(task, "_TaskSlot", task.gameObject.AddComponent<TaskSlot>());
			Set(window, "_TaskPrefab", task);
			window.Init(game.journal);
			window.OpenWindow();
			var npc = quests.GetComponentsInChildren<JournalDialog>().Single();
			Assert.Single(quests.GetComponentsInChildren<JournalLocation>());
			npc.UI_OnSelect();
			var lines = speeches.GetComponentsInChildren<JournalSpeech>().Select(l => GetText(l, "_Text")).ToArray();
			Assert.Equal(new[] { "Will you help us?", "Not now. Farewell." }, lines);
		}
	
		[Fact]
		public void Tasks_GotAndCompleted_ThenTheQuestGoesOn()
		{
			GameHost.Start();
			var events = Record(QHEventType.M2A_TaskGot, QHEventType.M2A_TaskComplete, QHEventType.M2M_SetQuestVariable);
			var qs = Read(
				N("StartNode", "start", "", "\"quest\""),
				N("QuestNode", "quest", "\"start\"", "\"done\",\"t_wood\",\"t_well\",null", ",\"npcToPassID\":\"npc_elder\""),
				N("ConditionNode_Item", "c_wood", "", "\"t_wood\"", ",\"itemID\":\"item_wood\",\"amount\":2"),
				N("TaskNode_Condition", "t_wood", "\"quest\",\"c_wood\"", "", ",\"taskDescriptionID\":\"task_wood\""),
				N("TaskNode_Interaction", "t_well", "\"quest\"", "", ",\"objectID\":\"well\",\"taskDescriptionID\":\"task_well\""),
				N("VariableNode", "done", "\"quest\"", "", ",\"name\":\"village_helped\",\"value\":\"true\""));
			int wood = 0;
			var callbacks = new QuestSystem.Callbacks();
			callbacks.SetDummy();
			callbacks.getItemAmount = id => id == "item_wood" ? wood : 0;
			qs.Init(null, callbacks, LOCATION);
			System.Action<float> frame = dt => { qs.Update(dt); EngineLoop.Run(3); };
			frame(0.1f);
			var quest = (QuestNode)qs.GetNode("quest");
			Assert.Equal(new[] { "task_wood", "task_well" }, events.Where(e => e.eventType == QHEventType.M2A_TaskGot).Select(e => e.asString).OrderByDescending(t => t));
			Assert.False(quest.complete);

			wood = 2;
			frame(0.1f);
			Assert.True(quest.tasks[0].complete);
			Assert.Equal("task_wood", events.Single(e => e.eventType == QHEventType.M2A_TaskComplete).asString);
			Assert.True(qs.IsCurrentNode(quest)); // the well is still to be seen to

			QHEvents.SendM2A_Interacted("well", "hero");
			EngineLoop.Run(3);
			frame(0.1f);
			Assert.True(quest.complete);
			Assert.True(quest.passed);
			Assert.Equal(0, qs.currentNodeCount);
			Assert.Equal(2, events.Count(e => e.eventType == QHEventType.M2A_TaskComplete));
			Assert.Equal("village_helped", events.Single(e => e.eventType == QHEventType.M2M_SetQuestVariable).As<QHEvents.SetQuestVariableParams>().variable);
		}
	
		[Fact]
		public void Conditions_FromGameEvents_KeptInSaves()
		{
			GameHost.Start();
			var nodes = new[] {
				N("ConditionNode_ObjectPicked", "picked", "", "", ",\"objectID\":\"key_1\""),
				N("ConditionNode_Death", "dead", "", "", ",\"objectID\":\"wolf\""),
				N("ConditionNode_Interaction", "used", "", "", ",\"objectID\":\"well\""),
				N("ConditionNode_ObjectTrigger", "inside", "", "", ",\"triggerID\":\"gate\",\"objectID\":\"hero\"") };
			var callbacks = new QuestSystem.Callbacks();
			callbacks.SetDummy();
			callbacks.inTrigger = (trigger, obj) => trigger == "gate" && obj == "hero";
			var qs = Read(nodes);
			qs.Init(null, callbacks);
			Assert.False(Result(qs, "picked") || Result(qs, "dead") || Result(qs, "used"));
			Assert.True(Result(qs, "inside"));

			QHEvents.SendM2A_ItemPicked("hero", "key_2");
			QHEvents.SendS2S_Dead("wolf", DamageType.Hit);
			EngineLoop.Run(3);
			Assert.False(Result(qs, "picked")); // another object
			Assert.True(Result(qs, "dead"));

			QHEvents.SendM2A_ItemPicked("hero", "key_1");
			EngineLoop.Run(3);
			Assert.True(Result(qs, "picked"));

			var state = Serializer.Deserialize<QuestSystemState>(Serializer.Serialize(qs.GetState()));
			qs = Read(nodes);
			qs.Init(state, callbacks);
			Assert.True(Result(qs, "picked") && Result(qs, "dead"));
			Assert.False(Result(qs, "used"));
			QHEvents.SendM2A_Interacted("well", "hero");
			EngineLoop.Run(3);
			Assert.True(Result(qs, "used"));
		}
	}
}
