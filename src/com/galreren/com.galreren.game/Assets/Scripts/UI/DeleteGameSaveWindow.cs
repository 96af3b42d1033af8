/*
 * Lists the existing saves as slots, newest first, and lets the player delete them after a yes/no
 * confirmation. Init must run before opening, since it sets the slot prefab, the save source and
 * the auto-scroll. Each open rebuilds the list, and ManualUpdate drives the auto-scroll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using pellavel.unity;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {
  
  // Lets delete game save.
  public class DeleteGameSaveWindow : Window {
    
    // === PUBLIC ===

    // On delete save.
    public Action<int> onDeleteSave;

    // === PRIVATE ===

    [SerializeField] private RectTransform _SaveList;
    [SerializeField] private ScrollRect _SavesScrollRect;
    [SerializeField] private YesNoWindow _ConfirmDeletionWindow;

    // Save slot prefab.
    private GameSlot m_slotPrefab;
    // Interface for saves.
    private MainMenu.IGameSaves m_gameSaves;
    
    // Init window.
    public void Init(GameSlot slotPrefab, MainMenu.IGameSaves gameSaves) {
      m_slotPrefab = slotPrefab;
      m_gameSaves = gameSaves;

      m_autoScroll.Init(_SavesScrollRect, 0.2f, 0.75f, true);
    }

    // Actually create slots for each save.
    private void UpdateSaveList() {
      // Destroy old slots.
      m_slots.ForEach(s => ObjectHelper.DestroyImmediate(s));
      m_slots.Clear();

      // Create new slots.
      for (int i = 0; i < 100; ++i) {
        // Save indices 0 to 99 are probed, and empty ones get no slot.
        MainMenu.IGameSave save = m_gameSaves.GetSave(i);
        if (save != null) {
          GameSlot slot = GameObject.Instantiate(m_slotPrefab, _SaveList);

          // Copied into a local so that each callback keeps its own index rather than sharing the
          // loop variable.
          int saveIndex = i;
          slot.Init(save.saveText, saveIndex, save.info, save.hasGameSave, save.heroIcon, () => {
            // On delete save.
            bool deleted = false;
            int deletedIndex = -1;
            // The handlers are reassigned on every delete press, so the shared confirmation window
            // always acts for the slot pressed last.
            _ConfirmDeletionWindow.onYes = () => {
              deletedIndex = m_slots.IndexOf(slot);
              m_slots.Remove(slot);
              NavigationBuilder.FixNavigationOnDelete(slot.button);
              ObjectHelper.DestroyImmediate(slot);
              deleted = true;
              onDeleteSave?.Invoke(saveIndex);
            };
            _ConfirmDeletionWindow.onClose = (window) => {
              if (deleted) {
                if (m_slots.Count == 0) {
                  CloseWindow();
                } else {
                  // Focus moves to the slot that took the deleted one's place, clamped at the end.
                  // For example, deleting the last of three slots (index 2) selects index 1.
                  UI.Select(m_slots[Mathf.Clamp(deletedIndex, 0, m_slots.Count - 1)].button);
                }
              } else {
                // After a cancel, focus returns to the slot that was pressed.
                UI.Select(slot.button);
              }
            };
            _ConfirmDeletionWindow.OpenWindow();
          });
          m_slots.Add(slot);
        }
      }

      // Sort by save time.
      m_slots.Sort((s1, s2) => s1.saveInfo.saveTime.CompareTo(s2.saveInfo.saveTime) * -1);
      // The negated comparison sorts newest first, and sibling order is then matched to that list
      // so the newest save appears at the top.
      for (int i = 0; i < m_slots.Count; ++i) {
        m_slots[i].transform.SetSiblingIndex(i);
      }
      _SavesScrollRect.verticalNormalizedPosition = 1.0f;

      // Navigation.
      MainMenu.BuildNavigationForGameSlots(_SaveList, null, false);
    }

    protected override void OnOpenWindow() {
      UpdateSaveList();

      if (_SaveList.childCount > 0) {
        // After the sort, the first child is the newest save.
        UI.Select(_SaveList.GetChild(0));
      }
    }

    // Back button.
    public override bool OnCancel() {
      // While the confirmation is open, cancel closes only the confirmation and reports the event
      // as handled.
      if (_ConfirmDeletionWindow.open) {
        _ConfirmDeletionWindow.CloseWindow();
        return true;
      }
      return false;
    }

    public override void ManualUpdate(float dt) {
      base.ManualUpdate(dt);
      m_autoScroll.Update(dt);
    }

    private List<GameSlot> m_slots = new List<GameSlot>();
    private AutoScroll m_autoScroll = new AutoScroll();

  }
}
