/*
 * Lists saved heroes or saved games as slots, followed by one slot for starting something new, and
 * reports the chosen save index through onHeroSelected; the new slot reports -1. Init must be
 * called first to supply the slot prefab and the source of saves. Both callbacks are cleared after
 * each close, so callers set them again for every opening.
 */
using System;
using System.Collections.Generic;
using pellavel.unity;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class SelectHeroWindow : Window
    {
        [SerializeField] private RectTransform _HeroList = null;
        [SerializeField] private ScrollRect _HeroScrollRect = null;

        private GameSlot m_slotPrefab;
        private MainMenu.IGameSaves m_gameSaves;
        private List<GameSlot> m_slots = new List<GameSlot>();
        private AutoScroll m_autoScroll = new AutoScroll();

        public Action<int> onHeroSelected;
        public Action onCloseWindow;

        public void Init(GameSlot slotPrefab, MainMenu.IGameSaves gameSaves)
        {
            m_slotPrefab = slotPrefab;
            m_gameSaves = gameSaves;

            m_autoScroll.Init(_HeroScrollRect, 0.2f, 0.75f, true);

            // onCloseWindow is read only when the window closes, so the handler the caller set for
            // that opening is the one that runs.
            onClose += _ => {
                onCloseWindow?.Invoke();
            };
        }

        protected override void AfterCloseWindow()
        {
            onHeroSelected = null;
            onCloseWindow = null;
        }

        public void ResetHeroList(int[] excludeHeroes = null)
        {
            ClearSlots();

            // Checks save indexes 0 to 99; a save is listed only if it has a hero, and indexes in
            // excludeHeroes are skipped.
            for(int i = 0; i < 100; ++i)
            {
                if(excludeHeroes != null && excludeHeroes.Contains(i))
                    continue;

                var save = m_gameSaves.GetSave(i);

                if(save == null || !save.hero)
                    continue;

                string heroLevel = string.Format("{0}{1}", Localization.GetUIText("Lv."), save.hero.level);
                var gameSlot = Instantiate(m_slotPrefab, _HeroList);
                // Captures a copy of the index because the loop variable is shared by all the
                // closures and would read 100 by the time a slot is pressed.
                int saveIndex = i;
                gameSlot.Init(heroLevel, save.hasGameSave, save.heroIcon, () =>
                {
                    onHeroSelected?.Invoke(saveIndex);
                });
                m_slots.Add(gameSlot);
            }

            GameSlot newGameSlot = Instantiate(m_slotPrefab, _HeroList);
            newGameSlot.Init(Localization.GetUIText("new_hero"), () =>
            {
                onHeroSelected?.Invoke(-1);
            });
            m_slots.Add(newGameSlot);

            _HeroScrollRect.verticalNormalizedPosition = 1.0f;

            MainMenu.BuildNavigationForGameSlots(_HeroList, null, false);
        }

        public void ResetGameSaves()
        {
            ClearSlots();

            for(int i = 0; i < 100; ++i)
            {
                var save = m_gameSaves.GetSave(i);

                // Here a save is listed when it has info, whether or not it has a hero.
                if(save == null || save.info == null)
                    continue;

                var gameSlot = Instantiate(m_slotPrefab, _HeroList);
                int saveIndex = i;
                gameSlot.Init(save.saveText, save.hasGameSave, save.heroIcon, () =>
                {
                    onHeroSelected?.Invoke(saveIndex);
                });
                m_slots.Add(gameSlot);
            }

            GameSlot newGameSlot = Instantiate(m_slotPrefab, _HeroList);
            newGameSlot.Init(Localization.GetUIText("new_game"), () =>
            {
                onHeroSelected?.Invoke(-1);
            });
            m_slots.Add(newGameSlot);

            MainMenu.BuildNavigationForGameSlots(_HeroList, null, false);
        }

        protected override void OnOpenWindow()
        {
            // Selects the first slot, which is the first listed save, or the new slot when no save
            // is listed.
            if(_HeroList.childCount > 0)
                UI.Select(_HeroList.GetChild(0));
        }

        public override void ManualUpdate(float dt)
        {
            base.ManualUpdate(dt);
            m_autoScroll.Update(dt);
        }

        private void ClearSlots()
        {
            // Immediate destruction removes the old slots from the hierarchy at once, so child
            // counts and navigation built afterwards see only the new slots.
            m_slots.ForEach(ObjectHelper.DestroyImmediate);
            m_slots.Clear();
        }
    }
}
