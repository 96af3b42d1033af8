/*
 * Shows the journal as two scroll panes: a quest list of locations, NPCs and tasks, and the speech
 * history of the selected NPC. Init must run first, since it creates the object pools and
 * autoscrollers and loads the journal localization. Each open recycles everything and rebuilds the
 * list from pools. Captions are filled only while an entry is visible, through VisibilityUpdater.
 * Selecting an NPC or a task fills the dialog pane through FillDialog, and closing recycles
 * everything again.
 */
using rpg.game;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using pellavel;
using pellavel.unity;

namespace rpg.ui
{
    public class JournalWindow : Window
	{
		[SerializeField]
		RectTransform _QuestsPanel;
		[SerializeField]
		RectTransform _DialogPanel;
		[SerializeField]
		JournalDialog _DialogPrefab;
		[SerializeField]
		JournalSpeech _SpeechPrefabHero;
		[SerializeField]
		JournalSpeech _SpeechPrefabNPC;
		[SerializeField]
		JournalTask _TaskPrefab;
		[SerializeField]
		JournalLocation _LocationPrefab;
		[SerializeField]
		ScrollRect _ScrollRectQuest;
		[SerializeField]
		ScrollRect _ScrollRectDialog;

		Journal m_journal;

		ObjectsPool<JournalDialog> m_dialogsPool;
		ObjectsPool<JournalSpeech> m_heroSpeechesPool;
		ObjectsPool<JournalSpeech> m_npcSpeechesPool;
		ObjectsPool<JournalTask> m_tasksPool;
		ObjectsPool<JournalLocation> m_locationsPool;

		/// <summary>
		/// FillDialog skips rebuilding the dialog pane when both IDs match the request;
		/// ClearSpeaches resets them to null, which forces the next fill.
		/// </summary>
		string m_currentDialogNpcID;
		string m_currentDialogLocationID;

		AutoScroll m_questAutoscroll = new AutoScroll();
		AutoScroll m_dialogAutoscroll = new AutoScroll();

		VisibilityUpdater m_visibilityUpdater = new VisibilityUpdater();

		/// <summary>
		/// Holds the first speech transform of each conversation that has at least one speech, so
		/// index k is the k-th non-empty conversation and can serve as a task's scroll target.
		/// </summary>
		List<Transform> m_currentSpeeches = new List<Transform>();

		/// <summary>
		/// Incremented by every Rebuild. Select handlers capture the value current when they were
		/// attached, so handlers left on a reused pooled object from an earlier rebuild return
		/// immediately.
		/// </summary>
		int m_rebuildIndex;

		public void Init(Journal journal)
		{
			m_journal = journal;

			m_questAutoscroll.Init(_ScrollRectQuest, 0.2f, 0.8f, true);
			m_visibilityUpdater.Init(m_questAutoscroll.IsVisible);
			m_dialogAutoscroll.Init(_ScrollRectDialog, 0.2f, 0.8f, true);

			m_dialogsPool = new ObjectsPool<JournalDialog>("JournalDialogs", 32, ()=> { return Instantiate(_DialogPrefab); });
			m_heroSpeechesPool = new ObjectsPool<JournalSpeech>("JournalHeroSpeeches", 32, () => { return Instantiate(_SpeechPrefabHero); });
			m_npcSpeechesPool = new ObjectsPool<JournalSpeech>("JournalNpcSpeeches", 32, () => { return Instantiate(_SpeechPrefabNPC); });
			m_tasksPool = new ObjectsPool<JournalTask>("JournalTasks", 64, () => { return Instantiate(_TaskPrefab); });
			m_locationsPool = new ObjectsPool<JournalLocation>("JournalLocations", 32, () => { return Instantiate(_LocationPrefab); });

			GameHelpers.LoadJournalLocalization(m_journal);
		}

		/// <summary>
		/// Resets both panes to the top before rebuilding.
		/// </summary>
		protected override void OnOpenWindow()
        {
			base.OnOpenWindow();

			Clear();

			_ScrollRectQuest.verticalNormalizedPosition = 1;
			_ScrollRectDialog.verticalNormalizedPosition = 1;

			Rebuild();
        }

