/*
 * For saves older than 0.9.14, rebuilds the conversation journal from quest progress. PatchSave
 * loads the typed Game, makes sure it has a Journal, and walks each listed location's quest graph
 * from its start node through ProcessNode. A shared Context carries the open NPC and conversation,
 * the visited nodes and the queued branches. It also records whether any speech was added, which
 * decides whether the game is saved.
 */
using System.Collections.Generic;
using System.Linq;

namespace rpg.patch {
	using rpg.game;
	using rpg.questsystem;

	class Patch_0_9_14: IPatch {
		private static readonly GameVersion lowerThan = new GameVersion("0.9.14");

		public GameVersion gameVersion { get { return lowerThan; } }

		public bool NeedPatch(GameVersion gv) {
			return gv < lowerThan;
		}

		public bool PatchSave(Params param) {
			var game = param.saveProvider.Load<Game>("game");

			if(game == null)
				return false;

			var needSave = false;

			// list of locations to patch
			var listLocation = new string[]{"level_bandit_boss", "level_camp", "level_goblins", "level_graveyard", "level_smith", 
				"level_smith_dungeon", "level_tutorial_v2", "level_worker_v2" };

			// If there is no journal, one is set through reflection on the property named journal.
			// If that property does not exist, the patch gives up.
			if(game.journal == null) {
				var type = game.GetType();
				var pi = type.GetProperty("journal");
				if(pi == null)
					return false;
				pi.SetValue(game, new Journal(), null);
			}

			foreach(var locID in listLocation) {
				var qs = param.questProvider.Load<QuestSystem>(locID);

				if(qs == null)
					continue;

				var qstate = param.questStateProvider.Load<QuestSystemState>(locID);
				
				if(qstate == null)
					continue;

				// custom callbacks
				var callbacks = new QuestSystem.Callbacks();
				callbacks.SetDummy();
				// Subquests load from the quest provider under "location.questID" keys.
				callbacks.loadQuestCallback = (questID) => param.questProvider.Load<QuestSystem>(locID + "." + questID);
				qs.Init(qstate, callbacks, null);

				// imitation of execution q.s.
				var dlgNodeBeg = qs.nodes.FirstOrDefault(n => n.nodeType == "startNode");

				if(dlgNodeBeg == null)
					continue;

				var ctx = new Context();
				ctx.journal = game.journal;
				ctx.locationID = locID;
				ProcessNode(dlgNodeBeg, ctx);

				needSave |= ctx.needSave;
			}

			if(needSave)
				param.saveProvider.Save("game", game);

			// Returns true once the game has loaded, even when nothing was saved.
			return true;
		}

		private class Context {
			public string locationID;
			public Journal journal;
			public Journal.NPC currentNPC; 
			public Journal.Conversation currentConversation;
			public bool lastHero;
			public bool needSave;

			/// <summary>
			/// Ignores speech when no conversation is open, and remembers the speaker so the next
			/// branch speech can switch sides.
			/// </summary>
			public void AddSpeech(bool hero, string speechID) {
				if(currentConversation == null || string.IsNullOrEmpty(speechID))
					return;
				currentConversation.AddSpeech(new Journal.Speech(hero, speechID));
				lastHero = hero;
				needSave = true;
			}
			/// <summary>
			/// seenNodes stops cycles and repeats. The branches queue holds passed branch nodes to
			/// revisit when the conversation ends.
			/// </summary>
			public HashSet<string> seenNodes = new HashSet<string>();
			public Queue<DialogBranchNode> branches = new Queue<DialogBranchNode>();
		}

		// try to get conversations, branches, tasks
		private void ProcessNode(Node node, Context context) {
			if(node == null || context.seenNodes.Contains(node.nodeID))
				return;
			context.seenNodes.Add(node.nodeID);

			// A subquest node is replaced by its own start node, and its outNodes in this graph
			// are not followed.
			var sqn = node as SubquestNode;
			if(sqn != null) {
				var node2 = sqn.questSystem.nodes.FirstOrDefault(n => n.nodeType == "startNode");
				ProcessNode(node2, context);
				return;
			}
	
			var dlgn = node as DialogNode;
			if(dlgn != null) {
				if(node as DialogOneSpeechLoopedNode != null)	// not found such type of nodex in config files
					return;

				if(node as DialogStartNode != null)	{
					// An unpassed dialog node ends the walk along this path, so only dialog the
					// player reached is recorded.
					if(!dlgn.passed)
						return;

					var location = context.journal.GetCreateLocation(context.locationID);
					context.currentNPC = location.GetCreateNPC(App.aliases.GetID(dlgn.npc));
					// Each passed start node opens a new conversation for the NPC whose ID comes
					// through App.aliases.
					context.currentConversation = context.currentNPC.CreateConversation(null);
				} else {
					var nodeBranch = node as DialogBranchNode;
					if(nodeBranch != null) {
						if(!dlgn.passed)
							return;

						context.branches.Enqueue(nodeBranch);

						context.AddSpeech(nodeBranch.hero, nodeBranch.speechID);
					} else {
						var nodeBranchSpeech = node as DialogBranchSpeechNode;
						if(nodeBranchSpeech != null) {
							if(!dlgn.passed)
								return;

							context.AddSpeech(!context.lastHero, nodeBranchSpeech.speechID);
						} else {
							var nodeSpeech = node as DialogSpeechNode;
							if(nodeSpeech != null) {
								if(!dlgn.passed)
									return;
								context.AddSpeech(nodeSpeech.hero, nodeSpeech.speechID);
							} else if(node as DialogEndNode != null) {
								// finish conversation, add all skiped nodes for the current conversation
								while(context.branches.Count > 0) {
									// A nested walk can reach another end node and drain the queue
									// itself. That is why the head is dequeued only if it is still
									// this branch.
									var b = context.branches.Peek(); 
									foreach(var nn in b.outNodes) {
										// For each passed, unvisited exit of a queued branch, the
										// branch's speech is recorded again before that exit is
										// walked.
										if(nn != null && nn.passed && !context.seenNodes.Contains(nn.nodeID)) {
											// put this node on journal
											context.AddSpeech(b.hero, b.speechID);
											ProcessNode(nn, context);	// process all this nodes
										}
									}
									// and deque if all subnodes have been processed
									if(context.branches.Count > 0 && context.branches.Peek() == b)
										context.branches.Dequeue();
								}

								context.currentConversation = null;
							}
						}
					}
				}
			}

			var nodeQuest = node as QuestNode;
			if(nodeQuest != null && context.currentNPC != null) {
				// Tasks attach to the NPC's latest conversation, and passed tasks are set to
				// Closed.
				var conversationIndex = context.currentNPC.GetConversations().Length - 1;
				foreach(var v in nodeQuest.tasks) {
					var t = context.currentNPC.AddTask(v.nodeID, conversationIndex, v.taskDescriptionID);
					if(t != null && v.passed)						// set completed tasks
						t.SetTaskState(Journal.Task.TaskState.Closed);
				}
			}

			// Every node, including end and quest nodes, goes on into its outNodes.
			foreach(var n in node.outNodes)
				ProcessNode(n, context);
		}
	}
}
