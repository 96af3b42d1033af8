/*
 * Shows the quest journal window: up to four current tasks with progress, a grid of quest items,
 * the secret counter for the current location and a scrollable list of journal tasks grouped by
 * location. Init must run before the window opens, because it creates the pools, the fixed quest
 * item slots and the grid navigation that Clear and Rebuild rely on. Each opening clears the
 * window and rebuilds it from the tasks array, App.game and the journal. Closing clears it again
 * and hides the item details window. Text of journal entries is filled in only while they are
 * visible in the scroll view, driven from ManualUpdate.
 */
using UnityEngine;
using UnityEngine.UI;
using rpg.gameitem;
using rpg.game;
using pellavel.unity;
using System;
using System.Collections.Generic;
using System.Linq;


namespace rpg.ui
{
    public class QuestsWindow : Window
    {
        [SerializeField] private Text _LocationName = null;
        [SerializeField] private RectTransform _TaskSlots = null;
        [SerializeField] private RectTransform _QuestSlots = null;
        [SerializeField] private InventoryItemWindow _InventoryItemWindow = null;
        [SerializeField] private RectTransform _InventoryItemWindowPoint = null;
        [SerializeField] private GameObject _InventoryItemWindowBack = null;

        [SerializeField] private TaskSlot _TaskSlotPrefab = null;

        [SerializeField] private RectTransform _QuestsPanel = null;
        [SerializeField] private JournalTask _TaskPrefab = null;
        [SerializeField] private JournalLocation _LocationPrefab = null;
        [SerializeField] private ScrollRect _ScrollRectQuest = null;

        [SerializeField] private GameObject _Secrets = null;
        [SerializeField] private RectTransform _SecretsPanel = null;
        [SerializeField] private GameObject _AllScecretsFound = null;

        /// <summary>
        /// Set from outside and read by Rebuild on each opening; it may stay null, in which case no
        /// task slots are shown.
        /// </summary>
        public HUD.Task[] tasks { private get; set; }

        /// <summary>
        /// Task slots are instantiated on each rebuild and destroyed in Clear, unlike journal
        /// entries and quest item views, which come from pools.
        /// </summary>
        private List<TaskSlot> m_taskSlots = new List<TaskSlot>();

        private Journal m_journal = null;
        private ObjectsPool<JournalLocation> m_locationsPool = null;
        private ObjectsPool<JournalTask> m_tasksPool = null;
        private ObjectsPool<UIItem> m_questItems = null;
        private AutoScroll m_questAutoscroll = new AutoScroll();
        private VisibilityUpdater m_visibilityUpdater = new VisibilityUpdater();
        private List<UISlot> m_questItemSlots = new List<UISlot>();
        private UISlot m_currentSlot = null;
        private InventoryItemWindow m_inventoryItemWindow = null;
        private Hero m_hero = null;

        /// <summary>
        /// Fixed number of quest item slots created once in Init; it also sets the size of the pool
        /// of quest item views.
        /// </summary>
        private const int QUEST_SLOT_COUNT = 10;

        public void SetHero(Hero hero)
        {
            m_hero = hero;
        }

        public void Init(Journal journal)
        {
            m_locationsPool = new ObjectsPool<JournalLocation>("JournalLocations", 32, () =>
            {
                return Instantiate(_LocationPrefab);
            });

            m_tasksPool = new ObjectsPool<JournalTask>("JournalTasks", 64, () =>
            {
                return Instantiate(_TaskPrefab);
            });

            m_questItems = new ObjectsPool<UIItem>("QuestItems", QUEST_SLOT_COUNT, ObjectCreator.CreateSlotItem);

            _LocationName.text = Localization.GetSubstitution(App.game.currentLocationID);

            m_inventoryItemWindow = Instantiate(_InventoryItemWindow, _InventoryItemWindowPoint);
            m_inventoryItemWindow.transform.localPosition = Vector3.zero;

            // Slots are built once and reused on every rebuild; pressing a filled slot opens the
            // item details window.
            for(int i = 0; i < QUEST_SLOT_COUNT; ++i)
            {
                UISlot slot = ObjectCreator.CreateSlot();
                slot.SetSlotType(UISlot.SlotType.Quest);
                slot.name += i.ToString();
                slot.transform.SetParent(_QuestSlots, false);
                slot.onPressItem = ShowInventoryItemWindow;

                m_questItemSlots.Add(slot);
            }

            // Matrix navigation takes the grid's constraint count as the row width, so the slots
            // can be navigated as rows and columns.
            var navigationBuilder = new NavigationBuilder(_QuestSlots.gameObject);
            navigationBuilder.SetNavigationMode(NavigationBuilder.NavigationMode.Matrix, _QuestSlots.GetComponent<GridLayoutGroup>().constraintCount);
            navigationBuilder.BuildNavigation(false);
            
            m_journal = journal;

            m_questAutoscroll.Init(_ScrollRectQuest, 0.2f, 0.8f, true);
            // Visibility is judged by the autoscroll helper, so entries registered later in
            // Rebuild get their callbacks as they enter or leave the scroll view.
            m_visibilityUpdater.Init((tr) => m_questAutoscroll.IsVisible(tr));

            GameHelpers.LoadJournalLocalization(m_journal);
        }

