/*
 * A storage chest whose model follows the first hero's camp chest upgrade level. Init hides every
 * upgrade object, shows the one for the current level, subscribes to "storage_closed" client
 * events, and listens for S2S_UpgradeItem so a matching upgrade swaps the model and plays an
 * effect. A local hero's interaction runs the current upgrade's open actions. An "open_ui"
 * animation event then sends "open_storage" with the actor id and marks the chest open. While
 * open, Update pops "storage_closed" events into OnUIClosed, which runs the close actions.
 */
using rpg.game;
using rpg.gameitem;
using UnityEngine;
using UnityEngine.Events;


namespace rpg.gameobject
{
    public class HIO_Storage : HeroInteractionObject
    {
        [System.Serializable]
        class Upgrade
        {
            public GameObject _Object;
            public UnityEvent _OpenActions;
            public UnityEvent _CloseActions;
        }

        [SerializeField]
        Upgrade[] _Upgrades = null;

        [SerializeField]
        AutoEffect _UpgradeAutoEffect = null;

        /// <summary>
        /// -1 before the first UpdateObject call, so that first call always applies a level.
        /// </summary>
        int m_currentUpgradeIndex = -1;

        bool m_open;

        Upgrade m_currentUpgrade;

        string m_actorID;

        protected override void Init()
        {
            base.Init();

            foreach (var u in _Upgrades)
            {
                if (u._Object)
                {
                    u._Object.SetActive(false);
                }
            }
            // No effect plays for the initial level.
            UpdateObject(false);

            ClientEvents.Subscribe(loid, "storage_closed");

            // Only upgrade events sent to the first hero, about the first hero, for the camp chest
            // parameter refresh the model.
            GameEvents.SubscribeForEvent<HIO_Storage>(QHEventType.S2S_UpgradeItem, this, (me, e) =>
            {
                var eData = e.As<QHEvents.SendUpgradeItemParams>();
                if (eData != null
                && e.receiver == App.game.firstHeroID
                && eData.entityID == App.game.firstHeroID
                && eData.parameterID == gameitem.Hero.CAMPCHEST_UPGRADE_PARAMETER_NAME)
                {
                    me.UpdateObject(true);
                }
            });
        }
        protected override void OnInteraction(string actorID)
        {
            if (!App.game.IsLocalHero(actorID))
                return;

            // Kept for the "open_storage" event that the animation event sends later.
            m_actorID = actorID;

            if (m_currentUpgrade != null)
            {
                m_currentUpgrade._OpenActions.Invoke();
            }
        }

        void Update()
        {
            if (m_open)
            {
                // Polling happens only while the UI is open, and OnUIClosed handles each popped
                // event.
                ClientEvents.PopEvents(loid, "storage_closed", OnUIClosed);
            }
        }

        void UpdateObject(bool upgrade = false)
        {
            // The same level index returns early, with no swap and no effect.
            var index = App.game.firstHero.GetUpgradeIndex(gameitem.Hero.CAMPCHEST_UPGRADE_PARAMETER_NAME);
            if (index == m_currentUpgradeIndex)
                return;

            m_currentUpgradeIndex = index;

            // Levels beyond the array reuse the last entry. Example: with 3 upgrades, index 5
            // gives Min(5, 2) = 2.
            var up = _Upgrades[System.Math.Min(index, _Upgrades.Length - 1)];
            // Two levels that map to the same entry cause no swap and no effect.
            if (m_currentUpgrade == up)
                return;

            if (m_currentUpgrade != null)
            {
                m_currentUpgrade._Object.SetActive(false);
            }
            up._Object.SetActive(true);
            m_currentUpgrade = up;

            if (upgrade)
            {
                AutoEffect.Create(_UpgradeAutoEffect, transform);
            }
        }

        void OnAnimationEvent(string eventName)
        {
            if (eventName == "open_ui")
            {
                ClientEvents.SendEvent("open_storage", m_actorID);
                m_open = true;
            }
        }

        void OnUIClosed(object data)
        {
            if (m_currentUpgrade != null)
            {
                m_currentUpgrade._CloseActions.Invoke();
            }
            m_open = false;
        }
    }
}