		protected override void OnCloseWindow()
        {
			base.OnCloseWindow();

			Clear();
        }

		void Clear()
        {
            m_visibilityUpdater.Clear();
			m_dialogsPool.RecycleAll();
			m_tasksPool.RecycleAll();
			m_locationsPool.RecycleAll();
			ClearSpeaches();
		}

		/// <summary>
		/// Walks the locations in reverse order, adding a location header, then each NPC row
		/// followed by its tasks. Up and down navigation is chained in that order, and the first
		/// entry gets focus. The layout is forced at the end so sizes and positions are current
		/// immediately.
		/// </summary>
		void Rebuild()
        {
			Clear();

			int rebuildIndex = ++m_rebuildIndex;

			Selectable prevSelectable = null;

			foreach (var locationKv in m_journal.locations.Reverse())
			{
				string locationID = locationKv.Key;
				Journal.Location location = locationKv.Value;

				// A location with no NPCs produces no header at all.
				if (location.npcs.Count == 0) {
					continue;
				}

                JournalLocation locationObj = m_locationsPool.GetObject();
				// Captions are set only while the entry is visible and reset to null otherwise.
				m_visibilityUpdater.Add(locationObj.transform, visible => {
                    if (visible) locationObj.SetLocationName(Localization.GetSubstitution(locationID));
                    else locationObj.SetLocationName(null);
				});

                locationObj.transform.SetParent(_QuestsPanel, false);
                locationObj.gameObject.SetActive(true);

                foreach (var npcKv in location.npcs)
				{
					Journal.NPC npc = npcKv.Value;
					string npcID = npcKv.Key;
					JournalDialog dialog = m_dialogsPool.GetObject();

					m_visibilityUpdater.Add(dialog.transform, visible => {
                        if (visible) dialog.SetCaption(Localization.GetNPCName(npcID));
                        else dialog.SetCaption(null);
					});

					dialog.onSelect += d =>
					{
						// Ignores clicks on objects whose handler belongs to an earlier rebuild.
						if (rebuildIndex != m_rebuildIndex) return;
						FillDialog(npcID, npc, locationID);
                    };

                    dialog.transform.SetParent(_QuestsPanel, false);
					dialog.gameObject.SetActive(true);

					SetNavigation(dialog.selectable, ref prevSelectable);

					foreach (var taskKv in npc.tasks)
					{
						Journal.Task task = taskKv.Value;
						JournalTask taskObj = m_tasksPool.GetObject();

						m_visibilityUpdater.Add(taskObj.transform, visible => {
							if (visible) taskObj.taskSlot.SetText(Localization.GetLocationText(task.descriptionID));
							else taskObj.taskSlot.SetText(null);
						});

						// Progress is computed once during the rebuild; only the text is filled
						// lazily.
						taskObj.taskSlot.SetProgress(GetTaskProgress(taskKv.Key, task.taskState));

						taskObj.onSelect += jt =>
						{
							if (rebuildIndex != m_rebuildIndex) return;
							FillDialog(npcID, npc, locationID, task.conversationIndex);
						};

						taskObj.transform.SetParent(_QuestsPanel, false);
						taskObj.gameObject.SetActive(true);

						SetNavigation(taskObj.selectable, ref prevSelectable);
					}
                }
			}

			LayoutRebuilder.ForceRebuildLayoutImmediate(_QuestsPanel);
		}

		/// <summary>
		/// Visibility updates run every frame, but scrolling runs only when an input source exists.
		/// </summary>
		public override void ManualUpdate(float dt)
        {
			base.ManualUpdate(dt);

			m_visibilityUpdater.Update();

			if (UI.input == null) {
				return;
			}

			UI.UpdateScroll_Vertical(_ScrollRectDialog, dt);
            m_questAutoscroll.Update(dt);
            m_dialogAutoscroll.Update(dt);
		}