        protected override void OnOpenWindow()
        {
            base.OnOpenWindow();
            // Clears before resetting the scroll to the top, so old entries are gone before
            // Rebuild lays out new ones.
            Clear();
            _ScrollRectQuest.verticalNormalizedPosition = 1.0f;
            Rebuild();
        }

        protected override void OnCloseWindow()
        {
            base.OnCloseWindow();
            Clear();
            HideInventoryItemWindow();
        }

        /// <summary>
        /// Destroys the task slots, empties the quest slots and returns all pooled entries and item
        /// views to their pools; the visibility updater is cleared first so it keeps no callbacks
        /// for recycled objects.
        /// </summary>
        private void Clear()
        {
            m_visibilityUpdater.Clear();
            m_taskSlots.ForEach(ObjectHelper.Destroy);
            m_taskSlots.Clear();
            m_questItemSlots.ForEach(_ => _.SetEmpty());
            m_tasksPool.RecycleAll();
            m_locationsPool.RecycleAll();
            m_questItems.RecycleAll();
        }

        private void Rebuild()
        {
            Clear();

            if (tasks != null)
            {
                // At most the first four tasks are shown; with six tasks, indexes 0 to 3 get slots
                // and the last two are skipped.
                for (int i = 0; i < 4 && i < tasks.Length; ++i)
                {
                    HUD.Task task = tasks[i];
                    TaskSlot taskSlot = Instantiate(_TaskSlotPrefab);

                    string text = Localization.GetLocationText(task.descriptionID);
                    taskSlot.SetText(text);
                    taskSlot.SetProgress(task.progress);

                    taskSlot.transform.SetParent(_TaskSlots, false);
                    taskSlot.gameObject.SetActive(true);

                    m_taskSlots.Add(taskSlot);
                }
            }

            string[] questItemIDs = App.game.questGameItems;

            // Quest item i goes to slot i. A slot is refilled only when it is empty or holds a
            // different item ID, and slots past the number of quest items stay empty after Clear.
            for (int i = 0; i < m_questItemSlots.Count; ++i)
            {
                UISlot questItemSlot = m_questItemSlots[i];
                if (i < questItemIDs.Length)
                {
                    string questItemID = questItemIDs[i];

                    if (questItemSlot.empty || questItemSlot.item.gameItem.itemID != questItemID)
                    {
                        UIItem questItem = CreateItem(GameItemManager.CreateGameItem(questItemID));
                        questItemSlot.SetItem(questItem);
                        questItem.gameObject.SetActive(true);
                    }
                }
            }

            int secretsCount = 0;
            int foundSecrets = 0;

            GameHelpers.GetSecrets(App.game.currentLocationID, out secretsCount, out foundSecrets);

            // The all-found marker needs at least one secret: with 3 secrets and 3 found it shows,
            // and with 0 secrets it stays hidden.
            _AllScecretsFound.SetActive(secretsCount > 0 && foundSecrets >= secretsCount);

            if(secretsCount == 0)
            {
                _Secrets.SetActive(false);
            }
            else
            {
                GameHelpers.CreateSecretIcons(secretsCount, foundSecrets, _SecretsPanel);
            }

            // Index constraintCount - 1 is the last slot of the top row of the grid; every journal
            // task points left to it, and it points right to the first task.
            int constraintCount = _QuestSlots.GetComponent<GridLayoutGroup>().constraintCount;
            var firstSlot = m_questItemSlots[constraintCount - 1];

            Selectable first = null, prevSelectable = null;
            foreach(var kv in m_journal.locations.Reverse()) // fix order
            {
                string locationID = kv.Key;
                Journal.Location location = kv.Value;

                // A location gets a header only if one of its NPCs has a task, so empty locations
                // are left out of the list.
                if(location.npcs.Any(nkv => nkv.Value.tasks.Count > 0))
                {
                    JournalLocation loc = m_locationsPool.GetObject();

                    // The location name is localized only while the header is visible and is
                    // cleared when it scrolls out.
                    m_visibilityUpdater.Add(loc.transform, visible =>
                    {
                        if(visible)
                            loc.SetLocationName(Localization.GetSubstitution(locationID));
                        else
                            loc.SetLocationName(null);
                    });

                    loc.transform.SetParent(_QuestsPanel, false);
                    loc.gameObject.SetActive(true);

                    foreach(var kvNpc in location.npcs)
                    {
                        Journal.NPC npc = kvNpc.Value;

                        foreach(var kvTask in npc.tasks)
                        {
                            var task = kvTask.Value;
                            JournalTask tobj = m_tasksPool.GetObject();

                            m_visibilityUpdater.Add(tobj.transform, visible =>
                            {
                                if(visible)
                                    tobj.taskSlot.SetText(Localization.GetLocationText(task.descriptionID));
                                else
                                    tobj.taskSlot.SetText(null);
                            });

                            tobj.taskSlot.SetProgress(JournalWindow.GetTaskProgress(kvTask.Key, task.taskState));
                            tobj.SetInteractable(false);

                            tobj.transform.SetParent(_QuestsPanel, false);
                            tobj.gameObject.SetActive(true);
                            // Chains the tasks vertically in creation order, with the grid slot to
                            // their left; the first task also becomes the selected element.
                            SetNavigation(tobj.selectable, ref prevSelectable, firstSlot.button);
                            if(first == null) first = tobj.selectable;
                        }
                    }
                }
            }
            // Both the end of the top row and the last quest slot lead right to the first task;
            // first stays null when the journal has no tasks.
            NavigationBuilder.SetRight(firstSlot.button, first);
            NavigationBuilder.SetRight(m_questItemSlots[m_questItemSlots.Count - 1].button, first);

            // Lays out the panel at once instead of waiting for the next layout pass, so the new
            // entries have their final positions immediately.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_QuestsPanel);
        }

