/*
 * A door that stays open after an interaction and closes once its trigger detector holds no
 * objects, or when OnUIClosed is called while it is open. Closing runs the configured close
 * actions. Init subscribes this object's loid to "locationExit_closed" client events.
 */
using UnityEngine;
using UnityEngine.Events;
using pellavel.unity;

namespace rpg.gameobject
{
    public class HIO_LocationDoor : HeroInteractionObject
    {
        [SerializeField]
        UnityEvent _CloseActions = null;
        [SerializeField]
        TriggerDetector _Trigger = null;

        bool m_open;

        protected override void Init()
        {
            base.Init();

            ClientEvents.Subscribe(loid, "locationExit_closed");
        }

        protected override void OnInteraction(string actorID)
        {
            base.OnInteraction(actorID);

            m_open = true;
        }

        void Update()
        {
            if (m_open)
            {
                // This is checked every frame while open. If nothing is inside the trigger, the
                // door closes on the frame right after the interaction.
                if (_Trigger.triggedGameObjectCount == 0)
                {
                    Close();
                }
            }
        }

        void OnUIClosed(object data)
        {
            if (m_open)
            {
                Close();
            }
        }

        void Close()
        {
            _CloseActions.Invoke();
            m_open = false;
        }
    }
}