		/// <summary>
		/// Active tasks report 0 and every other state reports 1. One specific task ID also reports
		/// 1 once the global flag "swamplands_complete" is true, whatever its state.
		/// </summary>
		public static float GetTaskProgress(string taskID, Journal.Task.TaskState taskState)
        {
			if (taskID == "Ndi6vDmqrEGH9gPgychm" && App.game.gameVariables.GetGlobalQuestVariable_Bool("swamplands_complete")) {
				return 1.0f;
			}

			return (taskState == Journal.Task.TaskState.Active) ? 0.0f : 1.0f;
        }

        /// <summary>
        /// Rebuilds the speeches only when the NPC or location changes; otherwise it just scrolls.
        /// A conversation index of -1, or one at or beyond the number of non-empty conversations,
        /// scrolls to the top. Example: index 2 with two non-empty conversations jumps to the top.
        /// </summary>
        void FillDialog(string npcID, Journal.NPC npc, string locationID, int scrollToConversation = -1)
        {
			if (npcID != m_currentDialogNpcID || locationID != m_currentDialogLocationID)
            {
				ClearSpeaches();

				m_currentDialogNpcID = npcID;
				m_currentDialogLocationID = locationID;

				int conversationIndex = 0;
				
				foreach (Journal.Conversation conversation in npc.GetConversations())
				{
					bool firstSpeech = true;
					bool addConversation = false;

					foreach (Journal.Speech speech in conversation.GetSpeeches())
					{
						JournalSpeech speechObj = speech.hero ? m_heroSpeechesPool.GetObject() : m_npcSpeechesPool.GetObject();

						if (speech.hero)
						{
							// Falls back to the localized hero name when the conversation has no
							// hero name.
							speechObj.SetCaption(string.IsNullOrEmpty(conversation.heroName) ? Localization.heroName : conversation.heroName);
                        }
						else
						{
							speechObj.SetCaption(Localization.GetNPCName(npcID));
						}

						speechObj.SetText(Localization.GetLocationText(speech.speech));

						speechObj.transform.SetParent(_DialogPanel, false);

						speechObj.gameObject.SetActive(true);

                        // Each speech's fitters are laid out vertically before the panel-wide
                        // rebuild below.
                        speechObj.GetComponentsInChildren<ContentSizeFitter>().ForEach(f => f.SetLayoutVertical());
						
						if (firstSpeech) {
							m_currentSpeeches.Add(speechObj.transform);
						}

						firstSpeech = false;
						addConversation = true;
					}
					
					if (addConversation) {
						++conversationIndex;
					}
				} 
				
				LayoutRebuilder.ForceRebuildLayoutImmediate(_DialogPanel);
            }

			if (scrollToConversation != -1 && scrollToConversation < m_currentSpeeches.Count) {
				m_dialogAutoscroll.ScrollTo(m_currentSpeeches[scrollToConversation]);
			}
			else {
				_ScrollRectDialog.verticalNormalizedPosition = 1.0f;
			}
		}

		/// <summary>
		/// A null selectable is skipped without breaking the chain; the first non-null one becomes
		/// the UI selection, and each later one is linked below the previous.
		/// </summary>
		void SetNavigation(Selectable s, ref Selectable prevSelectable)
		{
			if (!s) {
				return;
			}

			if (prevSelectable) {
				NavigationBuilder.SetUp(s, prevSelectable);
				NavigationBuilder.SetDown(prevSelectable, s);
			}

			if (!prevSelectable) {
				UI.Select(s);
			}

			prevSelectable = s;
		}

		/// <summary>
		/// Clears the current NPC and location as well, so even the same NPC is rebuilt on the next
		/// FillDialog.
		/// </summary>
		void ClearSpeaches()
        {
			m_currentSpeeches.Clear();
			m_currentDialogNpcID = null;
			m_currentDialogLocationID = null;
			m_heroSpeechesPool.RecycleAll();
			m_npcSpeechesPool.RecycleAll();
        }
    }
}