        private void HideInventoryItemWindow()
        {
            if(m_inventoryItemWindow.open == false)
                return;

            _InventoryItemWindowBack.SetActive(false);
            m_inventoryItemWindow.CloseWindow();
            // Returns the selection to the slot that opened the details window; m_currentSlot is
            // set by ShowInventoryItemWindow each time the window opens.
            UI.Select(m_currentSlot.gameObject);
        }

        /// <summary>
        /// While the details window is open, cancel goes to it first; if it does not consume the
        /// cancel, the window is closed, and the cancel is consumed either way.
        /// </summary>
        public override bool OnCancel()
        {
            if(m_inventoryItemWindow.open)
            {
                if(m_inventoryItemWindow.OnCancel())
                    return true;
                HideInventoryItemWindow();
                return true;
            }
            return base.OnCancel();
        }

        /// <summary>
        /// Each call runs the visibility checks, then the scroll input, then the autoscroll.
        /// </summary>
        public override void ManualUpdate(float dt)
        {
            base.ManualUpdate(dt);

            m_visibilityUpdater.Update();

            UI.UpdateScroll_Vertical(_ScrollRectQuest, dt);
            m_questAutoscroll.Update(dt);
        }

        /// <summary>
        /// Empty slots are ignored. The slot is remembered so that hiding the details window can
        /// select it again, and the selection is cleared while the window is shown.
        /// </summary>
        private void ShowInventoryItemWindow(UISlot slot)
        {
            if(slot.empty)
                return;

            m_currentSlot = slot;

            UI.ClearSelection();

            _InventoryItemWindowBack.SetActive(true);
            m_inventoryItemWindow.SetItem(slot.item, m_hero);
            m_inventoryItemWindow.OpenWindow();
        }

        /// <summary>
        /// Links s below prevSelectable and gives it the left neighbour; the first call, with
        /// prevSelectable null, selects s instead. For tasks A, B and C: A is selected, then A goes
        /// down to B and B up to A, then B down to C and C up to B. A null s is skipped and leaves
        /// prevSelectable as it was.
        /// </summary>
        private void SetNavigation(Selectable s, ref Selectable prevSelectable, Selectable left)
        {
            if(!s)
            {
                return;
            }
            if(prevSelectable)
            {
                NavigationBuilder.SetUp(s, prevSelectable);
                NavigationBuilder.SetDown(prevSelectable, s);
            }
            NavigationBuilder.SetLeft(s, left);
            if(!prevSelectable) UI.Select(s);
            prevSelectable = s;
        }

        /// <summary>
        /// Returns null when no game item is given; otherwise it takes a pooled view and shows the
        /// item with amount 1.
        /// </summary>
        private UIItem CreateItem(GameItem gi)
        {
            if(!gi)
                return null;

            UIItem uiItem = m_questItems.GetObject();
            uiItem.Init(null, m_hero, gi, 1);
            return uiItem;
        }
    }
}
